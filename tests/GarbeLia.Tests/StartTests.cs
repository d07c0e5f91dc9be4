/*
 * Tests the console's start-up, its settings dialogs, the refused start and the close guard, each
 * in a fresh folder. A start with no central server reads the INI and database settings, builds a
 * two-module licence and logs the network timeout. It then refuses to run the service and gives
 * every module the default key. The dialog tests open a settings window through its menu handler,
 * let a Modal fill and confirm it, then check the INI and, where the value is read on start, a
 * second Start in the same folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using RegServerControl;
using Xunit;
using static GarbeLia.Tests.Host;

namespace GarbeLia.Tests
{
    /// <summary>Start-up, the settings dialogs, refused start, close guard.</summary>
    public class StartTests
    {
        [Fact]
        public void Start_ReadsIniAndDb_GoesOffline_RefusesService()
        {
            NewDir();
            using (var m = new Modal())
            {
                var f = Start();
                // The machine id is the system's machine identifier, trimmed and upper-cased.
                Assert.Equal(File.ReadAllText("/etc/machine-id").Trim().ToUpper(), FrmMdiMain.sysID);
                // The connection string is built from the INI's [setting] section.
                Assert.Contains("Initial Catalog=garbelia;", FrmMdiMain.strDb);
                Assert.Contains("Password=Wms#2026;", FrmMdiMain.strDb);
                Assert.Equal(new[] { "SKWMS", "DPS" }, FrmMdiMain.rsInfo.DtRegInfo.Select(d => d.Remark));
                // Only the purchased module is listed, shown by its module name.
                var shown = ((ListBox)Get(f, "lstProduct")).Items.Cast<ListViewItem>().ToList();
                Assert.Equal("仓储管理", shown.Single().Text);
                Assert.StartsWith("示例注册服务控制台", f.Text);
                string log = Log(f);
                Assert.Contains("请求注册，网络链接超时，请重试！", log);
                Assert.Contains("请正常注册后再启动服务！", log);
                Assert.False(((ToolStripButton)Get(f, "TsButStop")).Enabled);
                // The status bar reports the stopped service with its address and port.
                Assert.StartsWith("服务停止【127.0.0.1:", ((ToolStripStatusLabel)Get(f, "tsLbl1")).Text);
                // With no saved key choice, every module gets Second.
                Assert.Equal(new[] { Second, Second }, new[] { KeyTable["SKWMS"], KeyTable["DPS"] });
                // the offline path saved the DB list; it reads back and still fails the check
                Assert.True(FrmMdiMain.GetRegInfo(FrmMdiMain.regName));
                // The saved licence has a past end date, so it fails the check.
                Assert.Equal("2020-12-31", FrmMdiMain.rsInfo.DtRegInfo[0].Out_endDate);
                Assert.False(ClassCkReg.CheckReg(ref FrmMdiMain.rsInfo));
                // No message box was shown; the failures appear only in the log.
                Assert.Empty(m.Boxes);
                f.Hide();
            }
        }

        [Fact]
        public void SysSet_SavesPortAutoRunIp_AndPortIsReadBack()
        {
            NewDir();
            var f = Start();
            // The dialog action types a new port, IP and auto-run choice and presses OK; the port
            // is read back into ServerPort straight away.
            using (new Modal(d =>
            {
                var s = (MDIFrom.FrmSysSet)d;
                s.txtPort.Text = "6123";
                s.txtIP.Text = "127.0.0.2";
                s.chkAuto.Checked = true;
                s.btnOK.PerformClick();
            }))
                Call(f, "设置ToolStripMenuItem_Click", null, null);
            Assert.Equal(6123, Get(f, "ServerPort"));
            Assert.Equal("127.0.0.2", FrmMdiMain.ini.ReadValue("系统设置", "服务器IP", ""));
            Assert.Equal("1", FrmMdiMain.ini.ReadValue("系统设置", "自动运行", ""));
            f.Hide();
        }

        [Fact]
        public void DataBaseIni_SavesEncodedPassword_AndNextStartReadsIt()
        {
            NewDir(withDb: false);
            var f = Start();   // no [setting]: the start reports the database error
            using (var m = new Modal(d =>
            {
                var s = (MDIFrom.FrmDataBaseIni)d;
                s.txtIp.Text = "127.0.0.1";
                s.txtDatabase.Text = "garbelia";
                s.txtUser.Text = "wms";
                s.txtPwd.Text = "Wms#2026";
                s.btnOK.PerformClick();
            }))
            {
                Call(f, "数据库设置SToolStripMenuItem_Click", null, null);
                Assert.Contains("保存成功，重启程序后生效！", m.Boxes);
            }
            f.Hide();
            // The password is stored in the form EncryptionDecryption.encode gives, not as typed.
            Assert.Equal(EncryptionDecryption.encode("Wms#2026"), FrmMdiMain.ini.ReadValue("setting", "pwd", ""));
            Assert.NotEqual("Wms#2026", FrmMdiMain.ini.ReadValue("setting", "pwd", ""));
            // Removing the licence file and clearing the key table makes the second Start repeat
            // the full start-up with the saved database settings.
            File.Delete(FrmMdiMain.regName);
            KeyTable.Clear();
            using (var m = new Modal())
            {
                // This start shows no message box, so the database error seen before is gone.
                Start().Hide();
                Assert.Empty(m.Boxes);
            }
            // The stored password is decoded back into the connection string.
            Assert.Contains("User ID=wms;Password=Wms#2026;", FrmMdiMain.strDb);
            Assert.Equal(2, FrmMdiMain.rsInfo.DtRegInfo.Count);
        }

        [Fact]
        public void KeySet_MovesModuleToOldKey_IniKeepsIt_ReplyUsesIt()
        {
            NewDir();
            var f = Start();
            using (new Modal(d =>
            {
                var k = (MDIFrom.FrmKeySet)d;
                // Unchecking a module in the key list moves it to the old key when OK is pressed.
                k.lstKey.SetItemChecked(k.lstKey.Items.IndexOf("SKWMS"), false);
                k.btnOK.PerformClick();
            }))
                Call(f, "tsmNewKey_Click", null, null);
            Assert.Equal(First, KeyTable["SKWMS"]);
            Assert.Equal(Second, KeyTable["DPS"]);
            // The key choice is saved in the INI as a JSON list of NewOrOld entries, where NewOld
            // false marks the old key.
            var saved = JsonConvert.DeserializeObject<List<NewOrOld>>(FrmMdiMain.ini.ReadValue("DESKey", "Key", ""));
            Assert.False(saved.Single(n => n.Mkbh == "SKWMS").NewOld);
            // the next start takes the table from the INI
            KeyTable.Clear();
            Start().Hide();
            Assert.Equal(First, KeyTable["SKWMS"]);
            f.Hide();
        }

        [Fact]
        public void CloseGuard_RefusesCloseWhileServiceRuns()
        {
            NewDir();
            var f = Start();
            // After SetUIBut(true), the close is refused with one message box and the form stays
            // open and visible; SetUIBut(false) lets the test finish.
            Call(f, "SetUIBut", true);
            using (var m = new Modal())
            {
                f.Close();
                Assert.Equal(new[] { "服务开启时不允许退出程序！" }, m.Boxes);
            }
            Assert.False(f.IsDisposed);
            Assert.True(f.Visible);
            Call(f, "SetUIBut", false);
            f.Hide();
        }
    }
}
