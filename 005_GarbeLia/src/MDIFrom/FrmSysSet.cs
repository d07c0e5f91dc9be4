/*
 * Edits three values in the [系统设置] section of FrmMdiMain.ini: port, server IP and auto-run. When a
 * value is missing, the form shows 6000, an empty IP and unchecked. Save writes all three only
 * after the port parses as an int, stores auto-run as "1" or "0", and closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarbeLia.MDIFrom
{
    /// <summary>
    /// 服务端口设置: [系统设置] 端口, 服务器IP, 自动运行
    /// </summary>
    public class FrmSysSet : Form
    {
        public TextBox txtPort = new TextBox { Location = new Point(90, 12), Width = 150 };
        public TextBox txtIP = new TextBox { Location = new Point(90, 42), Width = 150 };
        public CheckBox chkAuto = new CheckBox { Text = "自动运行", Location = new Point(90, 72), AutoSize = true };
        public Button btnOK = new Button { Text = "保存", Location = new Point(90, 104) };

        public FrmSysSet()
        {
            Text = "服务端口设置";
            ClientSize = new Size(260, 140);
            Controls.AddRange(new Control[] {
                new Label { Text = "端口", Location = new Point(12, 15), AutoSize = true }, txtPort,
                new Label { Text = "服务器IP", Location = new Point(12, 45), AutoSize = true }, txtIP, chkAuto, btnOK });
            AcceptButton = btnOK;
            btnOK.Click += BtnOK_Click;
            txtPort.Text = FrmMdiMain.ini.ReadValue("系统设置", "端口", "6000");
            txtIP.Text = FrmMdiMain.ini.ReadValue("系统设置", "服务器IP", "");
            // Only the exact text "1" counts as on; any other stored value shows unchecked.
            chkAuto.Checked = FrmMdiMain.ini.ReadValue("系统设置", "自动运行", "0") == "1";
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            int port;
            // int.TryParse accepts any Int32, so "-1" or "70000" pass this check. "abc" or an
            // empty box stops the save before anything is written.
            if (!int.TryParse(txtPort.Text.Trim(), out port))
            {
                MessageBox.Show("端口必须是数字！");
                return;
            }
            // Writing port.ToString() normalises the text, so "+0600" is stored as "600".
            FrmMdiMain.ini.WriteValue("系统设置", "端口", port.ToString());
            FrmMdiMain.ini.WriteValue("系统设置", "服务器IP", txtIP.Text.Trim());
            FrmMdiMain.ini.WriteValue("系统设置", "自动运行", chkAuto.Checked ? "1" : "0");
            DialogResult = DialogResult.OK;
        }
    }
}
