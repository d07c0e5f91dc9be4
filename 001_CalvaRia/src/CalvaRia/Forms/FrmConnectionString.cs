/*
 * Dialog that edits the six fields of a database connection. Each field is exposed as a string
 * property whose getter reads, and whose setter writes, the matching control.
 */
using System.Windows.Forms;

namespace DataBaseConnectionString
{
    /// <summary>
    /// 数据库连接设置：类型(SqlServer/Oracle)、地址、端口、数据库、用户名、密码。
    /// </summary>
    public class FrmConnectionString : CalvaRia.FrmDialog
    {
        private ComboBox cboType = List("SqlServer", "Oracle");
        private TextBox txtIp = new TextBox { Name = "txtIp" };
        private TextBox txtPort = new TextBox { Name = "txtPort" };
        private TextBox txtDataBase = new TextBox { Name = "txtDataBase" };
        private TextBox txtUser = new TextBox { Name = "txtUser" };
        /// <summary>
        /// The typed password is masked on screen, but the property returns the plain text.
        /// </summary>
        private TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };

        public FrmConnectionString()
        {
            cboType.Name = "cboType";
            AddRow("数据库类型", cboType);
            AddRow("服务器地址", txtIp);
            AddRow("端口", txtPort);
            AddRow("数据库", txtDataBase);
            AddRow("用户名", txtUser);
            AddRow("密码", txtPassword);
        }

        /// <summary>
        /// The getter returns the shown item. The setter looks up the value among the two items and
        /// ignores null or unknown text, so the current selection stays as it was: SqlServer, index
        /// 0, on a new dialog. Setting "Oracle" selects index 1.
        /// </summary>
        public string LinkType { get { return cboType.Text; } set { Select(cboType, cboType.Items.IndexOf(value ?? "")); } }
        public string LinkIp { get { return txtIp.Text; } set { txtIp.Text = value; } }
        public string LinkPort { get { return txtPort.Text; } set { txtPort.Text = value; } }
        public string LinkDataBase { get { return txtDataBase.Text; } set { txtDataBase.Text = value; } }
        public string LinkUser { get { return txtUser.Text; } set { txtUser.Text = value; } }
        public string LinkPassword { get { return txtPassword.Text; } set { txtPassword.Text = value; } }
    }
}
