/*
 * A titled text box with the same label-and-box layout as UcSelectTextBox but no lookup of its
 * own. Text and ReadOnly pass straight through to the inner box. Enter or a double-click raises
 * KeyDownClick so the owner can react.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelectForms
{
    /// <summary>
    /// 展示使用文本框
    /// </summary>
    public partial class UcTextBox : UserControl
    {
        public UcTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 控件左边的标题
        /// </summary>
        [Description("控件左边的Label的展示值")]
        public string Title
        {
            get { return this.lblText.Text; }
            set { this.lblText.Text = value; }
        }
        [Description("选择的结果")]
        public string Text
        {
            // Plain text only; unlike UcSelectTextBox, no Tag stands behind it.
            get { return this.txtMain.Text; }
            set { this.txtMain.Text = value; }
        }
        /// <summary>
        /// 设置文本可编辑性
        /// </summary>
        [Description("文本可编辑")]
        public bool ReadOnly
        {
            get { return this.txtMain.ReadOnly; }
            set { this.txtMain.ReadOnly = value; }
        }
        private void REsize()
        {
            //文本宽度
            lblText.Width = this.Width / 3;
            //文本框大小
            txtMain.Location = new Point(lblText.Width + 5, 3);
            // The label gets a third of Width and the box the rest less 10; for example, 285 gives
            // 95 and 180. Height is then forced to 30.
            txtMain.Width = this.Width - lblText.Width - 10;
            //控件最小高度
            this.Height = 30;
        }

        /// <summary>
        /// 清除之前选择内容
        /// </summary>
        public void ClearInfo()
        {
            this.txtMain.Text = "";
        }
        /// <summary>
        /// 响应双击或者回车时间
        /// </summary>
        [Description("双击或者回车事件")]
        public event EventHandler KeyDownClick;
        private void UcTextBox_Resize(object sender, EventArgs e)
        {
            REsize();
        }

        private void UcTextBox_Load(object sender, EventArgs e)
        {
            REsize();
        }

        private void txtMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            // The sender is the inner text box. For Enter, e is a KeyEventArgs; for a double-click
            // it is a plain EventArgs, so handlers should not assume either type.
            KeyDownClick?.Invoke(sender, e);
        }

        private void txtMain_DoubleClick(object sender, EventArgs e)
        {
            KeyDownClick?.Invoke(sender, e);
        }
    }
}
