/*
 * Opens each gateway listed in IPINDEX when the form is shown and on each button press. Each
 * returned status code is recorded by ID in LightTaskHelper.GatewayState and listed. The gateway
 * list is read once, when the form is created, so later edits to IPINDEX are seen only after
 * reopening the form.
 */
using CalvaRia.Bel;
using CalvaRia.Model;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 连接控制器：按所选标签厂家打开 IPINDEX 中的每个网关/控制器，状态写入 LightTaskHelper.GatewayState(7 为已连接)。
    /// </summary>
    public class FrmControllerOperate : Form
    {
        private List<string[]> gateways = FrmController.ReadIpIndex();
        private ListView lvState = new ListView { Name = "lvState", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public FrmControllerOperate()
        {
            Text = "连接控制器";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(460, 240);
            lvState.Columns.Add("编号", 60);
            lvState.Columns.Add("IP", 140);
            lvState.Columns.Add("端口", 70);
            lvState.Columns.Add("状态", 160);
            var btnConnect = new Button { Name = "btnConnect", Text = "重新连接", Dock = DockStyle.Bottom };
            btnConnect.Click += (s, e) => Connect();
            Controls.Add(lvState);
            Controls.Add(btnConnect);
            Shown += (s, e) => Connect();
        }

        private void Connect()
        {
            Cursor = Cursors.WaitCursor;
            lvState.Items.Clear();
            // Clearing first removes codes for gateways that are no longer listed.
            LightTaskHelper.GatewayState.Clear();
            foreach (var d in gateways)
            {
                // The entries come from ReadIpIndex, so ID and port are digit strings and these
                // parses succeed.
                int id = int.Parse(d[0]), state;
                // GlobalSetting.cj must be set before connecting. For the one EBqCj value tested
                // here, the gateway is opened by ID alone through LightTaskHelper.LED. Any other
                // value passes ID, IP and port to FenveDexControl.OpenAPI.
                if (GlobalSetting.cj == EBqCj.ShangShang)
                {
                    LightTaskHelper.LED.Dap_Open(id);
                    state = LightTaskHelper.LED.GetGWStatus(id);
                }
                else
                {
                    state = FenveDexControl.OpenAPI(id, d[2], int.Parse(d[1]));
                }
                LightTaskHelper.GatewayState[id] = state;
                // A code equal to EGWState.Connected (7) is shown as connected. Any other code is
                // shown with its number.
                lvState.Items.Add(new ListViewItem(new[] { d[0], d[2], d[1], state == (int)EGWState.Connected ? "已连接" : "未连接(" + state + ")" }));
            }
            Cursor = Cursors.Default;
        }
    }
}
