/*
 * Runs a LightTaskHelper's sowing server on loopback and drives it over TCP with UTF-16 text. Ask
 * connects to the server port, checks the greeting, sends one request and returns the one reply.
 * Callback takes the server's own connection on the shared client-port listener, reads its message
 * and answers OK. Shown and Curtain read and drive label nodes on gateway 1. xUnit builds a new
 * instance for each test, so each test gets a fresh helper: the constructor starts its server, and
 * Dispose stops it and writes back the SocketSetting text read at construction.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AblePick;
using CalvaRia.Bel;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>
    /// The DPS sowing server, started behind the registration check as FrmMain does (StartDPS(ip)), with
    /// review-station labels FHT01/FHT03 (zone A) and FHT02 (zone B) on the AblePick stand-in; the test plays the
    /// client PC on 127.0.0.1 (requests to the server port, callbacks on the client port).
    /// </summary>
    public class DpsTests : IDisposable
    {
        /// <summary>
        /// The helper is given these ports before StartDPS, so requests go to 16000 and the
        /// server's callbacks reach the listener on 16001.
        /// </summary>
        const int ServerPort = 16000, ClientPort = 16001;
        /// <summary>
        /// Opened once, when the type is initialised, and never stopped, so the callbacks of every
        /// test arrive on the same listener.
        /// </summary>
        static readonly TcpListener client = Listen();
        readonly string socketSetting = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SocketSetting"));
        readonly LightTaskHelper lt = Cal.NewHelper();

        public DpsTests()
        {
            // Adds FHT03 to zone A as node 15 of gateway 1, the node the group tests light and
            // curtain.
            Cal.Exec("INSERT INTO calvaria_label.LempContectTable (FenZu,Jwh,GatewayID,NodeAddr,LempType,Color) VALUES ('A','FHT03',1,'15',4,1)");
            lt.ServerPort = ServerPort;
            lt.ClientPort = ClientPort;
            lt.StartDPS("127.0.0.1");
        }

        public void Dispose()
        {
            // The picking service is stopped as well, because the restart test starts it on this
            // helper.
            lt.StopJPS();
            lt.StopDPS();
            File.WriteAllText("SocketSetting", socketSetting);
        }

        static TcpListener Listen()
        {
            var l = new TcpListener(IPAddress.Loopback, ClientPort);
            // ReuseAddress is set before Start, so the port can be bound even while an earlier
            // socket on it is still closing.
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            return l;
        }

        static string Read(NetworkStream s)
        {
            var b = new byte[2048];
            // Takes a single Read of at most 2048 bytes, so a message split over two reads would
            // be cut short, and a closed stream gives an empty string.
            return Encoding.Unicode.GetString(b, 0, s.Read(b, 0, b.Length));
        }

        /// <summary>One client request: greeting, request, reply.</summary>
        static string Ask(string request)
        {
            // The 5 s receive timeout makes a missing greeting or reply fail the test instead of
            // blocking it.
            using (var c = new TcpClient("127.0.0.1", ServerPort) { ReceiveTimeout = 5000 })
            {
                var s = c.GetStream();
                // Reading the greeting first keeps it from being taken as the reply to the
                // request.
                Assert.Equal("Server Say Hello", Read(s));
                var b = Encoding.Unicode.GetBytes(request);
                s.Write(b, 0, b.Length);
                return Read(s);
            }
        }

        /// <summary>The server's callback to the client port; answered like a client PC.</summary>
        static string Callback()
        {
            var t = client.AcceptTcpClientAsync();
            // Waits up to 10 s for the server to connect; the message names the failure.
            Assert.True(t.Wait(10000), "no callback");
            using (var c = t.Result)
            {
                c.ReceiveTimeout = 5000;
                var s = c.GetStream();
                string m = Read(s);
                // The OK is written before the using block closes the connection.
                var ok = Encoding.Unicode.GetBytes("OK");
                s.Write(ok, 0, ok.Length);
                return m;
            }
        }

        static bool Shown(int node, string text) => Cal.Until(() => Dapapi.LastShown(1, node) == text);

        static void Curtain(int node) => Dapapi.Press(1, node, 60, 0, "001");

        [Fact]
        public void Label_LitByRequest_PressWithoutPickingCallsClientBackTrue()
        {
            // Label 02 with quantity 5: node 12 shows it, and a press with no curtain pick reports
            // label 02 with True.
            Assert.Equal("Server Say Yes", Ask("02_5"));
            Assert.True(Shown(12, "N    5"));
            Dapapi.Press(1, 12);
            Assert.Equal("02$True", Callback());
        }

        [Fact]
        public void Group_WrongLengthRetries_LightsAll_CurtainFinishingItCallsBackFalse()
        {
            // The number between the ampersands must equal the length of the item list: 01_3|03_4
            // has 9 characters, so 8 is refused and 9 is accepted.
            Assert.Equal("Retry", Ask(":fz&8&01_3|03_4"));
            Assert.Equal("Server Say Yes", Ask(":fz&9&01_3|03_4"));
            Assert.True(Shown(11, "N    3") && Shown(15, "N    4"));
            Dapapi.Press(1, 11);
            // Node 11 is pressed and node 15 is finished by a curtain signal; the callback for 03
            // carries False.
            Curtain(15);
            Assert.Equal("03$False", Callback());
            Assert.True(OnlyOne.Intence.DPSFactory["A"].State);
        }

        [Fact]
        public void Group_PressedLabel_LightsForTheNextJob()
        {
            // 02_2 has 4 characters; after the callback the same label takes the next job with a
            // new quantity.
            Assert.Equal("Server Say Yes", Ask(":fz&4&02_2"));
            Assert.True(Shown(12, "N    2"));
            Dapapi.Press(1, 12);
            Assert.Equal("02$True", Callback());
            Assert.Equal("Server Say Yes", Ask(":fz&4&02_8"));
            Assert.True(Shown(12, "N    8"));
        }

        [Fact]
        public void Group_CurtainOnSlotOutsideTheJob_ShowsErr()
        {
            Assert.Equal("Server Say Yes", Ask(":fz&4&01_6"));
            Assert.True(Shown(11, "N    6"));
            // Node 15 belongs to zone A but not to this job, which holds only 01, so it shows the
            // error and zone A's State stays false.
            Curtain(15);
            Assert.True(Shown(15, "  PERR"));
            Assert.False(OnlyOne.Intence.DPSFactory["A"].State);
        }

        [Fact]
        public void LedCommands_DriveTheReviewStationGateway()
        {
            Assert.Equal("Server Say Yes", Ask(":ledon"));
            Assert.Equal("Server Say Yes", Ask(":ledoff"));
            Assert.Equal("Server Say Yes", Ask(":ledreset"));
            // Each LED command is checked through the gateway call log, all on address 252 of
            // gateway 1.
            var log = Cal.Log();
            Assert.Contains(log, l => l.EndsWith("AB_LB_DspAddr(1,252)"));
            Assert.Contains(log, l => l.EndsWith("AB_LB_DspNum(1,252,0,0,-3)"));
            Assert.Contains(log, l => l.EndsWith("AB_TAG_Reset(1,252)"));
            Ask("02_7");
            Assert.True(Shown(12, "N    7"));
            // :led&02 clears what node 12 shows.
            Ask(":led&02");
            Assert.True(Shown(12, ""));
        }

        [Fact]
        public void StopDPS_WhilePickingKeepsTheDriver_SecondStartServesAgain()
        {
            // With no task rows the picking service starts idle; its token source is set before
            // StartJPS.
            Cal.Exec("DELETE FROM calvaria_task.dzbq_hz");
            lt.ctsJPS = new CancellationTokenSource();
            lt.tokenJPS = lt.ctsJPS.Token;
            lt.StartJPS();
            Assert.True(Cal.Tip("服务已启动"));
            lt.StopDPS();
            // After StopDPS nothing listens on the server port, so connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ServerPort));
            // The driver thread, read by reflection, keeps running after the server stops, and a
            // second StartDPS serves requests again.
            Assert.True(((Thread)Cal.Get(lt, "thLiangDeng")).IsAlive);
            lt.StartDPS("127.0.0.1");
            Assert.Equal("Server Say Yes", Ask("02_8"));
            Assert.True(Shown(12, "N    8"));
        }
    }
}
