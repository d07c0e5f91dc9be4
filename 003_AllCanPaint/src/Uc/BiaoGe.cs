/*
 * A WinForms design surface that lays out one row of table columns, each a TextBoxRotate placed
 * side by side at Top 15. Columns come either from a DataTable through Init, or from CheckBoxes
 * dragged onto the control. Dragging one column also moves every other column flagged IsCtrlKey,
 * through the MouseDowned and MouseMoved handlers. On release, Control_MouseUped snaps the row
 * back to Top 15, and BLocationChanged turns the drop position into a new TabIndex order and packs
 * the columns edge to edge. controlList and each column's TabIndex carry the column order that
 * these methods share.
 */
namespace AllCanPaint.Uc
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Columns are tracked both as child controls and in controlList, which is inherited from
    /// BaseControl. Init() rebuilds Controls from controlList, so that list must hold every column
    /// in use.
    /// </summary>
    internal class BiaoGe : BaseControl
    {
        /// <summary>
        /// Designer container. Nothing in this class assigns it, so Dispose only releases it if
        /// some other code sets it.
        /// </summary>
        private IContainer components = null;

        public BiaoGe()
        {
            this.InitializeComponent();
            this.ucName = "普通表格";
        }
        /// <summary>
        /// Raised by a column's HeightChanged. The method sorts controlList by Left, leaves the
        /// leftmost column where it is and butts each later column against the right edge of the
        /// one before it. For example, a first column at Left 10 with Width 100 puts the next
        /// column at Left 110. Every column, the first included, gets the new height.
        /// </summary>
        private void ColumnHeightChanged(int height)
        {
            this.controlList.Sort(delegate(Control a, Control b)
            {
                return a.Left - b.Left;
            });
            int nextLeft = 0;
            foreach (Control control in this.controlList)
            {
                if (nextLeft == 0)
                {
                    nextLeft = control.Left + control.Width;
                }
                else
                {
                    control.Left = nextLeft;
                    nextLeft += control.Width;
                }
                control.Height = height;
            }
        }
        /// <summary>
        /// Called on mouse-up to reorder the columns. It finds the first unselected column, in tab
        /// order, whose span covers the left edge of the first selected column. It then moves the
        /// whole selected group to that column's index, pushes displaced columns aside, re-packs
        /// the columns by the new order and renumbers TabIndex from 0.
        /// </summary>
        private void BLocationChanged()
        {
            List<Control> columns = new List<Control>();
            for (int i = 0; i < this.Controls.Count; i++)
            {
                // Only TextBox children count as columns. Each one is later cast to RotateControl,
                // so every TextBox child must be one.
                if (this.Controls[i] is TextBox)
                {
                    columns.Add(this.Controls[i]);
                }
            }
            columns = (from d in columns
                    orderby d.TabIndex
                    select d).ToList();
            // Control_MouseUped sets IsCtrlKey on the sender before calling this method, so at
            // least one selected column exists when the loop below reads firstSelected.
            Control firstSelected = (from d in columns
                               where ((RotateControl)d).IsCtrlKey
                               select d).FirstOrDefault();
            // The sign of indexShift gives the direction of the move. A positive indexShift means
            // the group moved left, to a lower index.
            int indexShift = 0;
            // Starts at int.MaxValue so the first real distance replaces it. It is only read when
            // indexShift is non-zero, and by then at least one distance has been taken.
            int minDistance = int.MaxValue;
            List<Control> selected = (from d in columns
                                   where ((RotateControl)d).IsCtrlKey
                                   select d).ToList();
            for (int j = 0; j < columns.Count; j++)
            {
                // The comparisons are strict, so a selected edge that sits exactly on a
                // neighbour's boundary matches nothing, and the order stays unchanged.
                if ((columns[j].Left < firstSelected.Left) && (columns[j].Right > firstSelected.Left) && !((RotateControl)columns[j]).IsCtrlKey)
                {
                    indexShift = firstSelected.TabIndex - columns[j].TabIndex;
                    foreach (Control selectedColumn in selected)
                    {
                        // minDistance is the smallest index distance between any selected control and the
                        // target. The whole group shifts by this much, which keeps its internal
                        // order.
                        int distance = Math.Abs(selectedColumn.TabIndex - columns[j].TabIndex);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                        }
                    }
                    break;
                }
            }
            // Example with tabs 0 to 3, where column 3 is selected and dropped over column 1.
            // indexShift and minDistance are both 2, so the selected column becomes 1. The old
            // column 1 collides and steps up to 2, tying with the old column 2.
            if (indexShift != 0)
            {
                foreach (Control column in selected)
                {
                    if (indexShift > 0)
                    {
                        column.TabIndex -= minDistance;
                    }
                    else
                    {
                        column.TabIndex += minDistance;
                    }
                }
                foreach (Control column in from d in columns
                                             where !((RotateControl)d).IsCtrlKey
                                             select d)
                {
                    // An unselected column steps away from the group, in the direction opposite to
                    // the move, until no selected column shares its index. Ties between unselected
                    // columns can remain after this loop.
                    while (selected.Any(delegate(Control d)
                    {
                        return d.TabIndex == column.TabIndex;
                    }))
                    {
                        if (indexShift > 0)
                        {
                            column.TabIndex++;
                        }
                        else
                        {
                            column.TabIndex--;
                        }
                    }
                }
            }
            // OrderBy is stable, so tied indices keep their earlier tab order from columns. In the
            // example above, the order becomes old 0, the selected column, old 1, old 2. The first
            // column in that order keeps its Left, and the rest are packed to its right.
            int nextLeft = 0;
            foreach (Control column in (from d in columns
                                          orderby d.TabIndex
                                          select d))
            {
                if (nextLeft == 0)
                {
                    nextLeft = column.Left + column.Width;
                }
                else
                {
                    column.Left = nextLeft;
                    nextLeft += column.Width;
                }
                column.SetBounds(column.Left, column.Top, column.Width, column.Height);
            }
            // Renumbering from 0 removes the ties and gaps that the shifting left behind.
            int tabIndex = 0;
            foreach (Control column in from d in columns
                                         orderby d.TabIndex
                                         select d)
            {
                column.TabIndex = tabIndex++;
            }
        }

        /// <summary>
        /// Builds plain TextBoxModel entries in ListObj from the same row layout that Init reads,
        /// without creating any controls. Unlike Init, it keeps the row's y value as Top.
        /// </summary>
        public void InitNoControl(DataTable dt)
        {
            ListObj = new List<object>();
            foreach (DataRow ro in dt.Rows)
            {
                TextBoxModel model = new TextBoxModel
                {
                    Text = ro["Txt"].ToString().Trim(),
                    Width = int.Parse(ro["w"].ToString().Trim()),
                    Height = int.Parse(ro["h"].ToString().Trim()),
                    Left = int.Parse(ro["x"].ToString().Trim()),
                    Top = int.Parse(ro["y"].ToString().Trim())
                };
                // int.Parse, float.Parse and bool.Parse throw on blank or malformed cells. Bold
                // must hold a value that bool.Parse accepts, such as True or False.
                Font font = new Font(ro["fontfamily"].ToString().Trim(), float.Parse(ro["fontsize"].ToString().Trim()), bool.Parse(ro["Bold"].ToString()) ? FontStyle.Bold : FontStyle.Regular);
                model.Font = font;
                string str = ro["BorderStyle"].ToString().Trim();
                // A blank BorderStyle cell falls back to FixedSingle. Any other text must name a
                // BorderStyle member, or Enum.Parse throws.
                model.BorderStyle = (BorderStyle)(Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(str) ? "FixedSingle" : str));
                ListObj.Add(model);
            }
        }
        /// <summary>
        /// Creates one column per row and gives out TabIndex in row order. New columns are appended
        /// to controlList, and all existing child controls are cleared first.
        /// </summary>
        public void Init(DataTable dt)
        {
            base.Init();
            this.Controls.Clear();
            int tabIndex = 0;
            foreach (DataRow row in dt.Rows)
            {
                // The row's x value sets Left, but Top is fixed at 15, so every column sits on the
                // same row whatever the y cell holds.
                TextBoxRotate textBox = new TextBoxRotate
                {
                    Name = row["Txt"].ToString().Trim(),
                    Text = row["Txt"].ToString().Trim(),
                    TabIndex = tabIndex,
                    Width = int.Parse(row["w"].ToString().Trim()),
                    Height = int.Parse(row["h"].ToString().Trim()),
                    Location = new Point(int.Parse(row["x"].ToString().Trim()), 15),
                    Multiline = true,
                    Cursor = Cursors.SizeAll
                };
                Font font = new Font(row["fontfamily"].ToString().Trim(), float.Parse(row["fontsize"].ToString().Trim()), bool.Parse(row["Bold"].ToString()) ? FontStyle.Bold : FontStyle.Regular);
                textBox.Font = font;
                // Tag keeps the font family name. txt_DoubleClick reads it from there to seed
                // FontForm.
                textBox.Tag = row["fontfamily"].ToString().Trim();
                string str = row["BorderStyle"].ToString().Trim();
                textBox.BorderStyle = (BorderStyle)(Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(str) ? "FixedSingle" : str));
                this.Controls.Add(textBox);
                textBox.Create();
                textBox.ContextMenuStrip = this.deleteStrip;
                textBox.Delete+=new Action<object>(this.DeleteWord);
                textBox.DoubleClick += new EventHandler(this.txt_DoubleClick);
                textBox.MouseMoved += new Action<object, int, int>(this.Control_MouseMoved);
                textBox.MouseDowned += new Action<object>(this.Control_MouseDowned);
                textBox.MouseUped += new Action<object>(this.Control_MouseUped);
                textBox.HeightChanged += new Action<int>(this.ColumnHeightChanged);
                this.controlList.Add(textBox);
                tabIndex++;
            }
            // Ticks each CheckBox in PnlList whose text matches a column name and unticks the
            // rest. The drop handler relies on this to refuse a field that is already present.
            List<string> names = (from d in this.controlList
                                 select d.Name).ToList();
            foreach (Control control in this.PnlList.Controls)
            {
                if (control is CheckBox)
                {
                    ((CheckBox)control).Checked = names.Contains(control.Text);
                }
            }
            this.SetBeCenter();
        }

        /// <summary>
        /// Re-adds every column in controlList as a child control and calls Create on each one
        /// again, after clearing Controls.
        /// </summary>
        public void Init()
        {
            this.Controls.Clear();
            base.Init();
            foreach (Control control in this.controlList)
            {
                this.Controls.Add(control);
                ((RotateControl)control).Create();
            }
        }
        /// <summary>
        /// Runs when a column is released. It marks the released column as selected so it moves
        /// with the group.
        /// </summary>
        private void Control_MouseUped(object sender)
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is RotateControl)
                {
                    // Vertical drag offsets are discarded: every column snaps back to the row at
                    // Top 15 before the order is recomputed.
                    this.Controls[i].Top = 15;
                }
            }
            ((RotateControl)sender).IsCtrlKey = true;
            this.BLocationChanged();
            ((RotateControl)sender).LocationUp();
            for (int j = 0; j < this.Controls.Count; j++)
            {
                if (this.Controls[j] is RotateControl)
                {
                    ((RotateControl)this.Controls[j]).MoveHandles();
                    // The sender was already handled by the LocationUp call above. Only the other
                    // selected columns get their own LocationUp here, while every column refreshes
                    // its handles.
                    if (!this.Controls[j].Equals(sender) && ((RotateControl)this.Controls[j]).IsCtrlKey)
                    {
                        ((RotateControl)this.Controls[j]).LocationUp();
                    }
                }
            }
        }
        /// <summary>
        /// Starts a group drag: each other selected column gets LocationDown, so it can follow the
        /// sender's later offsets.
        /// </summary>
        private void Control_MouseDowned(object sender)
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if ((this.Controls[i] is RotateControl) && (((RotateControl)this.Controls[i]).IsCtrlKey && !this.Controls[i].Equals(sender)))
                {
                    ((RotateControl)this.Controls[i]).LocationDown();
                }
            }
        }
        /// <summary>
        /// Passes the dragged column's x and y offsets on to every other selected column, so the
        /// group moves as one.
        /// </summary>
        private void Control_MouseMoved(object sender, int xOffset, int yOffset)
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if ((this.Controls[i] is RotateControl) && (((RotateControl)this.Controls[i]).IsCtrlKey && !this.Controls[i].Equals(sender)))
                {
                    ((RotateControl)this.Controls[i]).LocationMove(xOffset, yOffset);
                }
            }
        }
        private void txt_DoubleClick(object sender, EventArgs e)
        {
            TextBox box = sender as TextBox;
            // The font family comes from Tag rather than Font.Name, so Tag must be set on every
            // column, as both Init and the drop handler do.
            FontForm form = new FontForm(box.Font.Size.ToString().Trim(), box.Tag.ToString().Trim(), box.Font.Bold, box.BorderStyle);
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                Font font;
                // isCu chooses Bold, otherwise Regular. float.Parse throws if FontForm returns a
                // size it cannot parse.
                if (form.isCu)
                {
                    font = new Font(form.fontfamily, float.Parse(form.fontsize), FontStyle.Bold);
                }
                else
                {
                    font = new Font(form.fontfamily, float.Parse(form.fontsize), FontStyle.Regular);
                }
                box.Font = font;
                box.Tag = form.fontfamily;
                box.BorderStyle = form.BorderStyle;
            }
            form.Dispose();
        }

        /// <summary>
        /// Accepts only drags that DragEnter has flagged and whose data is a CheckBox. The ticked
        /// state of the box marks a field as already placed.
        /// </summary>
        private void BiaoGe_DragDrop(object sender, DragEventArgs e)
        {
            if (this.bMouseDown)
            {
                object data = e.Data.GetData(typeof(CheckBox));
                if (data != null)
                {
                    CheckBox box = (CheckBox)data;
                    // A second drop of the same field shows a message box and adds nothing, and
                    // the flag is cleared before returning.
                    if (box.Checked)
                    {
                        this.bMouseDown = false;
                        MessageBox.Show("不能重复添加字段");
                        return;
                    }
                    box.Checked = true;
                    // e.X is in screen coordinates. Subtracting this control's screen X turns it
                    // into a client X, so the new column appears under the cursor.
                    Rectangle rectangle = base.Parent.RectangleToScreen(this.Bounds);
                    Point pLocation = new Point(e.X - rectangle.X, 15);
                    // New columns match the height of the first existing column, or 30 when the
                    // row is empty, so the row stays even.
                    int height = (this.controlList.Count > 0) ? this.controlList.First().Height : 30;
                    TextBoxRotate control = new TextBoxRotate
                    {
                        Name = box.Text,
                        Text = box.Text,
                        TabIndex = List.Count + 1,
                        Width = 100,
                        Height = height,
                        Location = pLocation,
                        Multiline = true,
                        Tag = "宋体",
                        BorderStyle = BorderStyle.FixedSingle,
                        Cursor = Cursors.SizeAll
                    };
                    base.Controls.Add(control);
                    control.Create();
                    control.Delete += new Action<object>(this.DeleteWord);
                    control.ContextMenuStrip = this.deleteStrip;
                    control.DoubleClick += new EventHandler(this.txt_DoubleClick);
                    control.MouseMoved += new Action<object, int, int>(this.Control_MouseMoved);
                    control.MouseDowned += new Action<object>(this.Control_MouseDowned);
                    control.MouseUped += new Action<object>(this.Control_MouseUped);
                    control.HeightChanged += new Action<int>(this.ColumnHeightChanged);
                    this.controlList.Add(control);
                    // Re-packs the columns by Left, so the new column slots in beside its
                    // neighbours instead of keeping its raw drop X, and renumbers the order to
                    // match, so later drags keep it in that slot.
                    this.ColumnHeightChanged(height);
                    for (int k = 0; k < this.controlList.Count; k++)
                    {
                        this.controlList[k].TabIndex = k;
                    }
                    // Hides the handles on every column, then LocationUp on the new column, which
                    // leaves it as the active one.
                    this.controlList.ForEach(delegate(Control d)
                    {
                        ((RotateControl)d).HideHandles();
                    });
                    control.LocationUp();
                }
                this.bMouseDown = false;
            }
        }
        /// <summary>
        /// Allows a move effect on any drag that enters, and sets the flag that DragDrop checks.
        /// </summary>
        private void BiaoGe_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
            this.bMouseDown = true;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires DragDrop and DragEnter. For drops to arrive, AllowDrop must be enabled on this
        /// control elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BackColor = SystemColors.Window;
            base.Name = "BiaoGe";
            base.DragDrop += new DragEventHandler(this.BiaoGe_DragDrop);
            base.DragEnter += new DragEventHandler(this.BiaoGe_DragEnter);
            base.ResumeLayout(false);
        }
    }
}
