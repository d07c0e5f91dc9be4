/*
 * Shows one row for each entry of OnlyOne.Intence.JPSFactory. The rows load when the form opens
 * and again after each refresh or restart. Restart raises ReStart with the selected row's group
 * and then reloads the grid.
 */
using CalvaRia.Bel;
using CalvaRia.Model;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 当前任务查看：各分组正在执行的拣货任务；“重启任务”通知主窗体重新亮灯。
    /// </summary>
    public class FrmNowTask : Form
    {
        public event Action<ShowTask> ReStart;
        private DataGridView grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public FrmNowTask()
        {
            Text = "当前任务查看";
            var tool = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            var btnRefresh = new Button { Name = "btnRefresh", Text = "刷新" };
            var btnReStart = new Button { Name = "btnReStart", Text = "重启任务" };
            btnRefresh.Click += (s, e) => ShowTasks();
            btnReStart.Click += (s, e) =>
            {
                // Nothing is raised without a selected row or a subscriber. The group is read from
                // the first column.
                if (grid.CurrentRow != null && ReStart != null)
                    ReStart(new ShowTask { FenZu = Convert.ToString(grid.CurrentRow.Cells[0].Value) });
                ShowTasks();
            };
            tool.Controls.AddRange(new Control[] { btnRefresh, btnReStart });
            Controls.Add(grid);
            Controls.Add(tool);
            Load += (s, e) => ShowTasks();
        }

        /// <summary>
        /// 状态按数值显示(任务状态枚举有别名)。
        /// </summary>
        private void ShowTasks()
        {
            var table = new DataTable();
            foreach (var c in new[] { "分组", "单号", "复核台", "状态", "未拣行数", "明细行数" })
                table.Columns.Add(c);
            try
            {
                // The entries are copied with ToList first. Any InvalidOperationException is
                // swallowed, and the grid then shows the rows added before it.
                foreach (var d in OnlyOne.Intence.JPSFactory.ToList())
                {
                    var t = d.Value;
                    // A null task still produces a row that holds only its key. The state is
                    // written as a number because several EFzTState names share each value; for
                    // example, it shows 6 instead of one of Unactived, over or ManualFinish.
                    table.Rows.Add(d.Key, t?.Job_No, t?.fhtbh, t == null ? "" : ((int)t.TaskState).ToString(), t?.MxCount, t?.Details?.Count);
                }
            }
            catch (InvalidOperationException)
            {
            }
            grid.DataSource = table;
        }
    }
}
