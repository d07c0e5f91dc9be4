/*
 * Dialog with two text boxes for the registration server's IP and port. Both are exposed as string
 * properties that return the text exactly as typed.
 */
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 注册服务器地址设置，保存到 RegDll(ip:port)。
    /// </summary>
    public class FrmSetIp : FrmDialog
    {
        private TextBox txtIP = new TextBox { Name = "txtIP" };
        private TextBox txtPort = new TextBox { Name = "txtPort" };

        public FrmSetIp()
        {
            Text = "注册设置";
            AddRow("注册服务器IP", txtIP);
            AddRow("端口", txtPort);
        }

        public string IP { get { return txtIP.Text; } set { txtIP.Text = value; } }
        public string Port { get { return txtPort.Text; } set { txtPort.Text = value; } }
    }
}
