/*
 * Loads the four connection settings from the [setting] section of the shared FrmMdiMain.ini into
 * text boxes and writes them back on save. The password is stored in its EncryptionDecryption
 * (Base64) form. Saving only writes the file, and the message tells the user the change applies
 * after a restart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RegServerControl;

namespace GarbeLia.MDIFrom
{
    /// <summary>
    /// 数据库设置: [setting] ip, database, userid, pwd (pwd stored encoded)
    /// </summary>
    public class FrmDataBaseIni : Form
    {
        public TextBox txtIp = new TextBox(), txtDatabase = new TextBox(), txtUser = new TextBox(), txtPwd = new TextBox { PasswordChar = '*' };
        public Button btnOK = new Button { Text = "保存" };

        public FrmDataBaseIni()
        {
            Text = "数据库设置";
            ClientSize = new Size(260, 170);
            StartPosition = FormStartPosition.CenterScreen;
            string[] names = { "服务器", "数据库", "用户名", "密码" };
            TextBox[] boxes = { txtIp, txtDatabase, txtUser, txtPwd };
            // Each row sits 30 px below the previous one. For example, the password row (i = 3)
            // has its label at y 105 and its box at y 102, the box 3 px higher so the text lines
            // up.
            for (int i = 0; i < 4; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(12, 15 + 30 * i), AutoSize = true });
                boxes[i].SetBounds(90, 12 + 30 * i, 150, 21);
                Controls.Add(boxes[i]);
            }
            btnOK.Location = new Point(90, 135);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            btnOK.Click += BtnOK_Click;
            txtIp.Text = FrmMdiMain.ini.ReadValue("setting", "ip", "");
            txtDatabase.Text = FrmMdiMain.ini.ReadValue("setting", "database", "");
            txtUser.Text = FrmMdiMain.ini.ReadValue("setting", "userid", "");
            // A stored value that is not valid Base64 makes decode throw; the empty catch leaves
            // the password box empty so the form still opens.
            try { txtPwd.Text = EncryptionDecryption.decode(FrmMdiMain.ini.ReadValue("setting", "pwd", "")); }
            catch { }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Every value is trimmed except the password, which is encoded exactly as typed,
            // spaces included.
            FrmMdiMain.ini.WriteValue("setting", "ip", txtIp.Text.Trim());
            FrmMdiMain.ini.WriteValue("setting", "database", txtDatabase.Text.Trim());
            FrmMdiMain.ini.WriteValue("setting", "userid", txtUser.Text.Trim());
            FrmMdiMain.ini.WriteValue("setting", "pwd", EncryptionDecryption.encode(txtPwd.Text));
            MessageBox.Show("保存成功，重启程序后生效！");
            DialogResult = DialogResult.OK;
        }
    }
}
