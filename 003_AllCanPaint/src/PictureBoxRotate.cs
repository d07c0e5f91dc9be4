/*
 * Wraps a bordered picture box as an image element that can be moved and resized, using the same
 * eight-handle scheme as LabelRotate. Dragging moves the element within its parent and reports
 * through MouseMoved, MouseDowned and MouseUped, Ctrl+click toggles IsCtrlKey, and dragging a
 * handle resizes it with a 10-pixel minimum. A picture box does not take keyboard focus, so
 * Create, which needs Parent, adds the handles and also builds a hidden zero-size TextBox in the
 * same parent. Clicking the picture focuses that text box, so its key handler moves or resizes the
 * element and handles Delete.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace AllCanPaint
{
    class PictureBoxRotate : PictureBox, RotateControl
    {
        #region 정의

        Color boxColor = Color.White;

        /// <summary>
        /// Minimum width and height, used both for handle drags and for Ctrl+arrow resizing.
        /// </summary>
        const int MinSize = 10;
        const int BoxSize = 7;
        /// <summary>
        /// Handles are indexed clockwise from the top-left corner (0 top-left, 1 top, 2 top-right,
        /// 3 right, 4 bottom-right, 5 bottom, 6 bottom-left, 7 left); TabIndex carries the index
        /// into handle_MouseMove.
        /// </summary>
        Label[] lbl = new Label[8];
        /// <summary>
        /// Cursor per handle index: diagonal for the corners, vertical for top and bottom,
        /// horizontal for the sides.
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
        /// <summary>
        /// Zero-size focus target that receives the key presses meant for this element; null before
        /// Create and after Delete.
        /// </summary>
        TextBox textbox = null;
        #endregion
        #region delegat 추가

        public event Action<object, int, int> MouseMoved;

        public event Action<object> MouseDowned;

        public event Action<object> MouseUped;

        //Delete key 입력후 처리
        public event Action<object> Delete;

        /// <summary>
        /// Selection flag toggled by Ctrl+left-click and cleared on siblings by a plain press.
        /// </summary>
        public bool IsCtrlKey { get; set; }
        public bool IsRotate { get; set; }
        #endregion

        #region 초기화
        public PictureBoxRotate()
        {
            for (int i = 0; i < 8; i++)
            {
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

                // All handles share these handlers, and the sender's TabIndex tells them apart.
                lbl[i].MouseDown += new MouseEventHandler(handle_MouseDown);
                lbl[i].MouseMove += new MouseEventHandler(handle_MouseMove);
                lbl[i].MouseUp += new MouseEventHandler(handle_MouseUp);
            }

            this.MouseDown += new MouseEventHandler(Control_MouseDown);
            this.MouseMove += new MouseEventHandler(Control_MouseMove);
            this.MouseUp += new MouseEventHandler(Control_MouseUp);

            this.Click += new EventHandler(PictureBoxRotate_Click);
            // The fixed single border keeps the element's outline visible even when it shows no
            // image.
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Runs for key presses on the hidden text box, so sender is that text box rather than this
        /// element, and that is what MouseMoved and MouseUped receive below.
        /// </summary>
        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+arrow resizes one pixel at a time with the top-left corner fixed and never goes
            // below MinSize; at height 10, Ctrl+Up leaves the height at 10.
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

                widthValue = widthValue < MinSize ? MinSize : widthValue;
                heightValue = heightValue < MinSize ? MinSize : heightValue;

                this.SetBounds(leftValue, topValue, widthValue, heightValue);
                MoveHandles();
                return;
            }

            // Plain arrows move the element one pixel and report it as a move followed by a
            // mouse-up, the same as a finished drag.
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

                // Snaps the element back inside the parent if needed, then shows it again.
                ControlLocality();

                this.Visible = true;
            }

            if (e.KeyCode == Keys.Delete)
            {
                // Disposes the hidden text box and clears the field before notifying listeners;
                // the handles stay until DeleteHandles runs.
                if (Parent == null) return;

                this.Parent.Controls.Remove(textbox);
                textbox.Dispose();
                textbox = null;

                if (Delete != null) Delete(this);
            }
        }

        /// <summary>
        /// Moves focus to the hidden text box so that the next key presses reach textBox_KeyDown.
        /// </summary>
        void PictureBoxRotate_Click(object sender, EventArgs e)
        {
            textbox.Focus();
        }
        #endregion

        #region 좌표 이동시 처리

        public void Control_MouseDown(object sender, MouseEventArgs e)
        {
            isMouseDown = true;
            // Press point in the element's own coordinates; drag offsets are measured from it.
            oPointClicked = new Point(e.X, e.Y);

            // Ctrl+left-click only toggles the selection, skipping MouseDowned and the clearing of
            // siblings.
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
                    // Clears the Ctrl selection on every sibling RotateControl and hides
                    // blank-text Labels in the parent, which include the elements' resize handles.
                    for (int i = 0; i < this.Parent.Controls.Count; i++)
                    {
                        if (this.Parent.Controls[i] is RotateControl)
                            ((RotateControl)this.Parent.Controls[i]).IsCtrlKey = false;

                        if (this.Parent.Controls[i].Text.Trim().Length == 0 && this.Parent.Controls[i] is Label)
                            this.Parent.Controls[i].Visible = false;
                    }
                }
            }

            // Handles stay hidden while dragging; mouse-up places them again.
            HideHandles();
        }

        public void Control_MouseUp(object sender, MouseEventArgs e)
        {
            isMouseDown = false;

            MoveHandles();

            // Handles are shown unless Ctrl is held while the selection flag is off.
            if (Control.ModifierKeys != Keys.Control || IsCtrlKey)
                ShowHandles();

            // A press with Ctrl held only changed the selection, so no mouse-up is reported.
            if (Control.ModifierKeys != Keys.Control)
                MouseUped(sender);

            this.Visible = true;
        }

        /// <summary>
        /// Moves the element by the offset, clamped to the parent's client area. With a client
        /// height of 300, height 40 and Top 250, an offset of +20 gives 270 + 40 = 310 &gt; 300, so
        /// Top becomes 260.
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
                // e is relative to the element's current, already moved position, so this is the
                // movement since the previous event, not since the press.
                int xOffset = e.X - oPointClicked.X;
                int yOffset = e.Y - oPointClicked.Y;

                LocationMove(xOffset, yOffset);
                ControlLocality();

                // Listeners get the unclamped offset, even when LocationMove limited the actual
                // move.
                MouseMoved(sender, xOffset, yOffset);
            }
        }

        /// <summary>
        /// Uses the parent's outer size, not its client area; an edge out of range hides the
        /// element and snaps it back until a later Visible = true shows it.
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
        /// Needs Parent to be set. Adds the handles on top in the parent, then creates the hidden
        /// text box in the same parent. Width and Height 0 keep it out of sight while it can still
        /// take focus.
        /// </summary>
        public void Create()
        {
            for (int i = 0; i < 8; i++)
            {
                this.Parent.Controls.Add(lbl[i]);
                lbl[i].BringToFront();
            }

            //키 입력 제어만을 위한 TextBox
            textbox = new TextBox();
            textbox.CreateControl();
            textbox.Parent = Parent;
            textbox.Width = 0;
            textbox.Height = 0;
            textbox.TabStop = true;
            textbox.Tag = "UnInsert";
            textbox.KeyDown += new KeyEventHandler(textBox_KeyDown);

            MoveHandles();
            HideHandles();
        }

        /// <summary>
        /// Resize state: dragging marks an active handle drag, and the start fields keep the bounds
        /// at the press so each step is computed from them.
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

        /// <summary>
        /// The drag distance is the mouse position inside the handle. Top and left edges stop
        /// MinSize before the opposite edge, and the size for a moved edge is worked out from
        /// the new x and y, so the opposite edge stays put. Unlike the line element, no
        /// height-change event is raised.
        /// </summary>
        void handle_MouseMove(object sender, MouseEventArgs e)
        {
            int x = this.Left;
            int y = this.Top;
            int w = this.Width;
            int h = this.Height;

            if (dragging)
            {
                switch (((Label)sender).TabIndex)
                {
                    case 0:
                        // With startT 50, startH 40 and MinSize 10, e.Y = 35 would put the top at
                        // 85, past 50 + 40 - 10 = 80, so y stops at 80 and h = 10.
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
                        // Right edge: with startW 80, e.X = -30 gives w = 50, while e.X = -75
                        // would give 5, so w stays at 10.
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
            }
        }

        /// <summary>
        /// Handles did not follow the drag, so they are placed around the new bounds and shown only
        /// on release.
        /// </summary>
        void handle_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
            MoveHandles();
            ShowHandles();
        }

        public void HideHandles()
        {

            for (int i = 0; i < 8; i++) lbl[i].Visible = false;
        }

        /// <summary>
        /// Removes the handles from the parent and disposes them; Parent must still be set.
        /// </summary>
        public void DeleteHandles()
        {
            for (int i = 0; i < 8; i++)
            {
                this.Parent.Controls.Remove(lbl[i]);
                lbl[i].Dispose();
            }
        }

        /// <summary>
        /// Same layout as LabelRotate. For Left 20 and Width 100, x = 13 and w = 107, so the handle
        /// columns start at 16, 66 (13 + 53) and 117; the right column covers 117–124 around the
        /// right edge at 120.
        /// </summary>
        public void MoveHandles()
        {
            int x = this.Left - BoxSize;
            int y = this.Top - BoxSize;
            int w = this.Width + BoxSize;
            int h = this.Height + BoxSize;

            int NAME_POINT_SIZE = 3;
            int[] boxXPos = new int[8]{
                                                      x + NAME_POINT_SIZE,
                                                      x + w / 2,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w - NAME_POINT_SIZE,
                                                      x + w / 2,
                                                      x + NAME_POINT_SIZE,
                                                      x + NAME_POINT_SIZE
                                                      };

            int[] boxYPos = new int[8]{
                                                      y + NAME_POINT_SIZE,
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
