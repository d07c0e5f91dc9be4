/*
 * Edits the label mapping table keyed by Id. The numeric LempType column is replaced with a
 * drop-down of "number name" texts, and choosing one parses the leading number back into the row's
 * LempType.
 */
using CalvaRia.Model;
using System.Linq;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 架位号映射：架位号(Jwh)对应的网关、标签地址和标签类型；Jwh 以 FHT 开头的为复核台标签。
    /// </summary>
    public class FrmSetting : FrmTableEdit<LempContectTable>
    {
        private static readonly string[] typeNames = { "二窗拣货标签", "订单显示器", "篮子扫描器", "廊灯(数字)", "一窗拣货标签",
            "三窗拣货标签", "3位一窗拣货标签", "廊灯(DIO)", "瀚示拣货标签", "瀚示廊灯" };

        public FrmSetting() : base("架位号映射", d => d.Id)
        {
            grid.CellValueChanged += (s, e) =>
            {
                // Skips header cells and the new-row placeholder, whose index equals Rows.Count
                // and has no bound item.
                if (e.RowIndex >= 0 && e.RowIndex < Rows.Count && grid.Columns[e.ColumnIndex].Name == "cboLempType")
                {
                    // For example, "4 一窗拣货标签" splits to "4", which sets LempType to 4.
                    Rows[e.RowIndex].LempType = int.Parse(((string)grid[e.ColumnIndex, e.RowIndex].Value).Split(' ')[0]);
                }
            };
        }

        private static string TypeName(int type)
        {
            // A type outside the name list keeps only its number, so 12 gives "12 ".
            return type + " " + (type >= 0 && type < typeNames.Length ? typeNames[type] : "");
        }

        /// <summary>
        /// 标签类型列按名称选择(数值列隐藏)。
        /// </summary>
        protected override void RowsBound()
        {
            // Id is read-only because the database generates it.
            grid.Columns["Id"].ReadOnly = true;
            grid.Columns["LempType"].Visible = false;
            // RowsBound runs after every load, so the combo column is added only the first time.
            if (grid.Columns["cboLempType"] == null)
            {
                var col = new DataGridViewComboBoxColumn { Name = "cboLempType", HeaderText = "LempType", Width = 150 };
                col.Items.AddRange(Enumerable.Range(0, typeNames.Length).Select(TypeName).ToArray());
                grid.Columns.Add(col);
            }
            for (int i = 0; i < Rows.Count; i++)
            {
                grid["cboLempType", i].Value = TypeName(Rows[i].LempType);
            }
        }

        protected override string Check(LempContectTable row)
        {
            int addr;
            // NodeAddr is stored as text but must parse as an integer. For example, "12" passes
            // and "A1" fails.
            return string.IsNullOrWhiteSpace(row.Jwh) || !int.TryParse(row.NodeAddr, out addr) ? "架位号不能为空，标签地址须为数字" : null;
        }
    }
}
