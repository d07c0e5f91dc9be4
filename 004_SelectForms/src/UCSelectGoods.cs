/*
 * Picks a goods record, and separately a txtShengccj value, through a stored-procedure lookup
 * shown in a SelectForm dialog. Enter or a double-click in txtGoodsCode runs SetGoodsValue. It
 * calls Proc with @type = CodeType and the typed code, then fills the boxes from the chosen row.
 * The same gestures in txtShengccj run SetFactoryValue, which uses FactoryType and fills only that
 * box. Each box shows its value in Text and keeps a picked value in Tag, which the GoodsId,
 * GoodsName and Factory getters prefer. ReSize lays the three pairs out in a row or a column
 * according to Direction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using SqlRun;
using WMS.Class;
using WMS;
using System.ComponentModel;
using System.Drawing;

namespace SelectForms
{
    /// <summary>
    /// 商品信息选择控件
    /// </summary>
    public partial class UcSelectGoods : UserControl
    {
        public UcSelectGoods()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 选择的商品的内码，未选择时为输入的编码
        /// </summary>
        [Description("选择的商品的内码或编码")]
        public string GoodsId { 
            // Returns the spid value that the last pick stored in the Tag when there is one,
            // otherwise whatever is typed. The setter writes Text only and leaves any Tag in
            // place; ClearInfo resets both.
            get {return txtGoodsCode.Tag?.ToString()??txtGoodsCode.Text; }
            set { txtGoodsCode.Text = value; }
        }
        [Description("选择的商品的名称")]
        public string GoodsName { 
            // After a pick the Tag holds the same spmch value that was written to Text, so both
            // sides agree. Without a pick, the typed name is returned.
            get {return txtGoodsName.Tag?.ToString()??txtGoodsName.Text; }
            set { txtGoodsName.Text = value; }
        }
        [Description("选择的生产厂家")]
        public string Factory { 
            // Filled by SetFactoryValue or, when FactoryType is blank, from the shengccj column of
            // the goods row.
            get { return txtShengccj.Tag?.ToString()??txtShengccj.Text; }
            set { txtShengccj.Text = value; }
        }
        /// <summary>
        /// Shared by both lookups; if it is blank, either gesture shows a warning and does nothing
        /// else.
        /// </summary>
        [Description("调用的存储过程")]
        public string Proc { get; set; }
        [Description("查询商品的存储过程Type")]
        public string CodeType { get; set; }
        /// <summary>
        /// Parameter name under which the text typed in txtGoodsCode is sent to Proc.
        /// </summary>
        [Description("查询商品的存储过程参数名")]
        public string CodeParamName { get; set; }
        /// <summary>
        /// Also switches behaviour: when set, txtShengccj gets its own lookup and the goods pick no
        /// longer writes to it.
        /// </summary>
        [Description("查询生产厂家的存储过程Type")]
        public string FactoryType { get; set; }
        /// <summary>
        /// Parameter name under which the text typed in txtShengccj is sent to the factory lookup.
        /// </summary>
        [Description("查询商品的存储过程参数名")]
        public string FactoryParamName { get; set; }

        /// <summary>
        /// Horizontal by default. The Direction setter lays the control out again at once, so
        /// switching to Horizontal may widen it to 624 pixels.
        /// </summary>
        private ESelectGoodsDirection direction = ESelectGoodsDirection.Horizontal;
        /// <summary>
        /// 设置方向
        /// </summary>
        public ESelectGoodsDirection Direction
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;
                ReSize();
            }
        }
        /// <summary>
        /// 清除之前的选择信息
        /// </summary>
        public void ClearInfo()
        {
            // The Tags are nulled too, because a leftover Tag would still win in the GoodsId,
            // GoodsName and Factory getters.
            txtGoodsCode.Text = "";
            txtGoodsCode.Tag = null;
            txtGoodsName.Text = "";
            txtGoodsName.Tag = null;
            txtShengccj.Text = "";
            txtShengccj.Tag = null;

        }

        /// <summary>
        /// 重置自己
        /// </summary>
        private void ReSize()
        {
            // Horizontal layout splits the width into three equal columns. Each column holds a
            // label a third of the column wide and a box that fills the rest less 10. Example:
            // Width 856 gives columns of 285 and labels of 95, with boxes at x 100, 385 and 670,
            // each 180 wide.
            if (Direction==ESelectGoodsDirection.Horizontal)
            {
                // Widths under 620 are raised to 624. For example, 500 becomes 624, which gives
                // 208-wide columns, 69-wide labels and 129-wide boxes.
                if(this.Width<620)
                {
                    // Setting Width raises Resize, which re-enters ReSize. That inner pass finds
                    // the width already large enough and simply lays out.
                    this.Width = 620+4;
                }

                // Integer division drops the remainder, so up to 2 pixels stay unused at the right
                // edge.
                var threeWidth = this.Width / 3;

                //商品编码
                lblGoodsCode.Location = new System.Drawing.Point(3, 8);
                lblGoodsCode.Width = threeWidth / 3;
                // Each box starts 2 pixels after its label's right edge; boxes sit at y 3 and
                // labels at y 8.
                this.txtGoodsCode.Location = new System.Drawing.Point(lblGoodsCode.Width + lblGoodsCode.Location.X+2, 3);
                this.txtGoodsCode.Width = threeWidth - lblGoodsCode.Width - 10;

                //商品名称
                lblGoodsName.Location = new System.Drawing.Point((threeWidth) + 3, 8);
                lblGoodsName.Width = threeWidth / 3;
                this.txtGoodsName.Location = new System.Drawing.Point(lblGoodsName.Width + lblGoodsName.Location.X+2, 3);
                this.txtGoodsName.Width = threeWidth - lblGoodsName.Width - 10;

                //生产厂家
                lblShengccj.Location = new System.Drawing.Point((threeWidth) * 2 + 3, 8);
                lblShengccj.Width = threeWidth / 3;
                this.txtShengccj.Location = new System.Drawing.Point(lblShengccj.Width + lblShengccj.Location.X+2, 3);
                this.txtShengccj.Width = threeWidth - lblShengccj.Width - 10;



                // The row layout always forces the height to 30, whatever height the designer or
                // caller set.
                this.Height = 30;
            }
            else
            {
                // Vertical layout is at least 90 high and split into three equal rows; the width
                // is not clamped here.
                if(this.Height<90)
                {
                    this.Height = 90;
                }

                // Example: Height 90 and Width 300 give row offsets 0, 30 and 60, labels 100 wide,
                // and boxes at x 105 that are 190 wide.
                var threeHeight = this.Height / 3;
                //商品编码
                lblGoodsCode.Location = new System.Drawing.Point(3, 8);
                lblGoodsCode.Width = Width / 3;
                this.txtGoodsCode.Location = new System.Drawing.Point(lblGoodsCode.Width + 5, 3);
                // A box starts at label width + 5 and is Width minus the label minus 10 wide, so
                // it ends 5 pixels before the right edge.
                this.txtGoodsCode.Width = this.Width - lblGoodsCode.Width - 10;

                //商品名称
                lblGoodsName.Location = new System.Drawing.Point(3, threeHeight + 8);
                lblGoodsName.Width = Width / 3;
                this.txtGoodsName.Location = new System.Drawing.Point(lblGoodsName.Width + 5, threeHeight + 3);
                this.txtGoodsName.Width = this.Width - lblGoodsName.Width - 10;

                //生产厂家
                lblShengccj.Location = new System.Drawing.Point(3, (threeHeight * 2) + 8);
                lblShengccj.Width = Width / 3;
                this.txtShengccj.Location = new System.Drawing.Point(lblShengccj.Width + 5, threeHeight * 2 + 3);
                this.txtShengccj.Width = this.Width - lblShengccj.Width - 10;

            }
        }
        private void UcSelectGoods_Resize(object sender, EventArgs e)
        {
            // Runs on every size change, including the ones ReSize makes itself.
            ReSize();
        }

        private void UcSelectGoods_Load(object sender, EventArgs e)
        {
            // Lays the control out once at load, so the designer's size and Direction take effect.
            ReSize();
        }

        /// <summary>
        /// Copies the chosen goods row into the boxes. Nothing changes unless the dialog returns OK
        /// and the result has both spmch and spbh columns.
        /// </summary>
        private void SetGoodsValue()
        {
            if (string.IsNullOrWhiteSpace(this.Proc))
            {
                MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少属性-存储过程名");
                return;
            }
            // A blank CodeType means no goods lookup is set up, so the method returns without a
            // warning.
            if (string.IsNullOrWhiteSpace(this.CodeType))
            {
                return;
            }
            try
            {
                SqlExec exec = new SqlExec(PubVar.sqlstr);
                // The procedure gets @type = CodeType and, under CodeParamName, the text currently
                // in txtGoodsCode. The returned table feeds the dialog and is read again after the
                // dialog closes.
                DataTable dt = exec.RunProcedureDR(this.Proc, new SqlParameter("@type", this.CodeType), new SqlParameter(this.CodeParamName, this.txtGoodsCode.Text));
                // The dialog is disposed at the end of this block. The chosen row is found
                // afterwards through SelectForm.WMSID, read from the type rather than from the
                // form.
                using (SelectForm sl = new SelectForm(dt))
                {
                    sl.SetForm("选择  商品");
                    // Any result other than OK leaves the boxes unchanged.
                    if (sl.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
                // A column name may carry a suffix after '《'. A column matches a key such as spbh
                // when its whole name, or the part before the first '《', equals the key. So 'spbh'
                // and 'spbh《x' match but 'spbhx' does not, and when several columns match, the
                // last one wins.
                string codeField = "", goodsField = "", goodsNameField = "", BaseGoodsFactoryField = "";
                foreach (DataColumn item in dt.Columns)
                {
                    if (item.ColumnName.StartsWith("spbh"))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if ("spbh" == item.ColumnName.Split('《')[0])
                            {
                                codeField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if ("spbh" == item.ColumnName)
                            {
                                codeField = item.ColumnName;
                            }
                        }
                    }
                    if (item.ColumnName.StartsWith("spid"))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if ("spid" == item.ColumnName.Split('《')[0])
                            {
                                goodsField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if ("spid" == item.ColumnName)
                            {
                                goodsField = item.ColumnName;
                            }
                        }
                    }
                    if (item.ColumnName.StartsWith("spmch"))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if ("spmch" == item.ColumnName.Split('《')[0])
                            {
                                goodsNameField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if ("spmch" == item.ColumnName)
                            {
                                goodsNameField = item.ColumnName;
                            }
                        }
                    }

                    if (item.ColumnName.StartsWith("shengccj"))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if ("shengccj" == item.ColumnName.Split('《')[0])
                            {
                                BaseGoodsFactoryField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if ("shengccj" == item.ColumnName)
                            {
                                BaseGoodsFactoryField = item.ColumnName;
                            }
                        }
                    }
                }

                // Only spmch and spbh are required. A missing spid or shengccj leaves its field
                // name empty, and that empty name is passed to TryGet as is.
                if (string.IsNullOrWhiteSpace(goodsNameField))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段spmch");
                    return;
                }
                if (string.IsNullOrWhiteSpace(codeField))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段spbh");
                    return;
                }
                // Takes the row whose WMSID《0 column equals SelectForm.WMSID. If no row matches,
                // indexing [0] throws and the catch below logs it before any box is changed.
                DataRow returnDr = dt.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                // The code box shows spbh while its Tag gets spid, so GoodsId returns spid after a
                // pick. A null cell becomes an empty Text but a null Tag.
                this.txtGoodsCode.Text = returnDr.TryGet(codeField)?.ToString() ?? "";
                this.txtGoodsCode.Tag = returnDr.TryGet(goodsField)?.ToString();
                this.txtGoodsName.Text = returnDr.TryGet(goodsNameField)?.ToString() ?? "";
                this.txtGoodsName.Tag = returnDr.TryGet(goodsNameField)?.ToString();
                // The goods row fills txtShengccj only when that box has no lookup of its own;
                // otherwise a separately chosen value is kept.
                if (string.IsNullOrWhiteSpace(this.FactoryType))
                {
                    this.txtShengccj.Text = returnDr.TryGet(BaseGoodsFactoryField)?.ToString() ?? "";
                    this.txtShengccj.Tag = returnDr.TryGet(BaseGoodsFactoryField)?.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors from the query, the dialog or the row lookup all end here and are logged.
                // Boxes already written before the failure keep their new values.
                LogHelper.WriteErrorMsg("双击选择控件内容", ex, true);
            }
        }
        /// <summary>
        /// Same flow as SetGoodsValue, but it uses FactoryType, FactoryParamName and the text of
        /// txtShengccj. Only the shengccj column is needed, and only txtShengccj is written.
        /// </summary>
        private void SetFactoryValue()
        {
            if (string.IsNullOrWhiteSpace(this.Proc))
            {
                MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少属性-存储过程名");
                return;
            }
            // A blank FactoryType returns silently; SetGoodsValue fills this box instead.
            if (string.IsNullOrWhiteSpace(this.FactoryType))
            {
                return;
            }
            try
            {

                SqlExec exec = new SqlExec(PubVar.sqlstr);
                DataTable dt = exec.RunProcedureDR(this.Proc, new SqlParameter("@type", this.FactoryType), new SqlParameter(this.FactoryParamName, this.txtShengccj.Text));
                using (SelectForm sl = new SelectForm(dt))
                {
                    sl.SetForm("选择 生产厂家");
                    if (sl.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
                string shengcField = "";
                // Uses the same '《' matching rule as the goods lookup: 'shengccj' or 'shengccj《x'
                // matches, and the last match wins.
                foreach (DataColumn item in dt.Columns)
                {
                    if (item.ColumnName.StartsWith("shengccj"))
                    {
                        if (item.ColumnName.Contains("《"))
                        {
                            if ("shengccj" == item.ColumnName.Split('《')[0])
                            {
                                shengcField = item.ColumnName;
                            }
                        }
                        else
                        {
                            if ("shengccj" == item.ColumnName)
                            {
                                shengcField = item.ColumnName;
                            }
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(shengcField))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段shengccj");
                    return;
                }
                // If no row matches SelectForm.WMSID, [0] throws and the catch logs it, leaving
                // the box as it was.
                DataRow returnDr = dt.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                // Text and Tag both get the shengccj value, so Factory returns the same value
                // either way.
                this.txtShengccj.Text = returnDr.TryGet(shengcField)?.ToString() ?? "";
                this.txtShengccj.Tag = returnDr.TryGet(shengcField)?.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorMsg("双击选择控件内容", ex, true);
            }
        }
        private void txtGoodsCode_DoubleClick(object sender, EventArgs e)
        {
            SetGoodsValue();
        }

        private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter triggers the lookup; other keys type normally.
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            SetGoodsValue();
        }

        private void txtShengccj_DoubleClick(object sender, EventArgs e)
        {
            SetFactoryValue();
        }

        private void txtShengccj_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            SetFactoryValue();
        }
    }
}
