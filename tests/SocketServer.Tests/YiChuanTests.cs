/*
 * Runs the form in 驿传 mode. Host.Ctrl takes the controller's JSON posts, and the test checks them
 * in arrival order by Command, Address and Parameter. Check-station commands go in through Client
 * on the server port, and presses come back as HTTP posts that the test sends to the form's
 * callback port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SocketServer.Tests
{
    /// <summary>驿传 mode: the test plays the HTTP controller (Host.Ctrl) and the check-station client.</summary>
    [Collection("002")]
    public class YiChuanTests
    {
        readonly Host h;
        public YiChuanTests(Host h) { this.h = h; }

        void Expect(string command, string address, string parameter)
        {
            // Waits up to 5 s for the next recorded post; null means none arrived.
            JObject j = h.Ctrl.Next();
            Assert.NotNull(j);
            Assert.Equal(command, (string)j["Command"]);
            Assert.Equal(address, (string)j["Address"]);
            Assert.Equal(parameter, (string)j["Parameter"]);
        }

        /// <summary>
        /// Stops any running service and discards posts left by earlier tests, then starts again,
        /// so the startup posts come first in the queue.
        /// </summary>
        void Restart()
        {
            h.Set("Verson", "驿传");
            h.Ui(() => h.Call("tsButStop_Click", null, EventArgs.Empty));
            h.Ctrl.Drain();
            h.StartService("驿传");
        }

        [Fact]
        public void Start_ConnectsStartsPollingAndFormats()
        {
            Restart();
            JObject connect = h.Ctrl.Next();
            Assert.Equal("/cgi-bin/rpc.cgi", (string)connect["_path"]);
            Assert.Equal("CONNECT", (string)connect["Command"]);
            Assert.Equal("127.0.0.1:" + h.HttpPort, (string)connect["Parameter"]);
            Assert.Null(connect["IP"]);
            // START_POLLING and then FORMAT_JOB_DATA follow CONNECT in this order.
            Expect("START_POLLING", "9999", "job");
            Expect("FORMAT_JOB_DATA", "9999", "");
        }

        [Fact]
        public void Commands_PostJobs()
        {
            h.StartService("驿传");
            h.Ctrl.Drain();
            using (var c = new Client(h.ServerPort))
            {
                Assert.Equal("Server Say Yes", c.Send("12_26"));
                // "12_26" becomes a DISPLAY_JOB for address 12, and its Parameter is checked
                // verbatim.
                Expect("DISPLAY_JOB", "12", "01010100000NQ\n1A");
                c.Send(":led&12");
                // ":led&12" removes the job at 12, while :ledoff and :ledreset both send
                // FORMAT_JOB_DATA for everything.
                Expect("REMOVE_JOB", "12", "01");
                c.Send(":ledoff");
                Expect("FORMAT_JOB_DATA", "9999", "");
                c.Send(":ledreset");
                Expect("FORMAT_JOB_DATA", "9999", "");
            }
        }

        [Fact]
        public void Stop_PostsStopPollingAndClosesCallback()
        {
            h.StartService("驿传");
            h.Ctrl.Drain();
            h.Ui(() => h.Call("tsButStop_Click", null, EventArgs.Empty));
            Expect("STOP_POLLING", "9999", "job");
            // Once stopped, the callback port refuses connections.
            Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", h.HttpPort));
        }

        [Fact]
        public void Callback_ReachesClientThatLitLabel()
        {
            h.StartService("驿传");
            using (var c = new Client(h.ServerPort))
                c.Send("31_2");
            // The first pass writes the request in one piece; the second writes headers, waits 200
            // ms and then writes the body, so the server must read the body after the headers.
            foreach (bool apart in new[] { false, true }) // a controller may write headers and body apart
            {
                var press = Client.AwaitPress(h.ClientPort);
                using (var cb = new TcpClient("127.0.0.1", h.HttpPort))
                {
                    string body = "{\"Address\":\"31\"}";
                    string head = "POST / HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\n\r\n";
                    var s = cb.GetStream();
                    s.ReadTimeout = 5000;
                    foreach (var part in apart ? new[] { head, body } : new[] { head + body })
                    {
                        var req = Encoding.UTF8.GetBytes(part);
                        s.Write(req, 0, req.Length);
                        Thread.Sleep(200);
                    }
                    // ReadToEnd returns only when the server closes the connection.
                    var reply = new System.IO.StreamReader(s).ReadToEnd();
                    Assert.StartsWith("HTTP/1.1 200 OK\r\n", reply);
                }
                // The callback carrying Address 31 reaches the client that lit 31 as "31".
                Assert.Equal("31", press.Result);
            }
        }

        [Fact]
        public void ControllerFailure_IsReported()
        {
            h.StartService("驿传");
            // Only DISPLAY_JOB fails, with Parameter "busy", which the form logs after 点亮灯失败！;
            // finally restores the default Reply because the Controller is shared.
            h.Ctrl.Reply = j => (string)j["Command"] == "DISPLAY_JOB" ? "{\"Status\":\"error\",\"Parameter\":\"busy\"}" : "{\"Status\":\"ok\"}";
            try
            {
                using (var c = new Client(h.ServerPort))
                    c.Send("32_1");
                Assert.Contains("点亮灯失败！busy", h.Log());
            }
            finally { h.Ctrl.Reply = j => "{\"Status\":\"ok\"}"; }
        }
    }
}
