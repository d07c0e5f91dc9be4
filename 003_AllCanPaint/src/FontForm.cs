/*
 * Fills the font dialog from the values passed in. Only a click on OK copies the chosen family,
 * size, bold flag and border into the public fields, and the caller reads them after ShowDialog
 * returns OK. Nothing else writes those fields, so after Cancel they keep their defaults: null
 * strings, false and BorderStyle.None.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AllCanPaint
{
    /// <summary>
    /// Font dialog of the designer: family, size, bold (粗) and border of a text element. On OK
    /// the choice is in fontfamily, fontsize (current culture), isCu and BorderStyle.
    /// </summary>
    class FontForm : Form
    {
        public bool isCu;
        public string fontfamily;
        public string fontsize;
        public BorderStyle BorderStyle;

        internal readonly ComboBox cboFamily = new ComboBox { Left = 70, Top = 12, Width = 180 };
        internal readonly NumericUpDown nudSize = new NumericUpDown { Left = 70, Top = 42, Width = 80, DecimalPlaces = 1, Minimum = 1, Maximum = 200, Increment = 0.5M };
        internal readonly CheckBox chkCu = new CheckBox { Left = 70, Top = 72, Text = "粗体" };
        internal readonly ComboBox cboBorder = new ComboBox { Left = 70, Top = 102, Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };

        public FontForm(string size, string family, bool cu, BorderStyle borderStyle)
        {
            Text = "字体";
            ClientSize = new Size(270, 175);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            cboFamily.Items.AddRange(FontFamily.Families.Select(f => (object)f.Name).ToArray());
            cboFamily.Text = family;
            // decimal.Parse uses the current culture, so an empty or non-numeric size throws here.
            // A parsed value outside 1..200 is clamped, because NumericUpDown rejects out-of-range
            // values: "250" shows as 200 and "0.5" shows as 1.
            nudSize.Value = Math.Min(nudSize.Maximum, Math.Max(nudSize.Minimum, decimal.Parse(size)));
            chkCu.Checked = cu;
            // Only these three border styles are offered; a borderStyle that is not among them
            // leaves no item selected.
            cboBorder.Items.AddRange(new object[] { BorderStyle.None, BorderStyle.FixedSingle, BorderStyle.Fixed3D });
            cboBorder.SelectedItem = borderStyle;
            var ok = new Button { Text = "确定", Left = 70, Top = 138, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "取消", Left = 160, Top = 138, DialogResult = DialogResult.Cancel };
            // This handler runs before ShowDialog returns OK, so the fields are already set when
            // the caller reads them.
            ok.Click += (s, e) =>
            {
                fontfamily = cboFamily.Text;
                // The size text comes from the decimal under the current culture, so 10.5 becomes
                // "10.5" or "10,5" depending on the decimal separator.
                fontsize = nudSize.Value.ToString();
                isCu = chkCu.Checked;
                BorderStyle = (BorderStyle)cboBorder.SelectedItem;
            };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "字体", Left = 12, Top = 15, Width = 55 }, cboFamily,
                new Label { Text = "字号", Left = 12, Top = 45, Width = 55 }, nudSize, chkCu,
                new Label { Text = "边框", Left = 12, Top = 105, Width = 55 }, cboBorder, ok, cancel
            });
        }
    }
}
