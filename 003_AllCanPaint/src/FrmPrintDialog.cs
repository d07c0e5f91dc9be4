/*
 * Lists the installed printers and holds two page numbers limited to 0..9999. PrintName, FromNum
 * and ToNum read and write the controls directly, so the caller sets them before ShowDialog and
 * reads them after an OK result. The printer box is editable, so PrintName can hold a name that is
 * not in the list.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace AllCanPaint
{
    /// <summary>
    /// Print dialog of a job: the printer (in: current, out: chosen) and a page range, where 0
    /// means the first or the last page.
    /// </summary>
    class FrmPrintDialog : Form
    {
        internal readonly ComboBox cboPrinter = new ComboBox { Left = 80, Top = 12, Width = 200 };
        internal readonly NumericUpDown nudFrom = new NumericUpDown { Left = 80, Top = 42, Width = 70, Maximum = 9999 };
        internal readonly NumericUpDown nudTo = new NumericUpDown { Left = 210, Top = 42, Width = 70, Maximum = 9999 };

        /// <summary>
        /// Setting a name that matches no installed printer still puts it into the box as text.
        /// </summary>
        public string PrintName { get => cboPrinter.Text; set => cboPrinter.Text = value; }
        /// <summary>
        /// Setting FromNum or ToNum below 0 or above 9999 throws, because NumericUpDown rejects
        /// values outside Minimum and Maximum.
        /// </summary>
        public int FromNum { get => (int)nudFrom.Value; set => nudFrom.Value = value; }
        public int ToNum { get => (int)nudTo.Value; set => nudTo.Value = value; }

        public FrmPrintDialog()
        {
            Text = "打印";
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            // The printer list is read once, when the dialog is constructed, so it reflects the
            // printers present at that moment.
            foreach (string p in PrinterSettings.InstalledPrinters)
            {
                cboPrinter.Items.Add(p);
            }
            var ok = new Button { Text = "打印", Left = 110, Top = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "取消", Left = 200, Top = 75, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "打印机", Left = 12, Top = 15, Width = 65 }, cboPrinter,
                new Label { Text = "页码 从", Left = 12, Top = 45, Width = 65 }, nudFrom,
                new Label { Text = "到", Left = 165, Top = 45, Width = 40 }, nudTo, ok, cancel
            });
        }
    }
}
