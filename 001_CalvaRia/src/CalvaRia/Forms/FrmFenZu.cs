/*
 * Edits the group table, keyed by FenZu, and refuses to save any row whose group name is blank.
 */
using CalvaRia.Model;

namespace CalvaRia
{
    /// <summary>
    /// 区域设置：分组(FenZu)及其顺序(XuHao)。
    /// </summary>
    public class FrmFenZu : FrmTableEdit<LempFenZuTable>
    {
        public FrmFenZu() : base("区域设置", d => d.FenZu)
        {
        }

        protected override string Check(LempFenZuTable row)
        {
            return string.IsNullOrWhiteSpace(row.FenZu) ? "分组不能为空" : null;
        }
    }
}
