/*
 * Exercises the form in 上尚 mode through the shared Host: the state left by Load, the licence
 * refusal, check-station commands sent to the server port, presses written into Dapapi.press, and
 * toolbar and menu handlers called by reflection. Tests judge the outcome from lines appended to
 * Dapapi.log during the action, from the run log or from the boxes Host recorded. The form and
 * ports are shared across tests, so each test that needs the service calls StartService itself
 * instead of relying on an earlier test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LEDControlDao;
using Xunit;

namespace SocketServer.Tests
{
    /// <summary>上尚 mode (AblePick gateway stand-in): start, check-station commands, presses, UI jobs.</summary>
    [Collection("002")]
    public class ShangShangTests
    {
        readonly Host h;
        /// <summary>
        /// xUnit injects the collection's single Host, the same instance YiChuanTests receives.
        /// </summary>
        public ShangShangTests(Host h) { this.h = h; }

        [Fact]
        public void Load_ReadsIni_ShowsRefusedLicence_OpensGateway()
        {
            // The licence box raised at Load was closed by Host's timer and recorded in Boxes.
            Assert.Contains("【系统未注册】", h.Ui(() => h.Form.Text));
            Assert.Contains(h.Boxes, b => b.StartsWith("注册提示"));
            Assert.Equal(h.ServerPort, (int)h.Get("ServerPort"));
            // IPINDEX holds "id port ip" as the form wrote it during Load.
            Assert.Equal("1 " + h.CtrlPort + " 127.0.0.1", File.ReadAllText("IPINDEX"));
            Assert.Contains("AB_GW_Open(1)", File.ReadAllText("Dapapi.log"));
            string ini = File.ReadAllText("LedAPI.INI");
            // Load turns the INI's 调试=1 into off and IPINDEX=0 into 1.
            Assert.Contains("调试=off", ini);
            Assert.Contains("IPINDEX=1", ini);
            // Tag_SetStr on LEDControl(2) logs controller 2, not the INI's id 1.
            Assert.Contains("AB_LB_DspStr(2,5,", Host.Dapapi(() => new LEDControl(2).Tag_SetStr(5, "1"))); // a given controller id is kept
        }

        [Fact]
        public void StartButton_IsRefusedByLicence()
        {
            var before = h.Get("serverSocket");
            // Refused by the licence check, the handler logs 注册错误; Assert.Same checks that
            // serverSocket still holds the same reference.
            h.Ui(() => h.Call("tsButBegin_Click", null, EventArgs.Empty));
            Assert.Contains("注册错误", h.Log());
            Assert.Same(before, h.Get("serverSocket"));
        }

        [Fact]
        public void ClientLabel_LightsTag()
        {
            h.StartService("上尚");
            using (var c = new Client(h.ServerPort))
            {
                string reply = null;
                // "12_34" means tag 12 with text 34, logged right-aligned to six characters as "
                // 34"; "13_1234567" keeps only the first six characters, "123456".
                string log = Host.Dapapi(() => reply = c.Send("12_34"));
                Assert.Equal("Server Say Yes", reply);
                Assert.Contains("AB_LB_DspStr(1,12,\"    34\",0,0)", log);
                Assert.Contains("AB_LED_Status(1,12,2,1)", log);
                Assert.Contains("AB_LB_DspStr(1,13,\"123456\",0,0)", Host.Dapapi(() => c.Send("13_1234567")));
            }
        }

        [Fact]
        public void LedCommands_DriveAllOrOneTag()
        {
            h.StartService("上尚");
            using (var c = new Client(h.ServerPort))
            {
                // :ledon, :ledreset and :ledoff act on addresses 252 and -252, reaching every tag,
                // while ":led&7" acts on tag 7 alone.
                string on = Host.Dapapi(() => c.Send(":ledon"));
                Assert.Contains("AB_LB_DspAddr(1,-252)", on);
                Assert.Contains("AB_LB_DspAddr(1,252)", on);
                string reset = Host.Dapapi(() => c.Send(":ledreset"));
                Assert.Contains("AB_TAG_Reset(1,252)", reset);
                Assert.Contains("AB_TAG_Reset(1,-252)", reset);
                string off = Host.Dapapi(() => c.Send(":ledoff"));
                Assert.Contains("AB_LB_DspNum(1,-252,0,0,-3)", off);
                Assert.Contains("AB_AHA_BUZ_On(1,252,0)", off);
                string one = Host.Dapapi(() => c.Send(":led&7"));
                Assert.Contains("AB_LB_DspNum(1,7,0,0,-3)", one);
                // The pattern finds 252 or -252 only where it stands as an argument, directly
                // before a comma or ")".
                Assert.DoesNotMatch(",-?252[,)]", one);                 // no broadcast (a line's time may hold 252)
            }
        }

        [Fact]
        public void MalformedCommand_IsLoggedAndAnswered()
        {
            h.StartService("上尚");
            using (var c = new Client(h.ServerPort))
                Assert.Equal("Server Say Yes", c.Send("nolabel"));
            // "nolabel" has no "_", so the form logs an entry with SetLedNum:Index yet still
            // replies "Server Say Yes".
            Assert.Contains("SetLedNum:Index", h.Log());
        }

        [Fact]
        public void Press_ReachesClientThatLitTag()
        {
            h.StartService("上尚");
            // The listener is open before the tag is lit, so the press can be delivered as soon as
            // it is read.
            var press = Client.AwaitPress(h.ClientPort);
            using (var c = new Client(h.ServerPort))
                c.Send("15_3");
            // The press line "1 -15" reaches the client that lit tag 15 as the label "15".
            File.WriteAllText("Dapapi.press", "1 -15\n");
            Assert.Equal("15", press.Result);
            Assert.Contains("灭灯15|收到信号", h.Log());

            // other check stations keep lighting their tags while presses for a later one are routed, several at a time
            h.Set("debug", false);
            int got = 0, done = 0;
            var lit = new CountdownEvent(6);
            var others = Enumerable.Range(2, 6).Select(n => new Thread(() =>
            {
                using (var o = new Client(h.ServerPort, "127.0.0." + n))
                    for (int i = 0; Volatile.Read(ref done) == 0; i++) { o.Send("5" + n + "_1"); if (i == 0) lit.Signal(); }
            }) { IsBackground = true }).ToArray();
            foreach (var t in others) t.Start();
            Assert.True(lit.Wait(30000));
            var l = new TcpListener(IPAddress.Parse("127.0.0.9"), h.ClientPort);
            l.Start();
            Task.Run(() => { try { for (var b = new byte[1024]; ;) using (var a = l.AcceptSocket()) { if (Encoding.Unicode.GetString(b, 0, a.Receive(b)) == "16") Interlocked.Increment(ref got); a.Send(b, 2, SocketFlags.None); } } catch { } });
            using (var c = new Client(h.ServerPort, "127.0.0.9"))
                c.Send("16_3");
            // Three tasks call SendSocketClient("16") 2000 times each, directly from pool threads
            // and not through the UI thread.
            Task.WaitAll(Enumerable.Range(0, 3).Select(t => Task.Run(() => { for (int i = 0; i < 2000; i++) h.Call("SendSocketClient", "16"); })).ToArray());
            // The six sender threads leave their loops after their current Send.
            Volatile.Write(ref done, 1);
            h.Set("debug", true);
            l.Stop();
            foreach (var t in others) t.Join();
            Assert.Equal(6000, Volatile.Read(ref got));
        }

        [Fact]
        public void PressOfTagNoClientLit_IsLogged()
        {
            h.StartService("上尚");
            // No client lit tag 99 in this run. The press file is read asynchronously, so the test
            // waits for the SendSocketClient log line.
            File.WriteAllText("Dapapi.press", "1 99\n");
            Assert.True(Host.WaitFor(() => h.Log().Contains("SendSocketClient")));
            Assert.Contains("灭灯99|收到信号", h.Log());
        }

        [Fact]
        public void Stop_ClosesListener()
        {
            h.StartService("上尚");
            h.Ui(() => h.Call("tsButStop_Click", null, EventArgs.Empty));
            Assert.Contains("服务已停止", h.Log());
            Assert.True(h.Ui(() => h.Ctl<ToolStripButton>("tsButBegin").Enabled));
            // The listener is closed, so Connect in the Client constructor throws.
            Assert.ThrowsAny<SocketException>(() => new Client(h.ServerPort));
        }

        [Fact]
        public void DebugCommandBox_RunsCommandLocally()
        {
            h.Set("Verson", "上尚");
            string log = Host.Dapapi(() => h.Ui(() =>
            {
                h.Ctl<ToolStripTextBox>("tsTxtCommand").Text = "21_5";
                // Enter in the command box runs the command locally, with no socket involved, and
                // it reaches the Dapapi log like a client's.
                h.Call("tsTxtCommand_KeyDown", null, new KeyEventArgs(Keys.Enter));
            }));
            Assert.Contains("AB_LB_DspStr(1,21,\"     5\",0,0)", log);
        }

        [Fact]
        public void ClearButton_EmptiesLog()
        {
            // A single Invoke keeps the UI thread for the whole lambda, so clear and count see the
            // same list.
            Assert.Equal(0, h.Ui(() => // one UI turn: no other thread's log line can come between
            {
                h.Call("AddRunningInfo", "x");
                h.Call("tsButClear_Click", null, EventArgs.Empty);
                return h.Ctl<ListBox>("lstRunningInfo").Items.Count;
            }));
        }

        [Fact]
        public void TrayShow_RestoresHiddenWindow() // minimising needs a window manager; Xvfb has none
        {
            h.Ui(() => h.Form.Hide());
            h.Ui(() => h.Call("显示ToolStripMenuItem_Click", null, EventArgs.Empty));
            // The tray item must make the form visible again, show it in the taskbar and leave it
            // in Normal state.
            Assert.True(h.Ui(() => h.Form.Visible && h.Form.ShowInTaskbar && h.Form.WindowState == FormWindowState.Normal));
        }

        [Fact]
        public void Exit_IsRefusedWhileRunning()
        {
            h.StartService("上尚");
            Assert.True(h.Ui(() => h.Ctl<ToolStripButton>("tsButStop").Enabled)); // else closing would end the test host
            h.Ui(() => h.Call("退出程序ToolStripMenuItem_Click", null, EventArgs.Empty));
            // Host's timer closed the refusal box and queued its text.
            Assert.Contains(h.Boxes, b => b.Contains("服务开启时不允许退出程序"));
            Assert.True(h.Ui(() => h.Form.Visible));
        }

        [Fact]
        public void About_ShowsDesignerAndVersions()
        {
            h.Ui(() => h.Call("关于ToolStripMenuItem_Click", null, EventArgs.Empty));
            // Entries are "caption|text", so "提示|" checks the caption and the other parts check
            // the text.
            Assert.Contains(h.Boxes, b => b.StartsWith("提示|") && b.Contains("设计：WZQ QQ10000001") && b.Contains("程序集版本：1.0.0.0"));
        }
    }
}
