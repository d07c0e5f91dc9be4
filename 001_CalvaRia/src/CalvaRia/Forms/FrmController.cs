/*
 * Edits the IPINDEX file of controller entries in a grid. The constructor loads the well-formed
 * lines into a three-column table. Save checks every row that is not deleted against the same
 * pattern, then rewrites the whole file. FrmControllerOperate also calls ReadIpIndex, which
 * silently drops any line that does not match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 控制器设置：维护 IPINDEX(每行 "编号 端口 IP")，重启程序后生效。
    /// </summary>
    public class FrmController : Form
    {
        public const string IpIndexFile = "IPINDEX";
        /// <summary>
        /// Requires a one-digit ID, a four-digit port and four dot-separated groups of 1–3 digits,
        /// with each part separated by one whitespace character. For example, ID 12 or port 80 is
        /// rejected.
        /// </summary>
        private static readonly Regex line = new Regex(@"^(\d)\s(\d\d\d\d)\s(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})$");
        private DataGridView grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill };

        public FrmController()
        {
            Text = "控制器设置";
            var tool = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            var btnSave = new Button { Name = "btnSave", Text = "保存" };
            btnSave.Click += (s, e) => Save();
            tool.Controls.Add(btnSave);
            Controls.Add(grid);
            Controls.Add(tool);
            Table = new DataTable();
            Table.Columns.Add("ID");
            Table.Columns.Add("Port");
            Table.Columns.Add("IP");
            foreach (var d in ReadIpIndex())
            {
                Table.Rows.Add(d);
            }
            grid.DataSource = Table;
        }

        public DataTable Table { get; private set; }

        /// <summary>
        /// 读取 IPINDEX 中格式正确的行：编号(1位)、端口(4位)、IP。
        /// </summary>
        public static List<string[]> ReadIpIndex()
        {
            if (!File.Exists(IpIndexFile))
            {
                return new List<string[]>();
            }
            // Each line is trimmed before matching. The three captured groups become one row's ID,
            // Port and IP, in that order.
            return File.ReadAllLines(IpIndexFile).Select(d => line.Match(d.Trim())).Where(m => m.Success)
                .Select(m => new[] { m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value }).ToList();
        }

        private void Save()
        {
            // Commits any cell still being edited, so that its value is included.
            grid.EndEdit();
            // Trimmed cells are joined with single spaces, which rebuilds the file's line format
            // so the same pattern can check it. A null cell becomes empty text and fails the
            // check.
            var rows = Table.Rows.Cast<DataRow>().Where(d => d.RowState != DataRowState.Deleted)
                .Select(d => string.Join(" ", d.ItemArray.Select(v => Convert.ToString(v).Trim()))).ToList();
            if (rows.Any(d => !line.IsMatch(d)))
            {
                MessageBox.Show("格式错误：编号为1位数字，端口为4位数字，IP为IPv4地址");
                return;
            }
            // Lines are joined with CRLF and no trailing newline. An empty grid writes an empty
            // file.
            File.WriteAllText(IpIndexFile, string.Join("\r\n", rows));
            MessageBox.Show("保存成功，重启程序后生效");
        }
    }
}
