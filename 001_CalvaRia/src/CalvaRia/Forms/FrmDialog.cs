/*
 * Base class for the settings dialogs. Subclasses call AddRow in their constructor to stack
 * caption/control pairs in a two-column table, and each call makes the window taller. OK and
 * Cancel close the dialog with the matching DialogResult. Static helpers build a drop-down list,
 * select an index only when it is in range, and create a number box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 设置对话框的公共外观：每行一个标题和一个输入控件，底部“确定”“取消”。
    /// </summary>
    public class FrmDialog : Form
    {
        private TableLayoutPanel panel = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(8) };

        public FrmDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel };
            var ok = new Button { Name = "btnOk", Text = "确定", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // Enter and Esc act as OK and Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(panel);
            Controls.Add(buttons);
            // This base height covers the button bar. Each AddRow adds 30, so a dialog with six
            // rows is 380 by 240.
            ClientSize = new Size(380, 60);
        }

        protected T AddRow<T>(string caption, T control) where T : Control
        {
            control.Width = 220;
            panel.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            panel.Controls.Add(control);
            ClientSize = new Size(380, ClientSize.Height + 30);
            return control;
        }

        protected static ComboBox List(params string[] items)
        {
            var cbo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cbo.Items.AddRange(items);
            // Every list starts on its first item, so getters never see an empty selection. The
            // items must not be empty, or setting index 0 throws.
            cbo.SelectedIndex = 0;
            return cbo;
        }

        protected static void Select(ComboBox cbo, int index)
        {
            if (index >= 0 && index < cbo.Items.Count)
            {
                cbo.SelectedIndex = index;
            }
        }

        protected static NumericUpDown Number(int max)
        {
            // The minimum stays at the control's default of 0.
            return new NumericUpDown { Maximum = max };
        }
    }
}
