/*
 * Dialog with two port boxes limited to 0–65535 and read and written as ints. Setting a value
 * outside that range throws, as NumericUpDown always does.
 */
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 播种任务相关设置：服务监听端口、客户端回调端口。
    /// </summary>
    public class FrmSowSetting : FrmDialog
    {
        private NumericUpDown numServerPort = Number(65535);
        private NumericUpDown numClientPort = Number(65535);

        public FrmSowSetting()
        {
            Text = "播种任务相关设置";
            numServerPort.Name = "numServerPort";
            numClientPort.Name = "numClientPort";
            AddRow("服务端口", numServerPort);
            AddRow("客户端端口", numClientPort);
        }

        public int ServerPort { get { return (int)numServerPort.Value; } set { numServerPort.Value = value; } }
        public int ClientPort { get { return (int)numClientPort.Value; } set { numClientPort.Value = value; } }
    }
}
