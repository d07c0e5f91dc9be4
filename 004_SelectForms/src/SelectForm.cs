/*
 * Binds a DataTable to a read-only, single-row-select grid. It builds one column per table column,
 * so captions and visibility follow the 《 naming rule. The form closes with OK when a row is
 * picked by the OK button, a double-click or Enter. The pick writes the static WMSID, which keeps
 * its value across instances until the next pick, so the caller reads it right after ShowDialog
 * returns OK; Cancel leaves it unchanged.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using WMS.Class;

namespace SelectForms
{
    /// <summary>
    /// 选择窗体: shows a lookup result and lets the user pick one row. Captions are the part of a
    /// column name after 《; columns ending in 《0 are hidden. The pick leaves the row's WMSID《0
    /// value in WMSID.
    /// </summary>
    public class SelectForm : Form
    {
        /// <summary>WMSID《0 value of the row picked last.</summary>
        public static string WMSID;

        private readonly DataGridView grid = new DataGridView();

        public SelectForm(DataTable dt)
        {
            var btnOK = new Button { Text = "确定" };
            var btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            // Columns are added by hand below; automatic generation would show the raw names and
            // also the columns that should stay hidden.
            grid.AutoGenerateColumns = false;
            foreach (DataColumn c in dt.Columns)
            {
                string name = c.ColumnName;
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    DataPropertyName = name,
                    HeaderText = name.Contains("《") ? name.Substring(name.IndexOf('《') + 1) : name,
                    Visible = !name.EndsWith("《0"),
                });
            }
            grid.DataSource = dt;
            // A double-click on the header row reports RowIndex -1 and is ignored.
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Pick(); };
            btnOK.Click += (s, e) => Pick();
            Controls.Add(grid);
            Controls.Add(buttons);
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 400);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
        }

        /// <summary>设置窗体标题</summary>
        public void SetForm(string title)
        {
            Text = title;
        }

        private void Pick()
        {
            // With no current row, or a row not bound to a DataRowView, nothing happens and the
            // form stays open.
            if (!(grid.CurrentRow?.DataBoundItem is DataRowView row))
            {
                return;
            }
            // If TryGet yields null, WMSID becomes null but the dialog still closes with OK.
            WMSID = row.Row.TryGet("WMSID《0")?.ToString();
            DialogResult = DialogResult.OK;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter is caught here, ahead of the grid's own key handling, so it picks the current
            // row instead of moving down; returning true stops further handling of the key.
            if (keyData == Keys.Enter)
            {
                Pick();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
