/*
 * Turns a read-only multiline text box into a line element, one pixel high at first, that can be
 * moved and resized on a drawing surface. Dragging the element moves it inside its parent and
 * reports each step through MouseMoved, MouseDowned and MouseUped, while Ctrl+click toggles
 * IsCtrlKey so several elements can be selected together. Create adds eight small Label handles to
 * the same parent; they are hidden during a drag and placed around the element again by
 * MoveHandles afterwards. Dragging a handle resizes the element through SetBounds and raises
 * HeightChanged. Arrow keys move the element, or resize it with Ctrl, one pixel at a time, and
 * Delete raises the Delete event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace AllCanPaint
{
    class LabelRotate : TextBox, RotateControl
    {
        #region 정의

        /// <summary>
        /// Window messages after whose default handling WndProc draws the corner marks on top of
        /// the native painting.
        /// </summary>
        const int WM_PAINT = 0x0F;
        const int WM_NCPAINT = 0x85;

        /// <summary>
        /// Fill colour of the eight resize handles.
        /// </summary>
        Color boxColor = Color.White;
        /// <summary>
        /// Smallest width or height, in pixels, that a handle drag can leave; keyboard resizing
        /// stops at 1 instead.
        /// </summary>
        const int MinSize = 2;
        /// <summary>
        /// Side length of each square handle, and the margin MoveHandles adds around the element
        /// when it places them.
        /// </summary>
        const int BoxSize = 7;
        /// <summary>
        /// Resize handles are indexed clockwise from the top-left corner: 0 top-left, 1 top, 2
        /// top-right, 3 right, 4 bottom-right, 5 bottom, 6 bottom-left, 7 left. The index is stored
        /// in TabIndex so handle_MouseMove can tell which edge is being dragged.
        /// </summary>
        Label[] lbl = new Label[8];
        /// <summary>
        /// One cursor per handle index, matching the direction that handle resizes: diagonal for
        /// the corners, vertical for top and bottom, horizontal for the sides.
        /// </summary>
        Cursor[] arrArrow = {Cursors.SizeNWSE, 
                                      Cursors.SizeNS,
                                      Cursors.SizeNESW, 
                                      Cursors.SizeWE, 
                                      Cursors.SizeNWSE, 
                                      Cursors.SizeNS, 
                                      Cursors.SizeNESW, 
                                      Cursors.SizeWE, 
                                 };
        #endregion
        #region delegat 추가

        //Delete 입력후 delete 처리
        public event Action<object, int, int> MouseMoved;
        /// <summary>
        /// Raised on a mouse press without Ctrl, before the sibling selections are cleared.
        /// </summary>
        public event Action<object> MouseDowned;
        /// <summary>
        /// Raised when a drag ends without Ctrl held, and after every one-pixel arrow-key move.
        /// </summary>
        public event Action<object> MouseUped;
        public event Action<object> Delete;
        /// <summary>
        /// Raised with the new height on every handle-drag step, not only at release.
        /// </summary>
        public event Action<int> HeightChanged;

        /// <summary>
        /// Selection flag toggled by Ctrl+left-click; while it is false, a plain press clears it on
        /// every RotateControl sibling.
        /// </summary>
        public bool IsCtrlKey { get; set; }
        public bool IsRotate { get; set; }

        #endregion

        #region 초기화
        public LabelRotate()
        {
            for (int i = 0; i < 8; i++)
            {
                // The handles are built here but join the parent only in Create, because Parent is
                // still unset while the constructor runs.
                lbl[i] = new Label()
                {
                    TabIndex = i,
                    FlatStyle = FlatStyle.Flat,
                    BorderStyle = BorderStyle.FixedSingle,
                    BackColor = boxColor,
                    Cursor = arrArrow[i],
                    Text = ""
                };

                lbl[i].BringToFront();

                // All eight handles share the same three handlers, and the sender's TabIndex
                // selects the edge.
                lbl[i].MouseDown += new MouseEventHandler(handle_MouseDown);
                lbl[i].MouseMove += new MouseEventHandler(handle_MouseMove);
                lbl[i].MouseUp += new MouseEventHandler(handle_MouseUp);

            }

            // With Multiline on and AutoSize off, Height can go down to one pixel instead of being
            // sized to the font; the black background makes that thin strip appear as a line.
            this.AutoSize = false;
            this.Multiline = true;
            this.ReadOnly = true;
            this.Height = 1;
            this.BackColor = System.Drawing.Color.Black;

            this.MouseDown += new MouseEventHandler(Control_MouseDown);
            this.MouseMove += new MouseEventHandler(Control_MouseMove);
            this.MouseUp += new MouseEventHandler(Control_MouseUp);

            this.Click += new EventHandler(LabelRotate_Click);
            this.KeyDown += new KeyEventHandler(LabelRotate_KeyDown);

            // Paints the element once right away, using a Graphics for its own window.
            using (Graphics graphics = this.CreateGraphics())
                this.InvokePaint(this, new PaintEventArgs(graphics, this.ClientRectangle));

        }

        #endregion

        #region Normal Control

        protected override void WndProc(ref Message m)
        {
            // Default painting runs first so that the corner marks land on top of it.
            base.WndProc(ref m);

            if (m.Msg == WM_PAINT
                || m.Msg == WM_NCPAINT)
            {
                using (Graphics graphics = Graphics.FromHwnd(this.Handle))
                {
                    // Each corner gets an L-shaped mark with 5-pixel arms; for a 50×20 element the
                    // top-right mark runs from (44,0) to (49,0) and then down to (49,5).
                    int size = 5;
                    Pen blackPen = new Pen(Brushes.Black, 1);

                    graphics.DrawLine(blackPen, 0, 0, 0, size);
                    graphics.DrawLine(blackPen, 0, 0, size, 0);
                    graphics.DrawLine(blackPen, 0, Height - 1 - size, 0, Height - 1);
                    graphics.DrawLine(blackPen, 0, Height - 1, size, Height - 1);
                    graphics.DrawLine(blackPen, Width - 1 - size, 0, Width - 1, 0);
                    graphics.DrawLine(blackPen, Width - 1, 0, Width - 1, size);
                    graphics.DrawLine(blackPen, Width - 1, Height - 1 - size, Width - 1, Height - 1);
                    graphics.DrawLine(blackPen, Width - 1 - size, Height - 1, Width - 1, Height - 1);
                    blackPen.Dispose();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {

            base.OnPaint(e);
        }

        void LabelRotate_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+arrow resizes by one pixel with the top-left corner fixed: Up and Down change
            // the height, Left and Right change the width, and neither drops below 1.
            if (e.Control && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
            {
                var leftValue = this.Left;
                var widthValue = this.Width;
                var topValue = this.Top;
                var heightValue = this.Height;

                if (e.KeyCode == Keys.Up) heightValue--;
                if (e.KeyCode == Keys.Down) heightValue++;
                if (e.KeyCode == Keys.Left) widthValue--;
                if (e.KeyCode == Keys.Right) widthValue++;

                widthValue = widthValue < 1 ? 1 : widthValue;
                heightValue = heightValue < 1 ? 1 : heightValue;

                this.SetBounds(leftValue, topValue, widthValue, heightValue);
                // Handles follow the new size, and the early return stops the plain-arrow move
                // below from also running.
                MoveHandles();
                return;
            }

            // Each arrow press moves one pixel and is reported as a move followed by a mouse-up, so
            // listeners treat it the same way as a finished drag.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up || e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)
            {
                int xAmount = 0;
                int yAmount = 0;

                if (e.KeyCode == Keys.Left) { Left -= 1; xAmount = -1; }
                if (e.KeyCode == Keys.Up) { Top -= 1; yAmount = -1; }
                if (e.KeyCode == Keys.Right) { Left += 1; xAmount = 1; }
                if (e.KeyCode == Keys.Down) { Top += 1; yAmount = 1; }

                MoveHandles();

                MouseMoved(sender, xAmount, yAmount);
                MouseUped(sender);

                // Snaps the element back inside the parent if the step pushed it past an edge; the
                // Visible = true that follows undoes the hiding ControlLocality does.
                ControlLocality();

                this.Visible = true;
            }

            // Delete only notifies listeners; this method removes nothing itself.
            if (e.KeyCode == Keys.Delete)
            {
                if (Delete != null) Delete(this);
            }
        }

        void LabelRotate_Click(object sender, EventArgs e)
        {
        }
        #endregion

        #region 좌표 이동시 처리

        public void Control_MouseDown(object sender, MouseEventArgs e)
        {
            isMouseDown = true;
            // Press point in the element's own coordinates; Control_MouseMove measures drag
            // offsets from it.
            oPointClicked = new Point(e.X, e.Y);

            // Ctrl+left-click only toggles this element's selection, skipping MouseDowned and the
            // clearing of sibling selections.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control)
            {
                IsCtrlKey = !IsCtrlKey;
            }
            else
            {
                MouseDowned(sender);

                //다른 컨트롤의 Ctrl상태를 여기서 제거한다...
                if (!IsCtrlKey)
                {
                    // Clears the Ctrl selection on every sibling RotateControl and hides every
                    // Label in the parent whose text is blank, which covers the resize handles of
                    // these elements.
                    for (int i = 0; i < this.Parent.Controls.Count; i++)
                    {
                        if (this.Parent.Controls[i] is RotateControl)
                            ((RotateControl)this.Parent.Controls[i]).IsCtrlKey = false;

                        if (this.Parent.Controls[i].Text.Trim().Length == 0 && this.Parent.Controls[i] is Label)
                            this.Parent.Controls[i].Visible = false;
                    }
                }
            }

            // Own handles stay hidden for the whole drag; Control_MouseUp places them again and
            // shows them.
            HideHandles();
        }

        public void Control_MouseUp(object sender, MouseEventArgs e)
        {
            isMouseDown = false;

            MoveHandles();

            // Handles come back unless Ctrl is held while the selection flag is off, which is the
            // case after a Ctrl-click deselects the element.
            if (Control.ModifierKeys != Keys.Control || IsCtrlKey)
                ShowHandles();

            // With Ctrl held, the press only changed the selection, so listeners get no mouse-up.
            if (Control.ModifierKeys != Keys.Control)
                MouseUped(sender);

            this.Visible = true;
        }

        /// <summary>
        /// Moves the element by the offset, clamped to the parent's client area. With a
        /// 400-pixel-wide client, width 50 and Left 340, an offset of +20 gives 360 + 50 = 410 &gt;
        /// 400, so Left becomes 350; an offset of -400 gives Left 0.
        /// </summary>
        public void LocationMove(int xOffset, int yOffset)
        {
            int Xv = this.Left + xOffset;
            int Yv = this.Top + yOffset;
            int Sx = this.Width;
            int Sy = this.Height;

            Xv = Xv < 0 ? 0 : (Xv + Sx) > this.Parent.ClientRectangle.Width ? this.Parent.ClientRectangle.Width - Sx : Xv;
            Yv = Yv < 0 ? 0 : (Yv + Sy) > this.Parent.ClientRectangle.Height ? this.Parent.ClientRectangle.Height - Sy : Yv;

            this.Left = Xv;
            this.Top = Yv;
        }

        /// <summary>
        /// Paired with LocationUp: this hides the handles, and LocationUp places them again and
        /// shows them.
        /// </summary>
        public void LocationDown()
        {
            HideHandles();
        }

        public void LocationUp()
        {
            MoveHandles();
            ShowHandles();
        }

        bool isMouseDown;
        Point oPointClicked;

        public void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // e is measured from the element's current position, which already followed
                // earlier moves, so the offset is only the movement since the last event, not
                // since the press.
                int xOffset = e.X - oPointClicked.X;
                int yOffset = e.Y - oPointClicked.Y;

                LocationMove(xOffset, yOffset);
                ControlLocality();
                // Listeners receive the raw step offset, even when LocationMove clamped the actual
                // move.
                MouseMoved(sender, e.X - oPointClicked.X, e.Y - oPointClicked.Y);
            }
        }

        /// <summary>
        /// Checks against the parent's outer Width and Height rather than its client area; any edge
        /// out of range hides the element and snaps it back inside. A later Visible = true, at
        /// mouse-up or after a key move, shows it again.
        /// </summary>
        private void ControlLocality()
        {
            if (this.Location.X < 0) { this.Visible = false; this.Left = 0; }
            if (this.Location.Y < 0) { this.Visible = false; this.Top = 0; }
            if (this.Location.X + this.Width > this.Parent.Width) { this.Visible = false; this.Left = this.Parent.Width - this.Width; }
            if (this.Location.Y + this.Height > this.Parent.Height) { this.Visible = false; this.Top = this.Parent.Height - this.Height; }
        }
        #endregion

        #region handless

        /// <summary>
        /// Needs Parent to be set. Puts the eight handles into the same container on top of its
        /// other controls, sizes them around the element, and leaves them hidden until the element
        /// is clicked.
        /// </summary>
        public void Create()
        {
            for (int i = 0; i < 8; i++)
            {
                this.Parent.Controls.Add(lbl[i]);
                lbl[i].BringToFront();
            }

            MoveHandles();
            HideHandles();
        }

        /// <summary>
        /// Resize state: dragging is true between a handle's press and release, and startL, startT,
        /// startW and startH keep the bounds at the press so every step is computed from them
        /// rather than from the changing current bounds.
        /// </summary>
        bool dragging;
        int startL;
        int startT;
        int startW;
        int startH;

        void handle_MouseDown(object sender, MouseEventArgs e)
        {
            dragging = true;

            startL = this.Left;
            startT = this.Top;
            startW = this.Width;
            startH = this.Height;

            HideHandles();
        }

        void handle_MouseMove(object sender, MouseEventArgs e)
        {
            int x = this.Left;
            int y = this.Top;
            int w = this.Width;
            int h = this.Height;

            if (dragging)
            {
                // e.X and e.Y are relative to the handle, so they act as the drag distance. Top
                // and left edges move the origin and stop at MinSize before the opposite edge;
                // right and bottom edges change only the size, which stays above MinSize. Width
                // and height for the moved edges are read from the new x and y, so the opposite
                // edge stays where it was at the press.
                switch (((Label)sender).TabIndex)
                {
                    case 0:
                        // With startL 100, startW 50 and MinSize 2, e.X = 10 gives x = 110 and w =
                        // 40; e.X = 60 would reach 160, so x stops at 148 and w is 2.
                        x = startL + e.X < startL + startW - MinSize ? startL + e.X : startL + startW - MinSize;
                        y = startT + e.Y < startT + startH - MinSize ? startT + e.Y : startT + startH - MinSize;
                        w = startL + startW - x;
                        h = startT + startH - y;
                        break;
                    case 1:
                        y = startT + e.Y < startT + startH - MinSize ? startT + e.Y : startT + startH - MinSize;
                        h = startT + startH - y;
                        break;
                    case 2:
                        w = (startW + e.X) > MinSize ? startW + e.X : MinSize;
                        y = startT + e.Y < startT + startH - MinSize ? startT + e.Y : startT + startH - MinSize;
                        h = startT + startH - y;
                        break;
                    case 3:
                        w = (startW + e.X) > MinSize ? startW + e.X : MinSize;
                        break;
                    case 4:
                        w = (startW + e.X) > MinSize ? startW + e.X : MinSize;
                        h = (startH + e.Y) > MinSize ? startH + e.Y : MinSize;
                        break;
                    case 5:
                        h = (startH + e.Y) > MinSize ? startH + e.Y : MinSize;
                        break;
                    case 6:
                        x = startL + e.X < startL + startW - MinSize ? startL + e.X : startL + startW - MinSize;
                        w = startL + startW - x;
                        h = (startH + e.Y) > MinSize ? startH + e.Y : MinSize;
                        break;
                    case 7:
                        x = startL + e.X < startL + startW - MinSize ? startL + e.X : startL + startW - MinSize;
                        w = startL + startW - x;
                        break;
                }

                x = x < 0 ? 0 : x;
                y = y < 0 ? 0 : y;
               
                this.SetBounds(x, y, w, h);

                if (HeightChanged != null)
                    HeightChanged(h);
            }
        }

        /// <summary>
        /// Handles were hidden at the press and did not move during the drag, so they are placed
        /// around the new bounds only here.
        /// </summary>
        void handle_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
            MoveHandles();
            ShowHandles();
        }

        public void HideHandles()
        {
            for (int i = 0; i < 8; i++)
                lbl[i].Visible = false;
        }

        /// <summary>
        /// Lays the handles on a frame BoxSize larger than the element, inset by 3, so each 7-pixel
        /// square straddles an edge. For Left 100 and Width 50, x = 93 and w = 57, so the columns
        /// start at 96, 121 (93 + 57/2) and 147, covering 96–103, 121–128 and 147–154 around the
        /// element's 100–150 span.
        /// </summary>
        public void MoveHandles()
        {
            int x = this.Left - BoxSize;

            int y = this.Top - BoxSize;
            int w = this.Width + BoxSize;
            int h = this.Height + BoxSize;

            int NAME_POINT_SIZE = 3;
            int[] boxXPos = new int[8]{x + NAME_POINT_SIZE,
                                                      x + w / 2,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w / 2,
                                                      x + NAME_POINT_SIZE,
                                                      x + NAME_POINT_SIZE
                                                      };

            int[] boxYPos = new int[8]{y + NAME_POINT_SIZE,
                                                      y + NAME_POINT_SIZE, 
                                                      y + NAME_POINT_SIZE,
                                                      y + h / 2,
                                                      y + h - NAME_POINT_SIZE,
                                                      y + h - NAME_POINT_SIZE,
                                                      y + h - NAME_POINT_SIZE,
                                                      y + h / 2
                                                      };

            for (int i = 0; i < 8; i++)
            {
                lbl[i].SetBounds(boxXPos[i], boxYPos[i], BoxSize, BoxSize);
            }
        }

        /// <summary>
        /// Takes the handles out of the parent and disposes them; Parent must still be set.
        /// </summary>
        public void DeleteHandles()
        {
            for (int i = 0; i < 8; i++)
            {
                this.Parent.Controls.Remove(lbl[i]);
                lbl[i].Dispose();
            }
        }

        public void ShowHandles()
        {
            if (this != null)
            {
                for (int i = 0; i < 8; i++)
                    lbl[i].Visible = true;
            }
        }
        #endregion
    }
}
