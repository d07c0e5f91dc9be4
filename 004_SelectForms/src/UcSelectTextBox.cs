/*
 * A titled text box whose value is picked from a stored-procedure result shown in a SelectForm
 * dialog. Enter or a double-click runs SetValue, which calls Proc with @type = ProcType and the
 * typed text under ProcParam. When both are set, it also sends relationValue under RelationKey.
 * The chosen row's ProcText column becomes the shown text and its ProcKey column goes into the
 * Tag, which the Text getter prefers. SetValueOver then hands the whole row to listeners, and
 * SetFullValue, ClearInfo and SetRelationValue let callers preset or reset that state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SqlRun;
using System.Windows.Forms;
using WMS.Class;
using WMS;
using System.Drawing;
using System.ComponentModel;

namespace SelectForms
{
    /// <summary>
    /// 选择控件=形式的选择器
    /// </summary>
    public partial class UcSelectTextBox : UserControl
    {

        #region 属性

        /// <summary>
        /// 控件左边的标题
        /// </summary>
        [Description("控件左边的Label的展示值")]
        public string Title
        {
            get { return this.lblText.Text; }
            set { this.lblText.Text = value; }
        }

        /// <summary>
        /// 调用存储过程
        /// </summary>
        [Description("读取数据库调用的存储过程名称")]
        public string Proc { get; set; }
        /// <summary>
        /// 调用存储过程的【@param】参数名
        /// </summary>
        [Description("用于存储过程查询结果的筛选参数")]
        public string ProcParam { get; set; }
        /// <summary>
        /// 调用存储过程的【@Type】参数名
        /// </summary>
        [Description("出发的存储过程的Type的值")]
        public string ProcType { get; set; }
        /// <summary>
        /// 返回的KEY的字段名
        /// </summary>
        [Description("选择的数据库结果中用于赋值的字段")]
        public string ProcKey { get; set; }
        /// <summary>
        /// 返回的text的字段名
        /// </summary>
        [Description("选择的数据库结果中用于展示的字段")]
        public string ProcText { get; set; }

        /// <summary>
        /// 带入的的关联字段的参数名
        /// </summary>
        [Description("查询时的关联的参数名")]
        public string RelationKey { get; set; }
        /// <summary>
        /// 选择的结果
        /// </summary>
        [Description("选择的结果")]
        public string Text { 
            // The Tag holds the key of the chosen row and wins over the typed text; Delete,
            // Backspace, ClearInfo and assigning Text remove it.
            get { return this.txtMain.Tag?.ToString() ?? this.txtMain.Text; }
            set {  this.txtMain.Tag = null; this.txtMain.Text = value; }
        }
        #endregion

        /// <summary>
        /// 设置关联字段的值
        /// </summary>
        /// <param name="value"></param>
        public void SetRelationValue(string value)
        {
            // Kept until ClearInfo, and sent with each lookup only while RelationKey is also set.
            this.relationValue = value;
        }

        /// <summary>
        /// 关联字段的值
        /// </summary>
        private string relationValue;

        /// <summary>
        /// 选择完成的事件
        /// </summary>
        public event EventHandler SetValueOver;
        public UcSelectTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置显示值和隐藏值
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        public void SetFullValue(object tag, string value)
        {
            // The tag may be any object, and the Text getter returns its ToString(). For example,
            // SetFullValue(5, "Box") shows Box, but Text returns "5".
            this.txtMain.Tag = tag;
            this.txtMain.Text = value;
        }
        public void ClearInfo()
        {
            // The relation value is reset as well, so later lookups omit the RelationKey parameter
            // until SetRelationValue is called again.
            this.relationValue = "";
            this.txtMain.Text = "";
            this.txtMain.Tag = null;
        }

        private void SetValue()
        {
            try
            {
                // Without Proc or ProcParam there is nothing to call, so the method returns
                // silently.
                if (string.IsNullOrWhiteSpace(this.Proc) || string.IsNullOrWhiteSpace(this.ProcParam))
                {
                    return;
                }

                SqlExec exec = new SqlExec(PubVar.sqlstr);
                DataTable dt = null;
                // The relation parameter is added only when both the value and its parameter name
                // are non-blank; otherwise the procedure gets just two parameters.
                if (string.IsNullOrWhiteSpace(relationValue) || string.IsNullOrWhiteSpace(RelationKey))
                {
                    dt = exec.RunProcedureDR(Proc, new SqlParameter("@type", ProcType), new SqlParameter(ProcParam, txtMain.Text));
                }
                else
                {
                    dt = exec.RunProcedureDR(Proc, new SqlParameter("@type", ProcType), new SqlParameter(ProcParam, txtMain.Text), new SqlParameter(RelationKey, relationValue));
                }

                using (SelectForm sl = new SelectForm(dt))
                {
                    sl.SetForm(Title);
                    if (sl.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }

                // Blank column names fall back to key and text. These defaults are written into
                // the properties, so later reads of ProcKey and ProcText return them.
                if (string.IsNullOrWhiteSpace(this.ProcKey))
                {
                    this.ProcKey = "key";
                }
                if (string.IsNullOrWhiteSpace(this.ProcText))
                {
                    this.ProcText = "text";
                }

                string txtField = "", keyField = "";

                // A column matches when its name, or the part before the first '《', equals
                // ProcText or ProcKey. With ProcText text, 'text' and 'text《x' match but 'textual'
                // does not. The last match wins, and one column may serve as both key and text.
                foreach (DataColumn item in dt.Columns)
                {
                    if (item.ColumnName.StartsWith(this.ProcText))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if (this.ProcText == item.ColumnName.Split('《')[0])
                            {
                                txtField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if (this.ProcText == item.ColumnName)
                            {
                                txtField = item.ColumnName;
                            }
                        }
                    }
                    if (item.ColumnName.StartsWith(this.ProcKey))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if (this.ProcKey == item.ColumnName.Split('《')[0])
                            {
                                keyField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if (this.ProcKey == item.ColumnName)
                            {
                                keyField = item.ColumnName;
                            }
                        }
                    }
                }
                // Both columns must exist; otherwise a warning names the missing one and nothing
                // is written.
                if (string.IsNullOrWhiteSpace(txtField))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段" + this.ProcText);
                    return;
                }

                if (string.IsNullOrWhiteSpace(keyField))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段" + this.ProcKey);
                    return;
                }
                // Takes the row whose WMSID《0 column equals SelectForm.WMSID. If no row matches,
                // [0] throws and the catch logs it.
                DataRow returnDr = dt.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                this.txtMain.Text = returnDr.TryGet(txtField)?.ToString() ?? "";
                // The Tag takes the ProcKey value as a string, so Text returns the key while the
                // box shows the text column.
                this.txtMain.Tag = returnDr.TryGet(keyField)?.ToString();
                // Raised only after a successful pick. The sender is the inner text box, not this
                // control, and handlers cast e to UtxtEventArg to reach the row.
                SetValueOver?.Invoke(this.txtMain, new UtxtEventArg() { DataRow = returnDr });
            }
            catch (Exception ex)
            {
                // After any failure in the query, the dialog or the row lookup, the error is
                // logged and SetValueOver is not raised.
                LogHelper.WriteErrorMsg("双击选择控件内容", ex, true);
            }
        }

        /// <summary>
        /// 自定义事件使用的EventArg
        /// 用于测试自主判断  当存在偏差  用自定义参数的形式来转化需求  满足客户需求
        /// </summary>
        public class UtxtEventArg : EventArgs
        {
            /// <summary>
            /// The chosen result row with all its columns, including ones the control does not
            /// show.
            /// </summary>
            public DataRow DataRow { get; set; }
        }
        private void REsize()
        {
            //文本宽度
            lblText.Width = this.Width / 3;
            //文本框大小
            txtMain.Location = new Point(lblText.Width + 5, 3);
            // Example: Width 285 gives a 95-wide label and a box at x 100 that is 180 wide, ending
            // 5 pixels before the edge. The height is then forced to 30.
            txtMain.Width = this.Width - lblText.Width - 10;
            //控件最小高度
            this.Height = 30;
        }

        private void UcSelectTextBox_Load(object sender, EventArgs e)
        {
            // Lays out once at load. Later, setting Height inside REsize can raise Resize again,
            // but that pass changes nothing.
            REsize();
        }

        private void UcSelectTextBox_Resize(object sender, EventArgs e)
        {
            REsize();
        }

        private void txtMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys, including typed characters, leave the Tag alone, so Text keeps returning
            // the earlier key.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                this.txtMain.Tag = null;
            }
            // Enter is checked after the clearing above, so Delete or Backspace never starts a
            // lookup.
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            SetValue();
        }

        private void txtMain_DoubleClick(object sender, EventArgs e)
        {
            SetValue();
        }
    }
}
