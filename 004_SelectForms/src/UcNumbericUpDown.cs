/*
 * A labelled number entry: a Label on the left and a NumericUpDown on the right, with public
 * properties that pass straight through to those two child controls. The control recomputes its
 * layout on Load and again on every Resize. The label takes a third of the width and the spinner
 * fills the rest. The Title, Increment, Maximum, DecimalPlaces and Text properties keep no state
 * of their own; each one reads or writes its child control directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WMS.Class;

namespace SelectForms
{
    public class UcNumbericUpDown : UserControl
    {
        private IContainer components;
        private Label lblText;
        private NumericUpDown nudMain;

        [Description("控件左边的Label的展示值")]
        public string Title
        {
            get
            {
                return lblText.Text;
            }
            set
            {
                lblText.Text = value;
            }
        }

        [Description("递增或递减的大小")]
        public decimal Increment
        {
            get
            {
                return nudMain.Increment;
            }
            set
            {
                nudMain.Increment = value;
            }
        }

        [Description("最大值")]
        public decimal Maximum
        {
            get
            {
                return nudMain.Maximum;
            }
            set
            {
                nudMain.Maximum = value;
            }
        }

        [Description("小数位数")]
        public int DecimalPlaces
        {
            get
            {
                return nudMain.DecimalPlaces;
            }
            set
            {
                nudMain.DecimalPlaces = value;
            }
        }

        /// <summary>
        /// Text hides the inherited Control.Text, so callers read and write the spinner's displayed
        /// string rather than the user control's own text.
        /// </summary>
        [Description("选择的结果")]
        public string Text
        {
            get
            {
                return nudMain.Text;
            }
            set
            {
                nudMain.Text = value;
            }
        }

        /// <summary>
        /// 设置为初始值
        /// </summary>
        public void ClearInfo()
        {
            // For this assignment to succeed, zero must lie between the spinner's Minimum and
            // Maximum.
            nudMain.Value = 0;
        }

        /// <summary>
        /// 调整控件大小
        /// </summary>
        void REsize()
        {
            // Worked example: at the designed width of 285 the label gets 95, the spinner starts
            // at 100 and is 285 - 95 - 10 = 180 wide. That leaves a 5 pixel right margin.
            lblText.Width = Width / 3;
            nudMain.Location = new Point(lblText.Width + 5, 3);
            nudMain.Width = this.Width - lblText.Width - 10;
            // Pinning Height can raise Resize again, which calls REsize again. The second pass
            // computes the same values with Height already 30, so it settles.
            Height = 30;
        }

        public UcNumbericUpDown()
        {
            InitializeComponent();
        }

        private void UcNumbericUpDown_Load(object sender, EventArgs e)
        {
            REsize();
        }

        private void UcNumbericUpDown_Resize(object sender, EventArgs e)
        {
            REsize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblText = new Label();
            nudMain = new NumericUpDown();
            ((ISupportInitialize)nudMain).BeginInit();
            SuspendLayout();
            // lblText
            lblText.BackColor = Color.Transparent;
            lblText.Location = new Point(2, 5);
            lblText.Name = "lblText";
            lblText.Size = new Size(100, 23);
            lblText.TabIndex = 4;
            lblText.Text = "展示标题";
            // nudMain
            nudMain.Location = new Point(124, 3);
            nudMain.Name = "nudMain";
            nudMain.Size = new Size(161, 25);
            nudMain.TabIndex = 5;
            // UcNumbericUpDown
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(nudMain);
            Controls.Add(lblText);
            Name = "UcNumbericUpDown";
            Size = new Size(285, 30);
            Load += new EventHandler(UcNumbericUpDown_Load);
            Resize += new EventHandler(UcNumbericUpDown_Resize);
            ((ISupportInitialize)nudMain).EndInit();
            ResumeLayout(false);
        }
    }
}
