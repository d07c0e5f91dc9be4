/*
 * Opens FrmMain on the test thread, calls its private menu handlers by reflection, and checks the
 * settings files, database rows and static state those handlers change. Start writes the shipped
 * settings files, points RegDll at a local listener that refuses every registration, and pumps
 * messages until the window is visible. Close puts back the static vendor and Oracle flags. A
 * modal dialog is answered by calling Answer before the click that opens it: the timer then fills
 * and closes the dialog from inside the modal loop. The boxes counter records the dialogs closed
 * without a fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalvaRia.Bel;
using CalvaRia.Del;
using CalvaRia.Model;
using DataBaseConnectionString;
using Newtonsoft.Json;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>FrmMain's settings, registration and menu jobs, and the maintenance forms (issues 10, 11).</summary>
    public class FormsTests
    {
        /// <summary>Plays the registration server on loopback: records each request and refuses it.</summary>
        static readonly List<string> RegRequests = new List<string>();
        /// <summary>
        /// Set when the type is initialised: the refusing peer starts once and every Start reuses
        /// its port.
        /// </summary>
        static readonly int RegPort = RefusingPeer();
        /// <summary>
        /// Message boxes answered since the last Start, which resets it.
        /// </summary>
        static int boxes;

        static int RefusingPeer()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new Thread(() =>
            {
                // Serves one connection at a time: one Receive, record the text, send the refusal,
                // close. The background flag keeps the thread from holding the process open.
                while (true)
                    using (var c = l.AcceptSocket())
                    {
                        var b = new byte[2048];
                        int n = c.Receive(b);
                        // Locked because the tests read the list from their own thread.
                        lock (RegRequests) RegRequests.Add(Encoding.Unicode.GetString(b, 0, n));
                        c.Send(Encoding.Unicode.GetBytes("Server Say 66009393"));
                    }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        /// <summary>
        /// Settings files are copied from the application project folder four levels above the test
        /// output directory.
        /// </summary>
        static string Shipped(string name) =>
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_CalvaRia", name));

        /// <summary>Writes the shipped settings (RegDll pointed at the refusing peer) and opens the main window.</summary>
        static FrmMain Start(bool keepLinks = false)
        {
            Cal.NewHelper();
            // With keepLinks, TaskLink is left as the previous run saved it, so the next FrmMain
            // reads the saved links.
            foreach (var f in new[] { "TaskType", "IPINDEX", "SocketSetting", "GlobalSetting" }.Concat(keepLinks ? new string[0] : new[] { "TaskLink" }))
                File.WriteAllText(f, Shipped(f));
            File.WriteAllText("RegDll", "127.0.0.1:" + RegPort);
            // GatewayState is static, so entries from earlier tests are cleared before the window
            // starts.
            LightTaskHelper.GatewayState.Clear();
            boxes = 0;
            var frm = new FrmMain();
            frm.Show();
            Pump(() => frm.Visible);
            return frm;
        }

        static void Close(FrmMain frm)
        {
            // The vendor and Oracle flags are static; resetting them keeps a test that changed
            // them from affecting the next one.
            GlobalSetting.cj = EBqCj.ShangShang;
            CreateConnection.TaskSqlIsOracle = CreateConnection.LempSqlIsOracle = false;
            frm.Close();
            frm.Dispose();
        }

        static bool Pump(Func<bool> f, int ms = 8000)
        {
            // Polls every 20 ms while pumping window messages, until f holds or ms elapse (8 s by
            // default), then evaluates f once more so a late true still counts.
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end && !f(); Thread.Sleep(20))
                Application.DoEvents();
            return f();
        }

        /// <summary>Answers the next modal window of type T (or a message box when T is Form): fill, then OK.</summary>
        static void Answer<T>(Action<T> fill = null, DialogResult result = DialogResult.OK) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while ShowDialog
            // runs its modal loop inside the click.
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // Takes the newest visible modal form of type T; until one is open, the tick does
                // nothing.
                var f = Application.OpenForms.OfType<T>().LastOrDefault(d => d.Visible && d.Modal);
                if (f == null) return;
                // Disposed at the first match, so one Answer closes one dialog and must be armed
                // again before each click.
                t.Dispose();
                if (fill == null) boxes++; else fill(f);
                // Setting DialogResult on a modal form closes it with that result.
                f.DialogResult = result;
            };
            t.Start();
        }

        /// <summary>
        /// The handlers are private, so they are invoked by name with a null sender.
        /// </summary>
        static void Click(object o, string handler) => Cal.Call(o, handler, null, EventArgs.Empty);

        /// <summary>
        /// Searches child controls too and clicks the first button found by that name.
        /// </summary>
        static void Press(Control form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        [Fact]
        public void Start_ReadsSettings_RefusedRegistration_TipsPump()
        {
            var frm = Start();
            var lt = (LightTaskHelper)Cal.Get(frm, "ltHelper");
            // These values come from the shipped TaskType, IPINDEX, SocketSetting and TaskLink
            // files.
            Assert.Equal(5, lt.taskInterval);
            Assert.Equal(new[] { 1 }, lt.GatewayIDs);
            Assert.Equal(6000, lt.ServerPort);
            Assert.Equal(6001, lt.ClientPort);
            Assert.Contains("calvaria_task", CreateConnection.TaskSqlStr);
            Assert.Contains("calvaria_label", CreateConnection.LempSqlStr);
            // The title gets this suffix once the refusing peer has answered.
            Assert.True(Pump(() => frm.Text.EndsWith("注册已到期或未注册")));
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            lock (RegRequests)
            {
                // One request per service, each carrying today's date and an empty field.
                Assert.Contains("GetRegStr|" + today + "||JPS", RegRequests);
                Assert.Contains("GetRegStr|" + today + "||DPS", RegRequests);
            }

            // On the next timer tick, type 0 goes to the JPS box, 1 to the DPS box and 2 to the
            // error box; type 2 is also logged to an hourly file under Log/BQTips.
            QueTips.Tips.Enqueue(new QueueModel { Type = 0, Msg = "jps-tip" });
            QueTips.Tips.Enqueue(new QueueModel { Type = 1, Msg = "dps-tip" });
            QueTips.Tips.Enqueue(new QueueModel { Type = 2, Msg = "bq-tip" });
            Click(frm, "timer1_Tick");
            Assert.Contains("jps-tip", ((TextBox)Cal.Get(frm, "txtJPSMain")).Text);
            Assert.Contains("dps-tip", ((TextBox)Cal.Get(frm, "txtDPSMain")).Text);
            Assert.Contains("bq-tip", ((TextBox)Cal.Get(frm, "txtErr")).Text);
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "BQTips", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.Hour + "ValnotiaBQLog.log");
            Assert.True(Pump(() => File.Exists(log) && File.ReadAllText(log).Contains("bq-tip")));
            Close(frm);
        }

        [Fact]
        public void DatabaseDialogs_SaveTaskLink_UsedAtNextStart()
        {
            var frm = Start();
            // The first dialog edits the task link. The second, for the label link, is cancelled,
            // so its user change is dropped. The third saves port 3307 on the label link.
            Answer<FrmConnectionString>(d =>
            {
                Assert.Equal("calvaria_task", d.LinkDataBase);
                d.LinkType = "Oracle";
                d.LinkDataBase = "other_task";
            });
            Click(frm, "tsmTaskDbSet_Click");
            Answer<FrmConnectionString>(d => d.LinkUser = "nobody", DialogResult.Cancel);
            Click(frm, "tsmLempDBSet_Click");
            Answer<FrmConnectionString>(d => d.LinkPort = "3307");
            Click(frm, "tsmLempDBSet_Click");
            Close(frm);

            // TaskLink holds both links as JSON; the label user is still as shipped because that
            // dialog was cancelled.
            var saved = JsonConvert.DeserializeObject<LempTaskLink>(File.ReadAllText("TaskLink"));
            Assert.Equal("Oracle", saved.TaskLink.LinkType);
            Assert.Equal("wms", saved.LempLink.LinkUser);
            // The next start applies the saved links: Oracle for tasks, the new database name and
            // the new port.
            frm = Start(keepLinks: true);
            Assert.True(CreateConnection.TaskSqlIsOracle);
            Assert.Contains("other_task", CreateConnection.TaskSqlStr);
            Assert.Contains("3307", CreateConnection.LempSqlStr);
            Close(frm);
            // Restored so later tests start from the shipped links.
            File.WriteAllText("TaskLink", Shipped("TaskLink"));
        }

        [Fact]
        public void SettingsDialogs_SaveRegDll_SocketSetting_TaskType_GlobalSetting()
        {
            var frm = Start();
            var lt = (LightTaskHelper)Cal.Get(frm, "ltHelper");
            Answer<FrmSetIp>(d => d.Port = "6106");
            Click(frm, "tsmRegister_Click");
            // RegDll keeps its address and takes the port from the dialog.
            Assert.Equal("127.0.0.1:6106", File.ReadAllText("RegDll"));

            Answer<FrmSowSetting>(d => d.ClientPort = 6101);
            Click(frm, "tsmSowSetting_Click");
            // SocketSetting is server port, client port and server IP joined by underscores.
            Assert.Equal("6000_6101_" + lt.ServerIP, File.ReadAllText("SocketSetting"));

            Answer<FrmWorkStyle>(d =>
            {
                d.TaskType = 2; d.ShowPiHao = true; d.TaskInterval = 9; d.LanZiType = 1;
                d.FhtShowBs = 2; d.RFIDOn = 1; d.LastFm = 1; d.RwcsKjfs = 1;
            });
            Click(frm, "tsmWorkStyle_Click");
            // TaskType joins the eight dialog values in order with underscores, the bool written
            // as True; the helper takes the new LanZiType at once.
            Assert.Equal("2_True_9_1_2_1_1_1", File.ReadAllText("TaskType"));
            Assert.Equal(1, lt.LanZiType);

            Answer<FrmChangJia>(d => d.cj = EBqCj.FenveDex);
            Click(frm, "tsmSelectCj_Click");
            // GlobalSetting holds the vendor enum's name.
            Assert.Equal("FenveDex", File.ReadAllText("GlobalSetting"));
            Close(frm);
            foreach (var f in new[] { "TaskType", "SocketSetting", "GlobalSetting" })
                File.WriteAllText(f, Shipped(f));
        }

        [Fact]
        public void GatedItems_RefusedWhileUnregistered()
        {
            var frm = Start();
            Assert.True(Pump(() => frm.Text.EndsWith("注册已到期或未注册")));
            // Each gated handler shows one message box instead of its action, so one Answer is
            // armed per click.
            foreach (var h in new[] { "tsmGet_Click", "tsmJhStart_Click", "tsmBzStart_Click", "tsmShowNow_Click" })
            {
                Answer<Form>();
                Click(frm, h);
            }
            Assert.Equal(4, boxes);
            // Nothing started: no connection flags, no current-task form and no gateway entries.
            Assert.False((bool)Cal.Get(frm, "IsJhConnect") || (bool)Cal.Get(frm, "IsBzConnect"));
            Assert.Null(Cal.Get(frm, "frmNowTask"));
            Assert.Empty(LightTaskHelper.GatewayState);
            Close(frm);
        }

        [Fact]
        public void ClearTips_ToggleDetails_CloseRefusedWhileRunning_ElseGatewaysCleared()
        {
            var frm = Start();
            var txt = (TextBox)Cal.Get(frm, "txtJPSMain");
            txt.Text = "x";
            Click(frm, "tsmClearTips_Click");
            Assert.Equal("", txt.Text);
            Click(frm, "tsmShowDetails_Click");
            // isShowMx is static, and each click flips it between 1 and 0.
            Assert.Equal(1, FrmMain.isShowMx);
            Click(frm, "tsmShowDetails_Click");
            Assert.Equal(0, FrmMain.isShowMx);

            // IsJhConnect is private, so it is set by reflection to make the form look as if
            // picking is running.
            var running = typeof(FrmMain).GetField("IsJhConnect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            running.SetValue(frm, true);
            // Closing while picking is marked as running is refused, and the form is not disposed.
            frm.Close();
            Assert.False(frm.IsDisposed);
            running.SetValue(frm, false);
            // With nothing running, closing disposes the form, and a call on gateway 1, marked 7
            // here, must appear in the log. Dapapi.log is deleted before this close.
            LightTaskHelper.GatewayState[1] = 7;
            File.Delete("Dapapi.log");
            frm.Close();
            Assert.True(frm.IsDisposed);
            Assert.Contains(Cal.Log(), l => l.Contains("(1,"));
        }

        [Fact]
        public void ControllerSettings_AddChangeDelete_SavesIpIndex()
        {
            var frm = Start();
            Click(frm, "tsmConntroller_Click");
            var form = (FrmController)Cal.Get(frm, "frmController");
            // Adds gateway 2 and changes gateway 1's port; each save shows a message box.
            form.Table.Rows.Add("2", "4661", "127.0.0.1");
            form.Table.Rows[0]["Port"] = "4662";
            Answer<Form>();
            Press(form, "btnSave");
            // IPINDEX gets one line per row (gateway, port, address) joined by CRLF.
            Assert.Equal("1 4662 127.0.0.1\r\n2 4661 127.0.0.1", File.ReadAllText("IPINDEX"));
            form.Table.Rows[0].Delete();
            Answer<Form>();
            Press(form, "btnSave");
            Assert.Equal("2 4661 127.0.0.1", File.ReadAllText("IPINDEX"));
            // A row for gateway 12 leaves IPINDEX as it was, though that save still shows a box,
            // three in all.
            form.Table.Rows.Add("12", "4661", "127.0.0.1");
            Answer<Form>();
            Press(form, "btnSave");
            Assert.Equal(3, boxes);
            Assert.Equal("2 4661 127.0.0.1", File.ReadAllText("IPINDEX"));
            Close(frm);
        }

        [Fact]
        public void Zones_AddChangeDelete_EmptyNameRefused()
        {
            var frm = Start();
            Click(frm, "tsmFenZu_Click");
            var form = (FrmFenZu)Cal.Get(frm, "frmfen");
            // The rows are loaded after the form opens, so the test pumps until they exist.
            Assert.True(Pump(() => form.Rows != null));
            form.Rows.Add(new LempFenZuTable { FenZu = "D", XuHao = 4 });
            form.Rows.Single(d => d.FenZu == "A").XuHao = 9;
            form.Rows.Remove(form.Rows.Single(d => d.FenZu == "B"));
            Press(form, "btnSave");
            // GROUP_CONCAT joins zone and number per row: A changed to 9, B deleted, C left at 3,
            // D added with 4.
            Assert.Equal("A9,C3,D4", Cal.Scalar("SELECT GROUP_CONCAT(FenZu, XuHao ORDER BY FenZu) FROM calvaria_label.LempFenZuTable"));
            // A blank zone name is refused with a box and nothing is saved, so the table keeps
            // three rows.
            form.Rows.Add(new LempFenZuTable { FenZu = " ", XuHao = 5 });
            Answer<Form>();
            Press(form, "btnSave");
            Assert.Equal(1, boxes);
            Assert.Equal(3L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_label.LempFenZuTable"));
            Close(frm);
        }

        [Fact]
        public void LabelMapping_TypeByName_AddChangeDelete()
        {
            var frm = Start();
            Click(frm, "tsmSetting_Click");
            var form = (FrmSetting)Cal.Get(frm, "frmSetting");
            Assert.True(Pump(() => form.Rows != null));
            var grid = (DataGridView)form.Controls.Find("grid", true)[0];
            // The type column shows number and name; choosing a name saves its number, 5 for the
            // row with Id 2.
            Assert.Equal("0 二窗拣货标签", grid["cboLempType", 1].Value);
            grid["cboLempType", 1].Value = "5 三窗拣货标签";
            // One Save stores the type change, the new A-05 row and the removal of XA2.
            form.Rows.Add(new LempContectTable { FenZu = "A", Jwh = "A-05", GatewayID = 1, NodeAddr = "20", LempType = 4, Color = 1 });
            form.Rows.Remove(form.Rows.Single(d => d.Jwh == "XA2"));
            Press(form, "btnSave");
            Assert.Equal("20", Cal.Scalar("SELECT NodeAddr FROM calvaria_label.LempContectTable WHERE Jwh='A-05'"));
            Assert.Equal(5, Cal.Scalar("SELECT LempType FROM calvaria_label.LempContectTable WHERE Id=2"));
            Assert.Equal(0L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_label.LempContectTable WHERE Jwh='XA2'"));
            Close(frm);
        }

        [Fact]
        public void Pickers_AddDelete()
        {
            var frm = Start();
            Click(frm, "tsmZyWh_Click");
            var form = (FrmRfidBind)Cal.Get(frm, "frmRfid");
            Assert.True(Pump(() => form.Rows != null));
            form.Rows.Add(new RfidBindHumanTable { UID = "UID002", DzyName = "李四" });
            // The first bound picker is removed, so only the added one remains in the table.
            form.Rows.RemoveAt(0);
            Press(form, "btnSave");
            Assert.Equal("UID002李四", Cal.Scalar("SELECT GROUP_CONCAT(UID, DzyName) FROM calvaria_label.RfidBindHumanTable"));
            Close(frm);
        }

        [Fact]
        public void ConnectControllers_FillsGatewayState_UnknownGatewayNotConnected()
        {
            Cal.NewHelper();
            LightTaskHelper.GatewayState.Clear();
            File.WriteAllText("IPINDEX", "1 4660 127.0.0.1\r\n2 4661 127.0.0.1");
            // Showing the form connects every IPINDEX gateway and lists them. After IPINDEX is cut
            // to gateway 1, Connect leaves gateway 2 unconnected, and the list's fourth column
            // shows each state.
            var form = new FrmControllerOperate();
            var list = (ListView)form.Controls.Find("lvState", true)[0];
            form.Show();
            Assert.True(Pump(() => list.Items.Count == 2));
            Assert.True(LightTaskHelper.GatewayState.Values.All(d => d == 7));
            File.WriteAllText("IPINDEX", "1 4660 127.0.0.1");
            Press(form, "btnConnect");
            Assert.Equal(7, LightTaskHelper.GatewayState[1]);
            Assert.NotEqual(7, LightTaskHelper.GatewayState[2]);
            Assert.Equal("已连接", list.Items[0].SubItems[3].Text);
            Assert.StartsWith("未连接", list.Items[1].SubItems[3].Text);
            form.Close();
            LightTaskHelper.GatewayState.Clear();
        }

        [Fact]
        public void CurrentTasks_ShowsZoneTask_RestartReachesRestartJPS()
        {
            var frm = Start();
            // A zone A task is placed straight into the static factory. The grid shows its job in
            // column 1, and the test expects 2 in column 3.
            OnlyOne.Intence.JPSFactory["A"] = new FenZuTask
            {
                Job_No = "J001", TaskState = EFzTState.JPSActived, MxCount = 1,
                Details = new List<JobMx> { new JobMx { jwh = "A-01", Lemp = new LempContectTable { GatewayID = 1, NodeAddr = "1" } } }
            };
            var form = new FrmNowTask { MdiParent = frm };
            // The form's ReStart event is routed to FrmMain's private handler, which puts the task
            // in the wcs_delete_add_gd state.
            form.ReStart += o => Cal.Call(frm, "FrmNowTask_ReStart", o);
            form.Show();
            var grid = (DataGridView)form.Controls.Find("grid", true)[0];
            Assert.True(Pump(() => grid.Rows.Count == 1));
            Assert.Equal("J001", grid.Rows[0].Cells[1].Value);
            Assert.Equal("2", grid.Rows[0].Cells[3].Value);
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Press(form, "btnReStart");
            Assert.Equal(EFzTState.wcs_delete_add_gd, OnlyOne.Intence.JPSFactory["A"].TaskState);
            // The factory is static, so it is cleared before the next test.
            OnlyOne.Intence.JPSFactory.Clear();
            Close(frm);
        }
    }
}
