/*
 * Dialog for picking-job options. Most options are drop-downs whose property value is the selected
 * index, which matches the number at the start of each item's text. One checkbox handles the batch
 * display, and a number box sets the fetch interval in seconds.
 */
using System;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 拣货作业相关设置，保存到 TaskType。
    /// </summary>
    public class FrmWorkStyle : FrmDialog
    {
        /// <summary>
        /// The item order defines the stored codes; for example, "1 扫篮子取单" is index 1. Reordering
        /// the items changes what is saved.
        /// </summary>
        private ComboBox cboTaskType = List("0 不扫篮子", "1 扫篮子取单", "2 订单先到，扫篮子绑定");
        private CheckBox chkShowPiHao = new CheckBox { Name = "chkShowPiHao", Text = "显示批号" };
        private NumericUpDown numInterval = new NumericUpDown { Name = "numInterval", Minimum = 1, Maximum = 3600 };
        private ComboBox cboLanZiType = List("0 随任务回写", "1 扫描即保存");
        private ComboBox cboFhtShowBs = List("0 订单显示器", "1 分组全部标签", "2 最后一个标签");
        private ComboBox cboRFIDOn = List("0 关闭", "1 开启");
        private ComboBox cboLastFm = List("0 关闭", "1 开启");
        private ComboBox cboRwcsKjfs = List("0 重新亮灯", "1 重启分组任务");

        public FrmWorkStyle()
        {
            Text = "拣货作业相关设置";
            cboTaskType.Name = "cboTaskType";
            cboLanZiType.Name = "cboLanZiType";
            cboFhtShowBs.Name = "cboFhtShowBs";
            cboRFIDOn.Name = "cboRFIDOn";
            cboLastFm.Name = "cboLastFm";
            cboRwcsKjfs.Name = "cboRwcsKjfs";
            AddRow("任务类型", cboTaskType);
            AddRow("批号", chkShowPiHao);
            AddRow("取数间隔(秒)", numInterval);
            AddRow("篮子号保存方式", cboLanZiType);
            AddRow("复核台号显示", cboFhtShowBs);
            AddRow("RFID", cboRFIDOn);
            AddRow("最后标签蜂鸣", cboLastFm);
            AddRow("空按处理", cboRwcsKjfs);
        }

        /// <summary>
        /// Setters ignore an index outside the list, so the current choice stays: item 0 for a new
        /// dialog.
        /// </summary>
        public int TaskType { get { return cboTaskType.SelectedIndex; } set { Select(cboTaskType, value); } }
        public bool ShowPiHao { get { return chkShowPiHao.Checked; } set { chkShowPiHao.Checked = value; } }
        /// <summary>
        /// The setter clamps the value to 1–3600, so 0 becomes 1 and 5000 becomes 3600 instead of
        /// throwing.
        /// </summary>
        public int TaskInterval { get { return (int)numInterval.Value; } set { numInterval.Value = Math.Max(1, Math.Min(3600, value)); } }
        public int LanZiType { get { return cboLanZiType.SelectedIndex; } set { Select(cboLanZiType, value); } }
        public int FhtShowBs { get { return cboFhtShowBs.SelectedIndex; } set { Select(cboFhtShowBs, value); } }
        public int RFIDOn { get { return cboRFIDOn.SelectedIndex; } set { Select(cboRFIDOn, value); } }
        public int LastFm { get { return cboLastFm.SelectedIndex; } set { Select(cboLastFm, value); } }
        public int RwcsKjfs { get { return cboRwcsKjfs.SelectedIndex; } set { Select(cboRwcsKjfs, value); } }
    }
}
