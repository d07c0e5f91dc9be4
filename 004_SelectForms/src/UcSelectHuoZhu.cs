/*
 * A two-step picker: first a company, then an owner within that company. Enter or a double-click
 * in either box runs a company/owner stored procedure, filtered by what was typed. It then finds
 * the result's text and key columns. A single row is taken directly; otherwise SelectForm lets the
 * user choose. The chosen text goes into the box and its key into that box's Tag and the control's
 * Tag. These Tags are the shared state: editing the company text drops its key and any picked
 * owner, and an owner lookup refuses to run without a company key.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MessageBoxShowSpace;
using WMS;
using WMS.Class;

namespace SelectForms
{
    /// <summary>
    /// 企业、货主选择用户控件
    /// </summary>
    public class UcSelectHuoZhu : UserControl
    {
        private IContainer components;
        private TextBox txtMain;
        private Label lblText;
        private TextBox txtHuoZhu;
        private Label lblHuoZhu;

        #region 属性声明

        /// <summary>
        /// Returns the picked owner's key, or the typed owner text when none is picked. Setting
        /// writes the text, and that fires txtHuoZhu_TextChanged, which clears the key. So setting
        /// "H01" makes this getter return "H01".
        /// </summary>
        public string Text
        {
            get
            {
                return txtHuoZhu.Tag?.ToString() ?? txtHuoZhu.Text;
            }
            set
            {
                txtHuoZhu.Text = value;
            }
        }

        #endregion 属性声明

        public UcSelectHuoZhu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 查询、赋值
        /// </summary>
        /// <param name="isQy">是否查询企业</param>
        /// <param name="isLoad">是否初始赋值</param>
        void SetValue(bool isQy = true, bool isLoad = false)
        {
            // Every lookup follows the same steps: query, locate the columns, choose a row, then
            // write the text before the key.
            try
            {
                var db = new SqlRun.SqlExec(WMS.PubVar.sqlstr);
                DataTable dr = null;

                // A company lookup filters by the typed company text, not by any key.
                if (isQy)
                {
                    dr = db.RunProcedureDR("SYRERIA_WMS_SelectCompany"
                    , new[] { 
                            new SqlParameter("@type", "选择企业"),
                            new SqlParameter("@company",txtMain.Text)
                        });
                }
                else
                {
                    // An owner cannot be looked up without a company key. Editing the company
                    // text also clears that key.
                    if(txtMain.Tag==null)
                    {
                        MessageBoxShow.ShowWarn("请先选择企业！");
                        return;
                    }
                    // An owner lookup passes the company key held in the Tag, plus the typed owner
                    // text as a filter.
                    dr = db.RunProcedureDR("SYRERIA_WMS_SelectCompany"
                    , new[] { 
                            new SqlParameter("@type", "选择货主"),
                                new SqlParameter("@company",txtMain.Tag),
                                new SqlParameter("@huozhu",txtHuoZhu.Text)
                        });
                }
                string text = "";
                string key = "";
                // A column counts as "text" or "key" when its whole name matches or its part
                // before the first '《' does. So "key《0" matches and "keyword" does not. If several
                // columns match, the last one in column order wins.
                foreach (DataColumn item in dr.Columns)
                {
                    var name = item.ColumnName;
                    if (name.StartsWith("text"))
                    {
                        if (name.Contains("《"))
                        {
                            if ("text" == name.Split('《')[0])
                            {
                                text = name;
                            }
                        }
                        else if ("text" == name)
                        {
                            text = name;
                        }
                    }
                    if (name.StartsWith("key"))
                    {
                        if (name.Contains("《"))
                        {
                            if ("key" == name.Split('《')[0])
                            {
                                key = name;
                            }
                        }
                        else if ("key" == name)
                        {
                            key = name;
                        }
                    }
                }
                // Missing columns stop the lookup with a warning before any row is chosen or any
                // box changes.
                if (string.IsNullOrWhiteSpace(text))
                {
                    MessageBoxShow.ShowWarn("缺少字段text");
                    return;
                }
                if (string.IsNullOrWhiteSpace(key))
                {
                    MessageBoxShow.ShowWarn("缺少字段key");
                    return;
                }
                DataRow rtnDataRow = null;
                // During Load the fill is silent: it happens only when exactly one row comes back,
                // and there is never a dialog.
                if (isLoad)
                {
                    if (dr.Rows.Count != 1)
                    {
                        return;
                    }
                }
                // Outside Load, a single row is taken without asking; zero or several rows open
                // the selection dialog.
                if (dr.Rows.Count == 1)
                {
                    rtnDataRow = dr.Rows[0];
                }
                else
                {
                    // Cancelling the modal dialog returns with both boxes and Tags unchanged.
                    using (var frmSelect =new SelectForm(dr))
                    {
                        frmSelect.SetForm(isQy?"选择企业":"选择货主");
                        if (frmSelect.ShowDialog() != DialogResult.OK)
                        { return; }
                    }
                    // The chosen row is looked up by matching the WMSID《0 column against the
                    // static SelectForm.WMSID read after the dialog closes.
                    rtnDataRow = dr.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                }
                // Text must be set before Tag. Setting the text fires the TextChanged handler,
                // which clears the box's Tag (and for the company, any picked owner). A key set
                // first would be wiped.
                if (isQy)
                {
                    txtMain.Text = rtnDataRow.TryGet(text)?.ToString() ?? "";
                    txtMain.Tag = rtnDataRow.TryGet(key)?.ToString();
                    // The control's Tag follows the most recent pick from either box: after an
                    // owner pick it holds the owner key, not the company key.
                    this.Tag = rtnDataRow.TryGet(key)?.ToString();
                }
                else
                {
                    txtHuoZhu.Text = rtnDataRow.TryGet(text)?.ToString() ?? "";
                     txtHuoZhu.Tag = rtnDataRow.TryGet(key)?.ToString();
                     this.Tag = rtnDataRow.TryGet(key)?.ToString();
                }
            }
            catch (Exception ee)
            {
                // Query, column and row-lookup failures are all logged here, and the method
                // returns without changing the boxes.
                LogHelper.WriteErrorMsg("选择企业出错", ee, true);
            }
        }

        /// <summary>
        /// 设置为初始值
        /// </summary>
        public void ClearInfo()
        {
            // Clearing the texts fires the TextChanged handlers. The explicit resets are still
            // needed for the control's own Tag, which those handlers never touch.
            txtMain.Text = "";
            txtMain.Tag = null;
            txtHuoZhu.Text = "";
            txtHuoZhu.Tag = null;
            Tag = null;
        }

        /// <summary>
        /// 调整控件大小
        /// </summary>
        void REsize()
        {
            // Worked example at the designed width of 595: the half width is (595 - 8) / 2 = 293
            // and each label is 97. The company box sits at 102 with width 186. The owner label is
            // at 301 and the owner box at 293 + 97 + 13 = 403, also 186 wide.
            var halfWidth= (Width - 8) / 2;
            lblText.Width = halfWidth / 3;
            txtMain.Location = new Point(lblText.Width + 5, 3);
            txtMain.Width = halfWidth - lblText.Width - 10;
            Height = 30;

            lblHuoZhu.Width = halfWidth / 3;
            lblHuoZhu.Left= halfWidth+8;
            txtHuoZhu.Width = halfWidth - lblHuoZhu.Width - 10;
            txtHuoZhu.Location = new Point(halfWidth+lblHuoZhu.Width + 13, 3);
        }

        private void UcSelectCompany_Load(object sender, EventArgs e)
        {
            REsize();
            // At this point the company box is still empty, so the silent fill only happens when
            // an empty company filter yields exactly one company.
            if (!DesignMode)
            {
                SetValue(true, true);
            }
        }

        private void UcSelectCompany_Resize(object sender, EventArgs e)
        {
            REsize();
        }
        /// <summary>
        /// 双击企业
        /// </summary>
        private void txtMain_DoubleClick(object sender, EventArgs e)
        {
            SetValue();
        }
        /// <summary>
        /// 企业按键触发
        /// </summary>
        private void txtMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete and Backspace drop the company key even when the keystroke changes no text.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                txtMain.Tag = null;
            }
            if (e.KeyCode == Keys.Enter)
            {
                SetValue();
            }
        }

        /// <summary>
        /// 企业文本改变：清除企业及所选货主的键
        /// </summary>
        private void txtMain_TextChanged(object sender, EventArgs e)
        {
            // Any company edit invalidates the key, including the assignment inside SetValue.
            // Owner text is cleared only when an owner was picked, which in turn clears the owner
            // key; owner text that was typed but never picked survives.
            txtMain.Tag = null;
            if (txtHuoZhu.Tag != null)
            {
                txtHuoZhu.Text = "";
            }
        }

        /// <summary>
        /// 货主文本改变：清除货主的键
        /// </summary>
        private void txtHuoZhu_TextChanged(object sender, EventArgs e)
        {
            // Any owner edit drops its key, so Text falls back to the typed owner text.
            txtHuoZhu.Tag = null;
        }

        /// <summary>
        /// 双击货主
        /// </summary>
        private void txtHuoZhu_DoubleClick(object sender, EventArgs e)
        {
            // An owner lookup warns and stops unless a company key is held.
            SetValue(false);
        }
        /// <summary>
        /// 货主按键触发
        /// </summary>
        private void txtHuoZhu_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                SetValue(false);
            }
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
            txtMain = new TextBox();
            lblText = new Label();
            txtHuoZhu = new TextBox();
            lblHuoZhu = new Label();
            SuspendLayout();
            // txtMain
            txtMain.Location = new Point(125, 3);
            txtMain.Name = "txtMain";
            txtMain.Size = new Size(160, 25);
            txtMain.TabIndex = 3;
            txtMain.DoubleClick += new EventHandler(txtMain_DoubleClick);
            txtMain.KeyDown += new KeyEventHandler(txtMain_KeyDown);
            txtMain.TextChanged += new EventHandler(txtMain_TextChanged);
            // lblText
            lblText.BackColor = Color.Transparent;
            lblText.Location = new Point(3, 8);
            lblText.Name = "lblText";
            lblText.Size = new Size(100, 23);
            lblText.TabIndex = 2;
            lblText.Text = "企业";
            // txtHuoZhu
            txtHuoZhu.Location = new Point(419, 3);
            txtHuoZhu.Name = "txtHuoZhu";
            txtHuoZhu.Size = new Size(160, 25);
            txtHuoZhu.TabIndex = 5;
            txtHuoZhu.DoubleClick += new EventHandler(txtHuoZhu_DoubleClick);
            txtHuoZhu.KeyDown += new KeyEventHandler(txtHuoZhu_KeyDown);
            txtHuoZhu.TextChanged += new EventHandler(txtHuoZhu_TextChanged);
            // lblHuoZhu
            lblHuoZhu.BackColor = Color.Transparent;
            lblHuoZhu.Location = new Point(297, 8);
            lblHuoZhu.Name = "lblHuoZhu";
            lblHuoZhu.Size = new Size(100, 23);
            lblHuoZhu.TabIndex = 4;
            lblHuoZhu.Text = "货主";
            // UcSelectHuoZhu
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(txtHuoZhu);
            Controls.Add(lblHuoZhu);
            Controls.Add(txtMain);
            Controls.Add(lblText);
            Name = "UcSelectHuoZhu";
            Size = new Size(595, 30);
            Load += new EventHandler(UcSelectCompany_Load);
            Resize += new EventHandler(UcSelectCompany_Resize);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
