/*
 * Exercises the designer blocks of AllCanPaint.Uc on a real, shown WinForms form. Load puts a
 * block and its field list on the host, reads the plan rows from the allcanpaint database and runs
 * Init. Each test then drives the block only through its own handlers. Raise calls the protected
 * On* methods by reflection and pumps messages; Drag, DragHandle, Drop and RightClick build their
 * input sequences on top of it. Elements and Ticked read back what the block holds and which
 * fields it marks as placed. xUnit builds a fresh instance, and so a fresh host, for each test and
 * disposes it afterwards; CtrlKey needs an X display with xdotool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AllCanPaint.Uc;
using SqlRun;
using WMS;
using Xunit;

namespace AllCanPaint.Tests
{
    /// <summary>The plan blocks on a host form as a designer puts them (Parent first, then Init), loaded from the
    /// FangAnMX rows of sql/allcanpaint.sql and edited through their own event handlers.</summary>
    public class DesignerTests : IDisposable
    {
        /// <summary>
        /// Every block a test loads lands on this one form. Load adds to it and never clears it, so
        /// a second Load in the same test puts a second block beside the first.
        /// </summary>
        readonly Form host = new Form { ClientSize = new Size(1000, 700) };

        public DesignerTests()
        {
            // Load reads the plan rows through this shared value, so the allcanpaint database must
            // answer on the local server before any test body runs.
            PubVar.sqlstr = "Server=127.0.0.1;Port=3306;Database=allcanpaint;User ID=wms;Password=Wms#2026";
        }

        public void Dispose() => host.Dispose();

        T Load<T>(T block, string plan, string id, params string[] fields) where T : BaseControl
        {
            // The field list, size and parent are set before Init runs. The asserted positions and
            // the centring, Left = (host.Width - 827) / 2, assume this width.
            block.List = fields.ToList();
            block.Width = 827;
            block.Height = 200;
            host.Controls.Add(block);
            host.Controls.Add(block.PnlList);
            host.Show();
            var rows = new SqlExec(PubVar.sqlstr).RunSqlReturnDataTable($"select * from SYRERIA_WMS_FangAnMX where FangAnID='{plan}' and BaseControlID='{id}' order by x");
            // Reflection picks the Init overload that takes a DataTable. The DoEvents after it
            // lets layout and any posted messages finish before the test reads positions.
            typeof(T).GetMethod("Init", new[] { typeof(System.Data.DataTable) }).Invoke(block, new object[] { rows });
            Application.DoEvents();
            return block;
        }

        static void Raise(Control c, string ev, EventArgs e)
        {
            // Calling OnX directly runs the same handlers a real event would, without
            // window-system input. DoEvents then processes anything the handlers posted.
            typeof(Control).GetMethod("On" + ev, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>Sends the control the WM_CONTEXTMENU of a right click, which opens its menu on it. (On a TextBox,
        /// Mono opens its own modal edit menu instead.)</summary>
        static ContextMenuStrip RightClick(Control c)
        {
            var p = c.PointToScreen(new Point(2, 2));
            // lParam packs the screen point with X in the low 16 bits and Y in the high 16 (<<
            // binds tighter than |). A point at (300, 200) gives 300 + 200 × 65536 = 13107500.
            var args = new object[] { Message.Create(c.Handle, 0x7B, c.Handle, (IntPtr)(p.X | p.Y << 16)) };
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, args);
            Application.DoEvents();
            // The menu is read off the control after the message is handled, so a handler that
            // sets ContextMenuStrip while handling it is seen here.
            return c.ContextMenuStrip;
        }

        /// <summary>Presses or releases Ctrl on the X display (xdotool), as Control.ModifierKeys reads it there.</summary>
        void CtrlKey(string action)
        {
            var p = host.PointToScreen(new Point(2, 2));
            // The pointer is put over the host first so the key event reaches this application's
            // window.
            System.Diagnostics.Process.Start("xdotool", $"mousemove {p.X} {p.Y} {action} ctrl").WaitForExit();
            // Polls up to 20 times at 50 ms, about a second at most. It stops once ModifierKeys is
            // exactly Ctrl for keydown, or anything else for keyup. On timeout it returns quietly
            // and the asserts that follow fail instead.
            for (var i = 0; i < 20 && (Control.ModifierKeys == Keys.Control) != (action == "keydown"); i++)
            {
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// A left-button press with one click and no wheel delta, at (x, y) in the receiving
        /// control's coordinates.
        /// </summary>
        static MouseEventArgs At(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

        static void Drag(Control c, int dx, int dy)
        {
            // Presses at (5, 5) and releases at (5 + dx, 5 + dy), with one move in between. An
            // element at (20, 20) dragged by (10, 5) ends at (30, 25), as the move test checks.
            Raise(c, "MouseDown", At(5, 5));
            Raise(c, "MouseMove", At(5 + dx, 5 + dy));
            Raise(c, "MouseUp", At(5 + dx, 5 + dy));
        }

        static Label Handle(object owner, string field, int i) =>
            ((Label[])owner.GetType().BaseTypeChain().Select(t => t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)).First(f => f != null).GetValue(owner))[i];

        static void DragHandle(Label h, int dx, int dy)
        {
            // The press is at the handle's own origin, so dx and dy are the whole displacement.
            Raise(h, "MouseDown", At(0, 0));
            Raise(h, "MouseMove", At(dx, dy));
            Raise(h, "MouseUp", At(dx, dy));
        }

        /// <summary>The bars across the middle of a barcode image, as they read from left to right.</summary>
        static string Bars(Image img)
        {
            var b = (Bitmap)img;
            // Reads one pixel row at mid-height and counts anything darker than half brightness as
            // a bar. Two images give equal strings only when they are the same width and their
            // bars fall on the same columns.
            return string.Concat(Enumerable.Range(0, b.Width).Select(x => b.GetPixel(x, b.Height / 2).GetBrightness() < 0.5f ? '|' : ' '));
        }

        /// <summary>
        /// ToDictionary throws when two elements share a Name, so a duplicate placement fails the
        /// test at this point.
        /// </summary>
        static Dictionary<string, Control> Elements(BaseControl b) => b.Controls.Cast<Control>().Where(c => c is RotateControl).ToDictionary(c => c.Name);

        static string[] Ticked(BaseControl b) => b.PnlList.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Name).ToArray();

        void Drop(BaseControl b, object payload, int x, int y)
        {
            // DragEventArgs carries screen coordinates, so the block's bounds are converted to
            // screen coordinates through the host, and x, y are offsets inside the block.
            var r = host.RectangleToScreen(b.Bounds);
            var e = new DragEventArgs(new DataObject(payload), 0, r.X + x, r.Y + y, DragDropEffects.All, DragDropEffects.None);
            // DragEnter and DragDrop get the same args object, so an Effect set on entry is still
            // there at the drop.
            Raise(b, "DragEnter", e);
            Raise(b, "DragDrop", e);
        }

        [Fact]
        public void Init_places_text_barcode_and_line_and_ticks_the_placed_fields()
        {
            var xp = Load(new XiaoPiao(), "T1", "C1", "djbh", "kehu", "yema", "tmyuewm_djbh", "hj$sl", "beizhu");
            var el = Elements(xp);
            // The plan places five fields plus one line. beizhu is in the list but not in the
            // plan, so it stays unticked.
            Assert.Equal(6, el.Count);
            Assert.IsType<TextBoxRotate>(el["kehu"]);
            Assert.Equal(new Rectangle(240, 20, 300, 30), el["kehu"].Bounds);
            Assert.True(el["djbh"].Font.Bold);
            Assert.IsType<PictureBoxRotate>(el["tmyuewm_djbh"]);
            Assert.NotNull(((PictureBox)el["tmyuewm_djbh"]).Image);
            Assert.IsType<LabelRotate>(el["line0123456789abcdef0123456789abcdef"]);
            Assert.Equal(BorderStyle.FixedSingle, ((TextBox)el["hj$sl"]).BorderStyle);
            Assert.Equal(new[] { "djbh", "hj$sl", "kehu", "tmyuewm_djbh", "yema" }, Ticked(xp).OrderBy(x => x));
            Assert.Equal((host.Width - 827) / 2, xp.Left);
        }

        [Fact]
        public void Drop_adds_a_field_a_barcode_and_a_line_and_refuses_a_placed_field()
        {
            var xp = Load(new XiaoPiao(), "T1", "C1", "djbh", "beizhu", "tmyuewm_beizhu");
            CheckBox Box(string n) => (CheckBox)xp.PnlList.Controls[n];
            Drop(xp, Box("beizhu"), 50, 150);
            Drop(xp, Box("tmyuewm_beizhu"), 400, 100);
            // The field list's only Label stands for a line. Dropping it adds a line named line
            // plus 32 characters, distinct from the line loaded from the plan.
            Drop(xp, xp.PnlList.Controls.OfType<Label>().Single(), 30, 190);
            var el = Elements(xp);
            Assert.Equal(new Point(50, 150), el["beizhu"].Location);
            Assert.IsType<TextBoxRotate>(el["beizhu"]);
            Assert.Equal(new Size(100, 50), el["tmyuewm_beizhu"].Size);
            Assert.Single(el.Keys, k => k.StartsWith("line") && k.Length == 36 && k != "line0123456789abcdef0123456789abcdef");
            Assert.Contains("beizhu", Ticked(xp));
            using (var m = new Modal())
            {
                Drop(xp, Box("beizhu"), 60, 60);
                // beizhu is already placed, so this drop only gives the duplicate-field warning,
                // exactly once, and adds nothing.
                Assert.Equal(new[] { "不能重复添加字段" }, m.WaitFor(1));
            }
            Assert.Equal(el.Count, Elements(xp).Count);
        }

        [Fact]
        public void Rotate_menu_turns_a_barcode_and_the_menu_and_Delete_key_remove_elements()
        {
            var xp = Load(new HDBiaoGe(), "T3", "C1", "spbh", "spmch", "tmyuewm_spbh");
            var el = Elements(xp);
            var pic = (PictureBoxRotate)el["tmyuewm_spbh"];
            // This barcode loads turned. One Rotate click makes it 160 × 80 and wider than tall,
            // with the same bars as a fresh 150 × 75 Code128 image of its name.
            Assert.True(pic.IsRotate);
            RightClick(pic).Items.Cast<ToolStripItem>().Single(i => i.Text == "旋转").PerformClick();
            Assert.False(pic.IsRotate);
            Assert.Equal(new Size(160, 80), pic.Size);
            Assert.True(pic.Image.Width > pic.Image.Height);
            Assert.Equal(Bars(new Code128().GetBarcode("tmyuewm_spbh", 150, 75)), Bars(pic.Image));
            // Turned and turned back in a free block, a barcode reads upright again.
            var bar = (PictureBoxRotate)Elements(Load(new XiaoPiao(), "T1", "C1", "tmyuewm_djbh"))["tmyuewm_djbh"];
            RightClick(bar).Items.Cast<ToolStripItem>().Single(i => i.Text == "旋转").PerformClick();
            RightClick(bar).Items.Cast<ToolStripItem>().Single(i => i.Text == "旋转").PerformClick();
            // Two Rotate clicks from upright give upright again, with bars equal to an unturned
            // image, so the round trip leaves no mirrored picture.
            Assert.Equal((false, Bars(new Code128().GetBarcode("tmyuewm_djbh", 150, 75))), (bar.IsRotate, Bars(bar.Image)));

            RightClick(pic).Items.Cast<ToolStripItem>().Single(i => i.Text == "删除").PerformClick();
            Raise(el["spmch"], "KeyDown", new KeyEventArgs(Keys.Delete));
            Raise(el["spbh"], "KeyDown", new KeyEventArgs(Keys.Delete));
            // The menu deleted the barcode and the Delete key removed both fields. Only the plan's
            // line is left, and no field is ticked.
            Assert.Equal(new[] { "line0123456789abcdef0123456789abcdee" }, Elements(xp).Keys);
            Assert.Empty(Ticked(xp));
        }

        [Fact]
        public void Double_click_opens_the_font_dialog_and_OK_applies_it()
        {
            var xp = Load(new XiaoPiao(), "T1", "C1", "kehu");
            var kehu = (TextBox)Elements(xp)["kehu"];
            using (new Modal(f =>
            {
                var ff = (FontForm)f;
                // The callback runs while the dialog is open and fills each control before
                // pressing the accept button.
                ff.cboFamily.Text = "WenQuanYi Zen Hei";
                ff.nudSize.Value = 14.5M;
                ff.chkCu.Checked = true;
                ff.cboBorder.SelectedItem = BorderStyle.Fixed3D;
                ((Button)ff.AcceptButton).PerformClick();
            }))
                Raise(kehu, "DoubleClick", EventArgs.Empty);
            // The element keeps the font family name in Tag, next to its font size, weight and
            // border.
            Assert.Equal((14.5f, true, "WenQuanYi Zen Hei", BorderStyle.Fixed3D), (kehu.Font.Size, kehu.Font.Bold, (string)kehu.Tag, kehu.BorderStyle));
            using (new Modal(f => ((Form)f).CancelButton.PerformClick()))
                Raise(kehu, "DoubleClick", EventArgs.Empty);
            // Cancel leaves the font from the accepted dialog unchanged.
            Assert.Equal(14.5f, kehu.Font.Size);
        }

        [Fact]
        public void Elements_move_and_resize_by_mouse_keys_and_handles_and_selected_ones_move_together()
        {
            var xp = Load(new XiaoPiao(), "T1", "C1", "djbh", "kehu", "yema");
            var el = Elements(xp);
            Control djbh = el["djbh"], kehu = el["kehu"], yema = el["yema"];
            Drag(djbh, 10, 5);
            Assert.Equal(new Point(30, 25), djbh.Location);
            Raise(djbh, "KeyDown", new KeyEventArgs(Keys.Right));
            Raise(djbh, "KeyDown", new KeyEventArgs(Keys.Down));
            // Arrow keys move by one pixel: (30, 25) plus one right and one down gives (31, 26).
            Assert.Equal(new Point(31, 26), djbh.Location);
            Raise(djbh, "KeyDown", new KeyEventArgs(Keys.Control | Keys.Right));
            Raise(djbh, "KeyDown", new KeyEventArgs(Keys.Control | Keys.Up));
            // Ctrl with an arrow resizes instead of moving. Right widens 200 to 201, Up shortens
            // 30 to 29, and the position stays.
            Assert.Equal(new Rectangle(31, 26, 201, 29), djbh.Bounds);
            DragHandle(Handle(djbh, "lbl", 4), 20, 6);
            // Handle 4 adds the drag to the size: 201 + 20 = 221 and 29 + 6 = 35.
            Assert.Equal(new Size(221, 35), djbh.Size);

            // Rubber band over djbh and kehu selects both; dragging one moves the other, yema stays.
            Raise(xp, "MouseDown", At(5, 5));
            Raise(xp, "MouseMove", At(300, 40));
            Raise(xp, "MouseUp", At(300, 40));
            // The band from (5, 5) to (300, 40) covers djbh at (31, 26) and kehu at (240, 20), but
            // not yema at x 599 or more. Selection shows up as IsCtrlKey.
            Assert.Equal(new[] { true, true, false }, new[] { djbh, kehu, yema }.Select(c => ((RotateControl)c).IsCtrlKey));
            Drag(kehu, 0, 50);
            // kehu moves from 20 to 70, and djbh moves with it from 26 to 76.
            Assert.Equal((new Point(31, 76), new Point(240, 70)), (djbh.Location, kehu.Location));
            // Ctrl+click adds yema and takes djbh out; the next move takes yema along.
            CtrlKey("keydown");
            Raise(yema, "MouseDown", At(5, 5));
            Raise(yema, "MouseUp", At(5, 5));
            Raise(djbh, "MouseDown", At(5, 5));
            Raise(djbh, "MouseUp", At(5, 5));
            CtrlKey("keyup");
            Raise(kehu, "KeyDown", new KeyEventArgs(Keys.Left));
            // Left moves kehu and yema by one pixel; yema goes from 600 to 599. djbh is out of the
            // selection and stays at (31, 76).
            Assert.Equal((new Point(31, 76), new Point(239, 70), new Point(599, 20)), (djbh.Location, kehu.Location, yema.Location));
            DragHandle(Handle(djbh, "lbl", 0), -10, -6); // the bottom-right corner stays
            // The block starts at (31, 76, 221, 35), so its bottom-right corner is (252, 111).
            // That corner is kept, giving (21, 70) with a size of 252 − 21 = 231 by 111 − 70 = 41.
            Assert.Equal(new Rectangle(21, 70, 231, 41), djbh.Bounds);
        }

        [Fact]
        public void Align_commands_line_up_the_selected_elements()
        {
            var xp = Load(new XiaoPiao(), "T1", "C1", "djbh", "tmyuewm_djbh", "kehu");
            var el = Elements(xp);
            RotateControl djbh = (RotateControl)el["djbh"], bar = (RotateControl)el["tmyuewm_djbh"];
            // Selection is set directly through IsCtrlKey. djbh is moved to 100 so the alignment
            // commands have something to change.
            djbh.IsCtrlKey = bar.IsCtrlKey = true;
            el["djbh"].Left = 100;
            xp.ToTop();
            Assert.Equal((20, 20), (djbh.Top, bar.Top));
            xp.ToDown();
            Assert.Equal((70, 20), (djbh.Top, bar.Top));
            xp.ToRight();
            Assert.Equal((120, 20), (djbh.Left, bar.Left));
            xp.ToLeft();
            Assert.Equal((20, 20), (djbh.Left, bar.Left));
            // kehu isn't selected, so none of the four commands moves it from 240.
            Assert.Equal(240, el["kehu"].Left);
        }

        [Fact]
        public void BiaoGe_takes_dropped_columns_reorders_dragged_ones_and_keeps_one_height()
        {
            var bg = Load(new BiaoGe(), "T1", "C2", "spbh", "spmch", "sl", "spgg", "beizhu");
            var el = Elements(bg);
            string Order() => string.Join(",", Elements(bg).Values.OrderBy(c => c.Left).Select(c => c.Name));
            Assert.Equal("spbh,spmch,sl", Order());
            // All columns share one row at top 15, and only the three plan columns are placed.
            Assert.All(el.Values, c => Assert.Equal(15, c.Top));

            Drag(el["spbh"], 330, 0); // its left edge lands inside spmch
            Assert.Equal("spmch,spbh,sl", Order());
            // The dragged column goes after the column its left edge lands in, and the row is
            // repacked: spmch 170 to 470, spbh 470 to 620, then sl.
            Assert.Equal(new[] { 170, 470, 620 }, new[] { "spmch", "spbh", "sl" }.Select(n => el[n].Left));

            DragHandle(Handle(el["sl"], "lbl", 5), 0, 10);
            // Resizing one column's height gives every column the new height, 30 + 10 = 40.
            Assert.All(el.Values, c => Assert.Equal(40, c.Height));

            Drop(bg, bg.PnlList.Controls["spgg"], 800, 20);
            var spgg = Elements(bg)["spgg"];
            // Dropped past the last column, spgg goes at the end of the row, at 720, with the
            // shared height.
            Assert.Equal((720, 40), (spgg.Left, spgg.Height));
            // A column dropped between two keeps its slot when another column is dragged.
            Drop(bg, bg.PnlList.Controls["beizhu"], 500, 20);
            Assert.Equal("spmch,spbh,beizhu,sl,spgg", Order());
            Drag(el["spmch"], 5, 0);
            Assert.Equal("spmch,spbh,beizhu,sl,spgg", Order());
        }

        [Fact]
        public void A_click_selects_the_block_and_its_handles_resize_and_recentre_it()
        {
            var xp = Load(new XiaoPiao(), "T1", "C3", "beizhu");
            var other = Load(new HDBiaoGe(), "T3", "C1", "spbh");
            other.Tag = 300;
            other.SetBeCenter();
            Raise(xp, "Click", EventArgs.Empty);
            // A click on a block shows its own handles and field list and hides the other block's
            // handles.
            Assert.Equal((true, false, true), (Handle(xp, "Lbl", 0).Visible, Handle(other, "Lbl", 0).Visible, xp.PnlList.Visible));
            DragHandle(Handle(xp, "Lbl", 3), 100, 0);
            // Handle 3 widens the block by 100, from 827 to 927, and the block is centred again in
            // the host.
            Assert.Equal((927, (host.Width - 927) / 2), (xp.Width, xp.Left));
            DragHandle(Handle(xp, "Lbl", 5), 0, -150);
            // Handle 5 takes 150 off the height, from 200 to 50.
            Assert.Equal(50, xp.Height);
            // The handles on the top and left edges keep the opposite edges where they were.
            DragHandle(Handle(xp, "Lbl", 0), 10, 5);
            DragHandle(Handle(xp, "Lbl", 1), 0, 5);
            DragHandle(Handle(xp, "Lbl", 2), 0, 5);
            DragHandle(Handle(xp, "Lbl", 7), 17, 0);
            // Handle 0 takes 10 off the width and 5 off the height, handles 1 and 2 take 5 each
            // off the height, and handle 7 takes 17 off the width. That gives 927 − 10 − 17 = 900
            // by 50 − 5 − 5 − 5 = 35.
            Assert.Equal((900, 35), (xp.Width, xp.Height));
        }
    }

    static class TypeExt
    {
        public static IEnumerable<Type> BaseTypeChain(this Type t)
        {
            // Yields the type itself first, then each base type up to object.
            for (; t != null; t = t.BaseType) yield return t;
        }
    }
}
