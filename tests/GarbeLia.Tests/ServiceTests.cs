/*
 * Tests the console's service and its licence rules with the licence placed straight into
 * FrmMdiMain.rsInfo. Serving starts a console in a fresh folder, sets a licence ending in ten days
 * and calls the start handler. Requests then go over TCP through Ask while Pump keeps the form
 * answering. Other tests drive the online check and the registration dialog against a Peer playing
 * the central server, and CheckReg_Rules calls ClassCkReg.CheckReg directly on a licence object.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using RegServerControl;
using Xunit;
using static GarbeLia.Tests.Host;

namespace GarbeLia.Tests
{
    /// <summary>The service and the licence enforcement, behind the check (licence set in memory).</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Formats a date relative to now as yyyy-MM-dd, the form the licence fields use; Today(10)
        /// is ten days ahead and Today(-1) is yesterday.
        /// </summary>
        static string Today(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");

        /// <summary>Starts the console, puts a licence in memory, starts the service as the start button does.</summary>
        static FrmMdiMain Serving(out int port)
        {
            NewDir();
            var f = Start();
            FrmMdiMain.rsInfo = Licence(Today(10));
            // The start handler proceeds only because the licence set just before passes the
            // check, and an enabled stop button shows the service is running.
            Call(f, "tsButBegin_Click", null, null);
            Assert.True(((ToolStripButton)Get(f, "TsButStop")).Enabled);
            // The port the form listens on, taken from its private field after NewDir rewrote the
            // INI.
            port = (int)Get(f, "ServerPort");
            return f;
        }

        /// <summary>
        /// A stopped service refuses the connection, and the failure surfaces as an exception from
        /// Pump.
        /// </summary>
        static void Refused(int port) =>
            Assert.ThrowsAny<Exception>(() => Pump(Ask(port, "GetRegStr|2026-01-01|x|SKWMS")));

        [Fact]
        public void Service_AnswersModuleStatus_EncryptedPerModule()
        {
            var f = Serving(out int port);
            // Sets a value the reply must not show, to prove the reply is built from a copy of the
            // licence.
            FrmMdiMain.rsInfo.DtRegInfo[0].Out_days = 99;
            // DPS is moved to First, so its reply must decrypt with First while SKWMS stays on
            // Second.
            KeyTable["DPS"] = First;
            // Sends four requests on one connection: a purchased module, an unpurchased one, a
            // module missing from the licence and a line that is not a query. The last two get the
            // same plain reply.
            string[] r = Pump(Ask(port, "GetRegStr|" + Today(0) + "|chanph|SKWMS", "GetRegStr|" + Today(0) + "|x|DPS",
                "GetRegStr|" + Today(0) + "|x|JPS", "Hello"));
            // The reply's fields are separated by bars: registration date, end date, forever flag,
            // status text, days left, company, pass flag and, for this module, the connection
            // string. Days left is 10 because the end date is ten days out; the DPS reply below
            // has an empty registration date and no connection string.
            Assert.Equal("2026-01-01|" + Today(10) + "|False|注册正常|10|测试公司|True|" + FrmMdiMain.strDb,
                ClassDesPwd.DesDecrypt(r[0], Second));
            Assert.Equal("|" + Today(10) + "|False|该模块未购买|10|测试公司|False", ClassDesPwd.DesDecrypt(r[1], First));
            Assert.Equal(new[] { "Server Say 66009393", "Server Say 66009393" }, r.Skip(2));
            Assert.Equal(99, FrmMdiMain.rsInfo.DtRegInfo[0].Out_days);   // the reply worked on a copy
            // The stop handler logs the stop and closes the listener, so the next connection is
            // refused.
            Call(f, "tsButStop_Click", null, null);
            Assert.Contains("服务已停止", Log(f));
            Refused(port);
            f.Hide();
        }

        [Fact]
        public void Timer_StopsRunningService_WhenLicenceExpires()
        {
            var f = Serving(out int port);
            // One tick with a valid licence leaves the service running.
            Call(f, "TimerBar_Tick", null, null);
            Assert.True(((ToolStripButton)Get(f, "TsButStop")).Enabled);
            // An end date of today counts as expired, so the next tick stops the service and
            // reports the stop in the status bar.
            FrmMdiMain.rsInfo.DtRegInfo[0].Out_endDate = Today(0);
            Call(f, "TimerBar_Tick", null, null);
            Assert.False(((ToolStripButton)Get(f, "TsButStop")).Enabled);
            Assert.StartsWith("服务停止", ((ToolStripStatusLabel)Get(f, "tsLbl1")).Text);
            Refused(port);
            f.Hide();
        }

        [Fact]
        public void CheckReg_Rules()
        {
            // The server date is ten days before the end date, so the first check passes and
            // stores 10 in Out_days.
            RegStrInfo info = Licence("2026-03-11");
            info.In_serverDate = "2026-03-01";
            Assert.True(ClassCkReg.CheckReg(ref info));
            Assert.Equal(10, info.DtRegInfo[0].Out_days);
            // With a module name, only that module's entry decides: purchased passes, while
            // unpurchased or absent fails.
            Assert.True(ClassCkReg.CheckReg(ref info, "SKWMS"));
            Assert.False(ClassCkReg.CheckReg(ref info, "DPS"));      // not purchased
            Assert.False(ClassCkReg.CheckReg(ref info, "JPS"));      // unknown module
            info.In_serverDate = "2026-03-11";                        // expired on the end date
            Assert.False(ClassCkReg.CheckReg(ref info));
            Assert.Equal(0, info.DtRegInfo[0].Out_days);
            info.DtRegInfo[0].Out_isRegForever = true;               // forever ignores the date
            Assert.True(ClassCkReg.CheckReg(ref info, "SKWMS"));
            info.DtRegInfo[0].Out_isRegForever = false;
            // An end date that cannot be parsed fails the check instead of throwing.
            info.DtRegInfo[0].Out_endDate = "bad";
            info.In_serverDate = "2026-03-01";
            Assert.False(ClassCkReg.CheckReg(ref info));
            // An empty module list and a null list both fail without throwing.
            info.DtRegInfo.Clear();
            Assert.False(ClassCkReg.CheckReg(ref info));
            info.DtRegInfo = null;
            Assert.False(ClassCkReg.CheckReg(ref info));
        }

        [Fact]
        public void OnlineCheck_PeerRefuses_Error_Retry_Pending()
        {
            NewDir();
            var f = Start();
            FrmMdiMain.rsInfo = Licence(Today(30));
            // A Retry reply logs the server's message and leaves the licence dates as they were.
            using (var p = new Peer(new RegStrInfo { RetType = "Retry", Out_Msg = "请稍后重试" }))
            {
                // p.Request waits for the peer's exchange, and the request carries this machine's
                // id.
                Call(f, "CheckWebReg");
                Assert.Equal(FrmMdiMain.sysID, p.Request.In_mid);
            }
            Assert.Contains("请稍后重试", Log(f));
            Assert.Equal(Today(30), FrmMdiMain.rsInfo.DtRegInfo[0].Out_endDate);
            // A Wait reply logs the pending-approval message.
            using (new Peer(new RegStrInfo { RetType = "Wait" }))
                Call(f, "CheckWebReg");
            Assert.Contains("请求注册，等待审批中！", Log(f));
            // An Error reply logs the server's text and moves every module's end date to
            // yesterday, which expires the licence.
            using (new Peer(new RegStrInfo { RetType = "Error", Out_Msg = "机器码无效" }))
                Call(f, "CheckWebReg");
            Assert.Contains("机器码无效", Log(f));
            Assert.All(FrmMdiMain.rsInfo.DtRegInfo, d => Assert.Equal(Today(-1), d.Out_endDate));
            f.Hide();
        }

        [Fact]
        public void OnlineCheck_NoPeer_CapsPurchasedModulesAtSevenDays()
        {
            NewDir();
            var f = Start();
            // No Peer is listening here, so the connection attempt fails.
            FrmMdiMain.rsInfo = Licence(Today(30));
            try
            {
                Call(f, "CheckWebReg");
                // After the failed contact, the purchased module's 30 days are cut to 7 and its
                // end date to a week from today, while the unpurchased module keeps 30.
                Assert.Equal(new[] { 7, 30 }, FrmMdiMain.rsInfo.DtRegInfo.Select(d => d.Out_days));
                Assert.Equal(Today(7), FrmMdiMain.rsInfo.DtRegInfo[0].Out_endDate);
                Assert.Contains("请求注册，网络链接超时，请重试！", Log(f));
            }
            finally
            {
                System.IO.File.Delete(FrmMdiMain.regName);   // rewritten from the test's in-memory licence
            }
            f.Hide();
        }

        [Fact]
        public void CheckMenu_SendsCheck_ShowsRefusal()
        {
            NewDir();
            var f = Start();
            // The Modal must exist before the click because the handler shows its box modally.
            using (var m = new Modal())
            using (var p = new Peer(new RegStrInfo { RetType = "Error", Out_Msg = "机器码无效" }))
            {
                // The check menu sends a request of type Check, and the Error reply's message
                // appears as the only message box.
                Call(f, "tsmCheckRegister_Click", null, null);
                Assert.Equal("Check", p.Request.RegType);
                Assert.Equal(new[] { "机器码无效" }, m.Boxes);
            }
            f.Hide();
        }

        [Fact]
        public void RegDialog_SendsRegistration_ShowsRefusal()
        {
            NewDir();
            var f = Start();
            // The dialog action fills the company name and presses register while the dialog is
            // shown.
            using (var m = new Modal(d =>
            {
                var r = (MDIFrom.FrmReg)d;
                r.txtDwmch.Text = "测试公司";
                r.btnReg.PerformClick();
            }))
            using (var p = new Peer(new RegStrInfo { RetType = "Retry", Out_Msg = "请稍后重试" }))
            {
                Call(f, "产品注册ToolStripMenuItem_Click", null, null);
                Assert.Equal("测试公司", p.Request.In_dwmch);
                Assert.Equal("Reg", p.Request.RegType);
                // The request carries both modules of the licence built at start-up.
                Assert.Equal(2, p.Request.DtRegInfo.Count);
                Assert.Equal(new[] { "请稍后重试" }, m.Boxes);
            }
            // A registration date is written to the INI even though the server asked for a retry.
            Assert.NotEqual("", FrmMdiMain.ini.ReadValue("RegDate", "Date", ""));
            Assert.Null(FrmMdiMain.rsInfo.RegType);   // the request went on a copy
            // The licence built at start still fails the check after the refused registration.
            Assert.False(ClassCkReg.CheckReg(ref FrmMdiMain.rsInfo));
            f.Hide();
        }
    }
}
