/*
 * Dialog with a drop-down of every EBqCj name. The cj property parses the shown text back into the
 * enum and selects an item by its name.
 */
using CalvaRia.Bel;
using System;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 电子标签厂家选择，保存到 GlobalSetting。
    /// </summary>
    public class FrmChangJia : FrmDialog
    {
        private ComboBox cboCj = List(Enum.GetNames(typeof(EBqCj)));

        public FrmChangJia()
        {
            Text = "电子标签厂家选择";
            cboCj.Name = "cboCj";
            AddRow("电子标签厂家", cboCj);
        }

        public EBqCj cj { get { return (EBqCj)Enum.Parse(typeof(EBqCj), cboCj.Text); } set { cboCj.SelectedItem = value.ToString(); } }
    }
}
