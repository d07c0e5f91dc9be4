/*
 * Generic grid editor for one table in the label database. On open and on refresh it reads every
 * row of T into a BindingList. Save checks each row with Check, then syncs the database to the
 * list through the key selector passed in. Subclasses supply the key and may override Check and
 * RowsBound. Every operation opens a new client from CreateConnection.CreateSqlServerConfig, so
 * those static settings must be filled first.
 */
using CalvaRia.Del;
using SqlSugar;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CalvaRia
{
    /// <summary>
    /// 标签数据库中一张表的维护窗体：表格中增、改、删后“保存”写回数据库(按主键)。
    /// </summary>
    public class FrmTableEdit<T> : Form where T : class, new()
    {
        protected DataGridView grid = new DataGridView { Name = "grid", Dock = DockStyle.Fill };
        /// <summary>
        /// Selects the value that identifies a row. Keys are compared with Equals, so boxed int or
        /// string keys match by value.
        /// </summary>
        private Func<T, object> key;

        public FrmTableEdit(string title, Func<T, object> key)
        {
            this.key = key;
            Text = title;
            var tool = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            var btnSave = new Button { Name = "btnSave", Text = "保存" };
            var btnLoad = new Button { Name = "btnLoad", Text = "刷新" };
            btnSave.Click += (s, e) => SaveRows();
            btnLoad.Click += (s, e) => LoadRows();
            tool.Controls.AddRange(new Control[] { btnSave, btnLoad });
            Controls.Add(grid);
            Controls.Add(tool);
            Load += (s, e) => LoadRows();
        }

        public BindingList<T> Rows { get; private set; }

        private SqlSugarClient Db()
        {
            return new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
        }

        private void LoadRows()
        {
            try
            {
                Rows = new BindingList<T>(Db().Queryable<T>().ToList());
                grid.DataSource = Rows;
                // Runs after binding, so subclasses can adjust the generated columns.
                RowsBound();
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取失败:" + ex.Message);
            }
        }

        protected virtual void RowsBound()
        {
        }

        /// <summary>
        /// 返回错误提示，null 表示该行可以保存。
        /// </summary>
        protected virtual string Check(T row)
        {
            return null;
        }

        /// <summary>
        /// 数据库中已不在表格里的行删除，主键相同的行更新，其余插入。
        /// </summary>
        private void SaveRows()
        {
            grid.EndEdit();
            // Stops at the first message, so only one error is shown even when several rows fail.
            var msg = Rows.Select(Check).FirstOrDefault(d => d != null);
            if (msg != null)
            {
                MessageBox.Show(msg);
                return;
            }
            try
            {
                var db = Db();
                var keys = Rows.Select(key).ToList();
                var old = db.Queryable<T>().ToList();
                foreach (var d in old.Where(d => !keys.Contains(key(d))))
                {
                    db.Deleteable(d).ExecuteCommand();
                }
                // Matching uses the keys read before the deletes. A new row whose identity Id is
                // still 0 is inserted unless a stored row has key 0.
                var oldKeys = old.Select(key).ToList();
                foreach (var d in Rows)
                {
                    if (oldKeys.Contains(key(d)))
                        db.Updateable(d).ExecuteCommand();
                    else
                        db.Insertable(d).ExecuteCommand();
                }
                // Reloading shows values set by the database, such as newly assigned identity
                // keys.
                LoadRows();
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存失败:" + ex.Message);
            }
        }
    }
}
