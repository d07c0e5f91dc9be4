/*
 * Sends a registration request built from a copy of the shared FrmMdiMain.rsInfo, carrying the
 * entered unit name, FrmMdiMain.sysID and RegType "Reg", and then acts on the reply's RetType.
 * Only a Success reply replaces the shared info, calls CreateDesFile and closes the form with OK.
 * Every other outcome shows a message and leaves the form open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RegServerControl;

namespace GarbeLia.MDIFrom
{
    /// <summary>
    /// 产品注册: sends the company name and module list to the central registration server
    /// </summary>
    public class FrmReg : Form
    {
        public TextBox txtDwmch = new TextBox { Location = new Point(90, 12), Width = 200 };
        public Button btnReg = new Button { Text = "注册", Location = new Point(90, 45) };

        public FrmReg()
        {
            Text = "产品注册";
            ClientSize = new Size(310, 85);
            Controls.AddRange(new Control[] { new Label { Text = "单位名称", Location = new Point(12, 15), AutoSize = true }, txtDwmch, btnReg });
            AcceptButton = btnReg;
            btnReg.Click += BtnReg_Click;
            // rsInfo may be null here, and the box then starts empty.
            txtDwmch.Text = FrmMdiMain.rsInfo?.In_dwmch;
        }

        private void BtnReg_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtDwmch.Text))
            {
                MessageBox.Show("请输入单位名称！");
                return;
            }
            try
            {
                // Working on a TransClass copy leaves rsInfo and its module rows untouched if the
                // request fails or is refused.
                RegStrInfo info = TransClass<RegStrInfo, RegStrInfo>.Trans(FrmMdiMain.rsInfo);
                info.In_dwmch = txtDwmch.Text.Trim();
                info.In_mid = FrmMdiMain.sysID;
                info.RegType = "Reg";
                RegStrInfo reply = FrmMdiMain.SendReg(info);
                // A null reply is reported as a network timeout.
                if (reply == null)
                    MessageBox.Show("请求注册，网络链接超时，请重试！");
                else if (reply.RetType == "Success")
                {
                    // In_mid is set again before the reply becomes the shared info, so the stored
                    // object carries FrmMdiMain.sysID whatever the server sent back.
                    reply.In_mid = FrmMdiMain.sysID;
                    FrmMdiMain.rsInfo = reply;
                    FrmMdiMain.CreateDesFile(FrmMdiMain.regName);
                    MessageBox.Show("注册成功！");
                    DialogResult = DialogResult.OK;
                }
                else if (reply.RetType == "Retry" || reply.RetType == "Error")
                    MessageBox.Show(reply.Out_Msg);
                else
                    MessageBox.Show("请求注册，等待审批中！");
            }
            catch (Exception ex)
            {
                // Exceptions from the copy or the send are shown as a message and the form stays
                // open.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
