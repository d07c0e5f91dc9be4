/*
 * A WinForms user control with four label and textbox pairs (goods code, goods name, factory,
 * specification) that lets the user pick a goods item or a factory from rows returned by a stored
 * procedure. Double-clicking or pressing Enter in the code box or the factory box runs Proc with a
 * @type value and the typed text, and shows the rows in a SelectForm dialog. The chosen row is
 * then found through the static SelectForm.WMSID and copied into the boxes. Each box keeps its
 * chosen value in Tag, and the public properties return Tag when it is set and otherwise Text.
 * ReSize lays the pairs out as four columns or four rows depending on Direction, and runs on Load,
 * on every Resize and whenever Direction is set.
 */
using SqlRun;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using WMS;
using WMS.Class;

namespace SelectForms
{
    public partial class UcSelectGoodsPro : UserControl
    {
        /// <summary>
        /// 选择的商品的内码或编码
        /// </summary>
        [Description("选择的商品的内码或编码")]
        public string GoodsId { get => txtGoodsCode.Tag?.ToString() ?? txtGoodsCode.Text; set => txtGoodsCode.Text = value; }

        /// <summary>
        /// 选择的商品的名称
        /// </summary>
        [Description("选择的商品的名称")]
        public string GoodsName { get => txtGoodsName.Tag?.ToString() ?? txtGoodsName.Text; set => txtGoodsName.Text = value; }

        /// <summary>
        /// 选择的生产厂家
        /// </summary>
        [Description("选择的生产厂家")]
        public string Factory { get => txtShengccj.Tag?.ToString() ?? txtShengccj.Text; set => txtShengccj.Text = value; }

        /// <summary>
        /// 选择的规格
        /// </summary>
        [Description("选择的规格")]
        public string Specification { get => txtGuiGe.Tag?.ToString() ?? txtGuiGe.Text; set => txtGuiGe.Text = value; }

        /// <summary>
        /// 调用的存储过程
        /// </summary>
        [Description("调用的存储过程")]
        public string Proc { get; set; }

        /// <summary>
        /// 查询商品的存储过程Type
        /// </summary>
        [Description("查询商品的存储过程Type")]
        public string CodeType { get; set; }

        /// <summary>
        /// 查询商品的存储过程参数名
        /// </summary>
        [Description("查询商品的存储过程参数名")]
        public string CodeParamName { get; set; }

        /// <summary>
        /// 查询生产厂家的存储过程Type
        /// </summary>
        [Description("查询生产厂家的存储过程Type")]
        public string FactoryType { get; set; }

        /// <summary>
        /// 查询商品的存储过程参数名
        /// </summary>
        [Description("查询商品的存储过程参数名")]
        public string FactoryParamName { get; set; }

        /// <summary>
        /// Backing field for Direction; it starts as Horizontal, so the first ReSize on Load uses
        /// the four-column layout unless Direction was set earlier.
        /// </summary>
        private ESelectGoodsDirection direction = ESelectGoodsDirection.Horizontal;
        /// <summary>
        /// 布局方向
        /// </summary>
        public ESelectGoodsDirection Direction
        {
            get => direction;
            set
            {
                direction = value;
                // Layout is redone at once, so a change of direction takes effect without waiting
                // for a Resize event.
                ReSize();
            }
        }

        public UcSelectGoodsPro()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 清除数据
        /// </summary>
        public void ClearInfo()
        {
            // Tag must be cleared along with Text because the property getters prefer Tag;
            // clearing only Text would leave the old selection readable through GoodsId and the
            // other properties.
            txtGoodsCode.Text = "";
            txtGoodsCode.Tag = null;
            txtGoodsName.Text = "";
            txtGoodsName.Tag = null;
            txtShengccj.Text = "";
            txtShengccj.Tag = null;
            txtGuiGe.Text = "";
            txtGuiGe.Tag = null;
        }

        /// <summary>
        /// Places every label and textbox from the current size. Assigning Width or Height in here
        /// raises Resize, which re-enters ReSize; on the nested pass the size already meets the
        /// minimum, so no further change happens and the recursion stops.
        /// </summary>
        private void ReSize()
        {
            int colWidth;
            if (Direction == ESelectGoodsDirection.Horizontal)
            {
                // The test uses 620 but the forced width is 624, so any width from 620 to 623 is
                // left as it is.
                if (Width < 620)
                {
                    Width = 624;
                }
                // Each column is a quarter of the width; its label takes a third of the column and
                // its textbox the rest minus 10. Example at Width 815: colWidth 203, label width
                // 67, textbox at x = 3 + 67 + 2 = 72 with width 203 - 67 - 10 = 126; the second
                // column's label starts at 206.
                colWidth = Width / 4;
                lblGoodsCode.Location = new Point(3, 8);
                lblGoodsCode.Width = colWidth / 3;
                txtGoodsCode.Location = new Point(lblGoodsCode.Width + lblGoodsCode.Location.X + 2, 3);
                txtGoodsCode.Width = colWidth - lblGoodsCode.Width - 10;

                lblGoodsName.Location = new Point(colWidth + 3, 8);
                lblGoodsName.Width = colWidth / 3;
                txtGoodsName.Location = new Point(lblGoodsName.Width + lblGoodsName.Location.X + 2, 3);
                txtGoodsName.Width = colWidth - lblGoodsName.Width - 10;


                lblShengccj.Location = new Point(colWidth * 2 + 3, 8);
                lblShengccj.Width = colWidth / 3;
                txtShengccj.Location = new Point(lblShengccj.Width + lblShengccj.Location.X + 2, 3);
                txtShengccj.Width = colWidth - lblShengccj.Width - 10;


                lblGuiGe.Location = new Point(colWidth * 3 + 3, 8);
                lblGuiGe.Width = colWidth / 3;
                txtGuiGe.Location = new Point(lblGuiGe.Width + lblGuiGe.Location.X + 2, 3);
                txtGuiGe.Width = colWidth - lblGuiGe.Width - 10;
                // Horizontal mode always forces the control to a single 30-pixel row, whatever
                // height it was given.
                Height = 30;
            }
            else
            {
                // Vertical layout needs at least 120 pixels, giving four rows of Height/4. At 120
                // the rows start at y = 3, 33, 63 and 93, and labels sit 5 pixels lower to line up
                // with the textbox text.
                if (Height < 120)
                {
                    Height = 120;
                }
                // In vertical mode colWidth holds the height of one row, not a column width.
                colWidth = Height / 4;
                lblGoodsCode.Location = new Point(3, 8);
                // Each label takes a third of the whole width and its textbox the rest. Example at
                // Width 300: label width 100, textbox at x = 105 with width 190.
                lblGoodsCode.Width = Width / 3;
                txtGoodsCode.Location = new Point(lblGoodsCode.Width + 5, 3);
                txtGoodsCode.Width = Width - lblGoodsCode.Width - 10;

                lblGoodsName.Location = new Point(3, colWidth + 3+5);
                lblGoodsName.Width = Width / 3;
                txtGoodsName.Location = new Point(lblGoodsName.Width + 5, colWidth + 3);
                txtGoodsName.Width = Width - lblGoodsName.Width - 10;


                lblShengccj.Location = new Point(3, colWidth * 2 + 8);
                lblShengccj.Width = Width / 3;
                txtShengccj.Location = new Point(lblShengccj.Width + 5, colWidth * 2 + 3);
                txtShengccj.Width = Width - lblShengccj.Width - 10;


                lblGuiGe.Location = new Point(3, colWidth * 3 + 8);
                lblGuiGe.Width = Width / 3;
                txtGuiGe.Location = new Point(lblShengccj.Width + 5, colWidth * 3 + 3);
                txtGuiGe.Width = Width - lblShengccj.Width - 10;
            }
        }

        private void UcSelectGoods_Resize(object sender, EventArgs e)
        {
            // Runs the same layout as Load, so every size change re-places all eight controls.
            ReSize();
        }

        private void UcSelectGoods_Load(object sender, EventArgs e)
        {
            ReSize();
        }

        private void txtGoodsCode_DoubleClick(object sender, EventArgs e)
        {
            // Double-click and Enter both lead to the same lookup.
            SetGoodsValue();
        }

        /// <summary>
        /// Looks up goods with the code box text as the filter. A missing Proc is reported, while a
        /// missing CodeType returns silently, leaving the code box as a plain text field.
        /// Cancelling the dialog leaves every box unchanged.
        /// </summary>
        private void SetGoodsValue()
        {
            if (string.IsNullOrWhiteSpace(Proc))
            {
                MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少属性-存储过程名");
                return;
            }
            if (string.IsNullOrWhiteSpace(CodeType))
            {
                return;
            }
            try
            {
                var dt = new SqlExec(PubVar.sqlstr).RunProcedureDR(Proc, new SqlParameter("@type", CodeType), new SqlParameter(CodeParamName, txtGoodsCode.Text));
                // The dialog is disposed before the selection is used; the chosen row is read
                // afterwards from the static SelectForm.WMSID.
                using (var select = new SelectForm(dt))
                {
                    select.SetForm("选择  商品");
                    if (select.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
                // Result columns are matched by name: a column counts if its name equals the key
                // or if the part before the first 《 equals it. For example "spbh《abc" sets
                // spbhCol, but "spbhx" does not. If several columns match, the last one wins.
                var spbhCol = "";
                var spidCol = "";
                var spmchCol = "";
                var shengccjCol = "";
                var shpggCol = "";
                foreach (DataColumn dataColumn in dt.Columns)
                {
                    string colName = dataColumn.ColumnName;

                    if (colName.StartsWith("spbh"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("spbh" == colName.Split('《')[0])
                            {
                                spbhCol = colName;
                            }
                        }
                        else if ("spbh" == colName)
                        {
                            spbhCol = colName;
                        }
                    }

                    if (colName.StartsWith("spid"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("spid" == colName.Split('《')[0])
                            {
                                spidCol = colName;
                            }
                        }
                        else if ("spid" == colName)
                        {
                            spidCol = colName;
                        }
                    }

                    if (colName.StartsWith("spmch"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("spmch" == colName.Split('《')[0])
                            {
                                spmchCol = colName;
                            }
                        }
                        else if ("spmch" == colName)
                        {
                            spmchCol = colName;
                        }
                    }

                    if (colName.StartsWith("shengccj"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("shengccj" == colName.Split('《')[0])
                            {
                                shengccjCol = colName;
                            }
                        }
                        else if ("shengccj" == colName)
                        {
                            shengccjCol = colName;
                        }
                    }

                    if (colName.StartsWith("shpgg"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("shpgg" == colName.Split('《')[0])
                            {
                                shpggCol = colName;
                            }
                        }
                        else if ("shpgg" == colName)
                        {
                            shpggCol = colName;
                        }
                    }
                }
                // Only spmch, spbh and shpgg are required here; spid and shengccj are not checked.
                if (string.IsNullOrWhiteSpace(spmchCol))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段spmch");
                    return;
                }
                if (string.IsNullOrWhiteSpace(spbhCol))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段spbh");
                    return;
                }
                if (string.IsNullOrWhiteSpace(shpggCol))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段shpgg");
                    return;
                }
                // Takes the first row whose WMSID《0 column equals the selected id; if none
                // matches, indexing [0] throws and the catch below logs it.
                var row = dt.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                txtGoodsCode.Text = row.TryGet(spbhCol)?.ToString() ?? "";
                // The box shows spbh but Tag holds spid, so GoodsId returns the spid value when
                // there is one. When Tag ends up null, GoodsId falls back to the displayed code.
                txtGoodsCode.Tag = row.TryGet(spidCol)?.ToString();
                txtGoodsName.Text = row.TryGet(spmchCol)?.ToString() ?? "";
                txtGoodsName.Tag = row.TryGet(spmchCol)?.ToString();
                txtGuiGe.Text = row.TryGet(shpggCol)?.ToString() ?? "";
                txtGuiGe.Tag = row.TryGet(shpggCol)?.ToString();
                // The factory is copied from the goods row only when no separate factory lookup is
                // configured; otherwise the factory box is left for SetFactoryValue.
                if (string.IsNullOrWhiteSpace(FactoryType))
                {
                    txtShengccj.Text = row.TryGet(shengccjCol)?.ToString() ?? "";
                    txtShengccj.Tag = row.TryGet(shengccjCol)?.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query, the dialog or the row lookup is logged here instead of
                // escaping the event handler.
                LogHelper.WriteErrorMsg("双击选择控件内容", ex, true);
            }
        }

        private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter triggers a lookup; other keys type normally.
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

        /// <summary>
        /// Runs the same pattern as SetGoodsValue, using FactoryType and FactoryParamName with the
        /// factory box text as the filter. It needs only a shengccj column and fills only the
        /// factory box.
        /// </summary>
        private void SetFactoryValue()
        {
            if (string.IsNullOrWhiteSpace(Proc))
            {
                MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少属性-存储过程名");
                return;
            }
            if (string.IsNullOrWhiteSpace(FactoryType))
            {
                return;
            }
            try
            {
                var dt = new SqlExec(PubVar.sqlstr).RunProcedureDR(Proc, new SqlParameter("@type", FactoryType), new SqlParameter(FactoryParamName, txtShengccj.Text));
                using (var select = new SelectForm(dt))
                {
                    select.SetForm("选择 生产厂家");
                    if (select.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
                var shengccjCol = "";
                foreach (DataColumn dataColumn in dt.Columns)
                {
                    string colName = dataColumn.ColumnName;
                    if (colName.StartsWith("shengccj"))
                    {
                        if (colName.Contains("《"))
                        {
                            if ("shengccj" == colName.Split('《')[0])
                            {
                                shengccjCol = colName;
                            }
                        }
                        else if ("shengccj" == colName)
                        {
                            shengccjCol = colName;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(shengccjCol))
                {
                    MessageBoxShowSpace.MessageBoxShow.ShowWarn("缺少字段shengccj");
                    return;
                }
                // Finds the chosen row the same way as the goods lookup, through the static
                // SelectForm.WMSID.
                var row = dt.Select("WMSID《0 = '" + SelectForm.WMSID + "'")[0];
                txtShengccj.Text = row.TryGet(shengccjCol)?.ToString() ?? "";
                // Text and Tag get the same value, so Factory returns the chosen factory even if
                // the box text is edited later.
                txtShengccj.Tag = row.TryGet(shengccjCol)?.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorMsg("双击选择控件内容", ex, true);
            }
        }

        private void txtShengccj_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            // Enter in the factory box runs the factory lookup, just as a double-click does.
            SetFactoryValue();
        }
    }
}
