using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SelectForms.Tests
{
    /// <summary>Answers the modal boxes that open while it lives: a picker gets the row holding the next value
    /// (none: cancel), a message box is closed. Seen lists "caption:visible headers:rows" or the message.
    /// A Fallback one answers only while no other Modal lives, so an unexpected box never blocks a test.</summary>
    sealed class Modal : IDisposable
    {
        static int live;
        public bool Fallback;
        readonly Timer timer = new Timer { Interval = 50 };
        readonly Queue<string> picks;
        readonly HashSet<Form> done = new HashSet<Form>();
        public readonly List<string> Seen = new List<string>();

        public Modal(params string[] picks)
        {
            this.picks = new Queue<string>(picks);
            live++;
            timer.Tick += (s, e) =>
            {
                if (Fallback && live > 1) return;
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && done.Add(f)).ToList())
                    Answer(f);
            };
            timer.Start();
        }

        void Answer(Form f)
        {
            var grid = f.Controls.OfType<DataGridView>().FirstOrDefault();
            if (grid == null)
            {
                Seen.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string ?? f.Text);
                f.Close();
                return;
            }
            var cols = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList();
            Seen.Add(f.Text + ":" + string.Join(",", cols.Select(c => c.HeaderText)) + ":" + grid.Rows.Count);
            var pick = picks.Count > 0 ? picks.Dequeue() : null;
            var row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells.Cast<DataGridViewCell>().Any(c => $"{c.Value}" == pick));
            if (row == null)
            {
                f.Close();
                return;
            }
            grid.CurrentCell = row.Cells[cols[0].Index];
            Ui.All(f).OfType<Button>().First(b => b.Text == "确定").PerformClick();
        }

        public void Dispose()
        {
            timer.Dispose();
            live--;
        }
    }

    static class Ui
    {
        public static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        public static Control Child(this Control c, string name) => c.Controls[name];

        /// <summary>Raises a child's event (DoubleClick, KeyDown) as the user would.</summary>
        public static void Raise(this Control c, string child, string ev, EventArgs e)
        {
            typeof(Control).GetMethod("On" + ev, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c.Child(child), new object[] { e });
            Application.DoEvents();
        }

        public static KeyEventArgs Key(Keys k) => new KeyEventArgs(k);
    }
}
