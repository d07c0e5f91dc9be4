/*
 * Turns the control into a block on its parent that can be resized with eight handles, centred
 * horizontally, and filled by dragging names from a checkbox list. Init must run after Parent and
 * List are set. It adds the handle labels to the parent and rebuilds PnlList from List. The handle
 * mouse events resize the control, then SetBeCenter moves it and its handles, and HeightChanged
 * and WidthChanged report the new size. A rubber-band drag on the control's own surface selects
 * child RotateControls, which the To* methods then align.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AllCanPaint.Uc
{
    public class BaseControl : BaseUserControl
    {
        /// <summary>
        /// DeleteWord removes controls from this list as well as from Controls.
        /// </summary>
        protected readonly List<Control> controlList = new List<Control>();
        /// <summary>
        /// ItemDelete_Click finds its target through SourceControl, so this strip only deletes the
        /// control it was opened on.
        /// </summary>
        protected ContextMenuStrip deleteStrip = new ContextMenuStrip();
        protected int DefaultHeight = 100;
        protected int DefaultWidth = 300;
        protected bool Dragging;
        /// <summary>
        /// Handle index order is clockwise from the top-left: 0 top-left, 1 top, 2 top-right, 3
        /// right, 4 bottom-right, 5 bottom, 6 bottom-left, 7 left. It matches ArrArrow and the
        /// TabIndex that handle_MouseMove switches on.
        /// </summary>
        protected Label[] Lbl = new Label[8];
        protected string ucName;

        protected bool bMouseDown;
        /// <summary>
        /// Opposite handles share a cursor, so indexes i and i+4 always have the same arrow.
        /// </summary>
        protected Cursor[] ArrArrow = {Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE,
                                           Cursors.SizeNWSE, Cursors.SizeNS , Cursors.SizeNESW, Cursors.SizeWE};
        /// <summary>
        /// BoxSize is the pixel side of each square handle, and MinSize is the smallest width or
        /// height a resize drag can produce.
        /// </summary>
        protected int BoxSize = 7;
        protected int MinSize = 20;
        /// <summary>
        /// Bounds captured at handle mouse-down. Every resize step is measured from these and not
        /// from the current bounds.
        /// </summary>
        protected int StartW, StartH, StartL, StartT;

        private IContainer components = null;

        public BaseControl()
        {
            InitializeComponent();
            var itemDelete = new ToolStripMenuItem {Text = "删除"};
            itemDelete.Click += ItemDelete_Click;
            deleteStrip.Items.Add(itemDelete);
            // PnlList starts hidden, is filled by Init, and is shown by Control_Click only for the
            // clicked control.
            PnlList = new Panel {AllowDrop = true, AutoScroll = true, Visible = false, Dock = DockStyle.Fill};
            MouseDown += BaseControl_MouseDown;
            MouseUp += BaseControl_MouseUp;
            MouseMove += BaseControl_MouseMove;
        }

        public string Sqlstr { get; set; }
        public List<string> List { get; set; }
        public List<object> ListObj { get; set; }
        public Panel PnlList { get; set; }

        public event Action HeightChanged;
        public event Action<int> WidthChanged;
        public event Action<object> ToChangeHeight;

        /// <summary>
        /// Starts a move drag that carries the CheckBox itself. Because Init sets AutoCheck false,
        /// pressing it never toggles it.
        /// </summary>
        protected void chk_MouseDown(object sender, MouseEventArgs e)
        {
            var chk = (CheckBox) sender;
            chk.DoDragDrop(chk, DragDropEffects.Move);
        }

        protected void ItemDelete_Click(object sender, EventArgs e)
        {
            // GetCurrentParent returns the strip that owns the item, and SourceControl is the
            // control the menu was opened on.
            var control = ((ContextMenuStrip) ((ToolStripMenuItem) sender).GetCurrentParent()).SourceControl;
            DeleteWord(control);
        }

        /// <summary>
        /// Expects obj to be a RotateControl, because the cast below would throw otherwise. A
        /// checkbox in PnlList whose Name equals the control's Name is unchecked first. Then the
        /// control's handles are removed from its parent, and the control is taken out of both
        /// Controls and controlList.
        /// </summary>
        protected void DeleteWord(object obj)
        {
            var cds = PnlList.Controls.Find(((Control) obj).Name, false);
            if (cds.Length > 0)
            {
                ((cds[0] as CheckBox)).Checked = false;
            }
            ((RotateControl) obj).DeleteHandles();
            Controls.Remove((Control) obj);
            controlList.Remove((Control) obj);
        }

        /// <summary>
        /// Needs a non-null Parent and List. The Lbl[0] check means the handles are created and
        /// added to the parent only on the first call, while the field list is rebuilt on every
        /// call.
        /// </summary>
        protected void Init()
        {
            //产生操作手柄
            if (Lbl[0] == null)
            {
                for (int i = 0; i < 8; i++)
                {
                    Lbl[i] = new Label
                    {
                        TabIndex = i,
                        FlatStyle = FlatStyle.Flat,
                        BorderStyle = BorderStyle.FixedSingle,
                        BackColor = Color.White,
                        Cursor = ArrArrow[i],
                        Text = ""
                    };
                    Lbl[i].BringToFront();
                    Lbl[i].MouseDown += handle_MouseDown;
                    Lbl[i].MouseMove += handle_MouseMove;
                    Lbl[i].MouseUp += handle_MouseUp;
                }
                for (int i = 0; i < 8; i++)
                {
                    // The handles go on the parent and not on this control, because MoveHandles
                    // places them partly outside this control's bounds.
                    Parent.Controls.Add(Lbl[i]);
                    Lbl[i].BringToFront();//改变其显示顺序
                }
            }
            int x = 10, y = 5, height = 30;
            // Sorts the caller's list in place, so the checkboxes appear in sorted order and the
            // shared List stays sorted afterwards.
            List.Sort();
            // The field list is rebuilt on every Init, so the checkboxes always reflect the
            // current List; the old ones are released first.
            foreach (Control old in PnlList.Controls.Cast<Control>().ToList()) old.Dispose();
            PnlList.Controls.Clear();
            foreach (string t in List)
            {
                var chk = new CheckBox
                {
                    Name = t,
                    Text = t,
                    AllowDrop = true,
                    AutoSize = true,
                    Location = new Point(x, y),
                    AutoCheck = false
                };
                chk.MouseDown += chk_MouseDown;
                PnlList.Controls.Add(chk);
                // Rows are 30 px apart from y = 5. Three names land at 5, 35 and 65, and the
                // trailing line label goes at 95.
                y += height;
            }   
            // The underscore label after the last name is a drag source too, handled by
            // LblLine_MouseDown.
            var lb = new Label()
            {
                Text = "__________________",
                AllowDrop = true,
                AutoSize = true,
                Location = new Point(x, y)
            };
            lb.MouseDown += LblLine_MouseDown;
            PnlList.Controls.Add(lb);
            // Listeners hear of the rebuilt list only after every row has been added.
            HeightChanged?.Invoke();
        }

        void LblLine_MouseDown(object sender, MouseEventArgs e)
        {
            var lb = (Label) sender;
            lb.DoDragDrop(lb, DragDropEffects.Move);
        }

        /// <summary>
        /// Uses Lbl, so it needs Init to have created the handles. The same holds for MoveHandles,
        /// ShowHandles and DeleteHandles.
        /// </summary>
        internal void HideHandles()
        {
            for (int i = 0; i < 8; i++)
            {
                Lbl[i].Visible = false;
            }
        }
        //移动8个操作手柄的位置
        protected void MoveHandles()
        {
            // The handles sit on a frame BoxSize larger than the control. With BoxSize 7, halfBox is
            // 3 (integer division), so the top-left handle lands at Left - 4.
            int left = Left - BoxSize;
            int top = Top - BoxSize;
            int width = Width + BoxSize;
            int height = Height + BoxSize;
            int halfBox = BoxSize / 2;
            // With Left 100, Width 300 and BoxSize 7, left is 93 and width is 307. The x positions
            // are then 96, 246 and 397, so the left and right handles straddle the control's edges
            // at 100 and 400.
            var X = new[] { //计算每个操作手柄的x坐标
                              left + halfBox,                    //左上的点
                              left + width / 2,                    //正上方的点
                              left + width - halfBox,                //右上的点
                              left + width - halfBox,                //右边的点
                              left + width - halfBox,                //右下方点
                              left + width / 2,                    //下方的点
                              left + halfBox,                    //左下方的点
                              left+ halfBox                       //左边的点
                          };
            // Indexes 0–2 sit on the top row, 4–6 on the bottom row, and 3 and 7 at mid height.
            var Y = new[] { //计算每个操作手柄的Y坐标
                              top + halfBox,                    //左上的点
                              top + halfBox,                    //正上方的点
                              top + halfBox,                    //右上的点
                              top + height / 2,                    //右边的点
                              top + height - halfBox,                //右下方点
                              top + height - halfBox,                //下方的点
                              top + height - halfBox,                //左下方的点
                              top + height / 2                     //左边的点
                          };
            //设置操作手柄的位置
            for (int i = 0; i < 8; i++)
            {
                Lbl[i].SetBounds(X[i], Y[i], BoxSize, BoxSize);
            }
        }

        //显示8个操作手柄
        protected void ShowHandles()
        {

            for (int i = 0; i < 8; i++)
            {
                Lbl[i].Visible = true;
            }
        }

        /// <summary>
        /// The handle label keeps the mouse while the button is held, so later e.X and e.Y are
        /// offsets from that handle. The handles stay hidden for the whole drag.
        /// </summary>
        protected void handle_MouseDown(object sender, MouseEventArgs e)
        {
            Dragging = true;            //拖拽模式为真
            StartL = Left;              //取得拖拽前控件左边的位置
            StartT = Top;               //取得拖拽前控件顶部的位置
            StartW = Width;             //取得宽度
            StartH = Height;            //取得高度
            //隐藏8个操作手柄
            HideHandles();
        }

        protected void handle_MouseMove(object sender, MouseEventArgs e)
        {
            int x = Left;
            int w = Width;
            int y = Top;
            int h = Height;
            // Moves without a preceding mouse-down on a handle do nothing.
            if (Dragging)
            {
                switch (((Label) sender).TabIndex)
                {
                    case 0://拖动左上角控制点
                        // Left-side drags keep x at least MinSize left of the fixed right edge.
                        // With StartL 100, StartW 300 and MinSize 20, e.X = 350 gives 450, which
                        // is capped to 380, so w becomes 20.
                        x = StartL + e.X < StartL + StartW - MinSize ? StartL + e.X : StartL + StartW - MinSize;
                        y = StartT + e.Y < StartT + StartH - MinSize ? StartT + e.Y : StartT + StartH - MinSize;
                        // The width comes from the fixed right edge minus the new x, so the
                        // right side stays anchored while the left edge moves.
                        w = StartL + StartW - x;
                        h = StartT + StartH - y;
                        break;
                    case 1://拖动正上方的点
                        // Top-side drags cap y the same way against the fixed bottom edge, and h
                        // is what remains up to that edge.
                        y = StartT + e.Y < StartT + StartH - MinSize ? StartT + e.Y : StartT + StartH - MinSize;

                        h = StartT + StartH - y;
                        break;
                    case 2://拖动右上角的点
                        // Right-side drags only change the width, with MinSize as the floor.
                        // StartW 300 and e.X = -290 give 10, which is raised to 20.
                        w = StartW + e.X > MinSize ? StartW + e.X : MinSize;
                        y = StartT + e.Y < StartT + StartH - MinSize ? StartT + e.Y : StartT + StartH - MinSize;
                        h = StartT + StartH - y;
                        break;
                    case 3://拖动右边的点
                        w = StartW + e.X > MinSize ? StartW + e.X : MinSize;
                        break;
                    case 4://拖动右下角的点
                        w = StartW + e.X > MinSize ? StartW + e.X : MinSize;
                        // Bottom-side drags change only the height, again with MinSize as the
                        // floor.
                        h = StartH + e.Y > MinSize ? StartH + e.Y : MinSize;
                        break;
                    case 5://拖动下方的点
                        h = StartH + e.Y > MinSize ? StartH + e.Y : MinSize;
                        break;
                    case 6://拖动左下方的点
                        x = StartL + e.X < StartL + StartW - MinSize ? StartL + e.X : StartL + StartW - MinSize;
                        w = StartL + StartW - x;
                        h = StartH + e.Y > MinSize ? StartH + e.Y : MinSize;
                        break;
                    case 7://拖动左边的点
                        x = StartL + e.X < StartL + StartW - MinSize ? StartL + e.X : StartL + StartW - MinSize;
                        w = StartL + StartW - x;
                        break;
                    default:
                        break;
                }
                // Keeps the control from being placed left of or above the parent's origin.
                x = x < 0 ? 0 : x;
                y = y < 0 ? 0 : y;
                SetBounds(x, y, w, h);//移动控件
            }
        }

        protected void handle_MouseUp(object sender, MouseEventArgs e)
        {
            Dragging = false;
            // SetBeCenter runs before the events, so listeners read the final centred bounds, and
            // it also repositions the hidden handles before they reappear.
            SetBeCenter();
            HeightChanged?.Invoke();
            WidthChanged?.Invoke(Width);
            ShowHandles();//显示操作手柄
        }

        /// <summary>
        /// Needs Parent, because the handles live in the parent's Controls.
        /// </summary>
        public void DeleteHandles()//删除控制点
        {
            for (int i = 0; i < 8; i++)
            {
                Parent.Controls.Remove(Lbl[i]);
            }
        }

        /// <summary>
        /// Tag must hold a boxed int when it is not null, or the cast throws. A null Tag places the
        /// control at the top. With Parent.Width 800 and Width 300, x is (800 - 300) / 2 = 250. A
        /// control wider than its parent gets a negative x.
        /// </summary>
        public void SetBeCenter()
        {
            int width = Width;
            int height = Height;
            int top = Tag != null ? (int)Tag : 0;
            int x = (Parent.Width - width) / 2;
            SetBounds(x, top, width, height);
            MoveHandles();
        }

        
        /// <summary>
        /// Among the BaseControl siblings on the parent, only the clicked one keeps its handles,
        /// its visible PnlList and AllowDrop. All others lose them.
        /// </summary>
        protected void Control_Click(object sender, EventArgs e)
        {
            foreach (object obj in Parent.Controls)
            {
                var rc = obj as BaseControl;
                if (rc == null) continue;
                if (rc == this)//点那一个就显示对应的操作手柄
                {
                    rc.ShowHandles();
                    rc.PnlList.Visible = true;
                    rc.AllowDrop = true;
                }
                else//其他对象就隐藏操作手柄
                {
                    rc.HideHandles();
                    rc.PnlList.Visible = false;   
                    rc.AllowDrop = false;
                }
            }
        }

        private void BaseControl_DoubleClick(object sender, EventArgs e)
        {
            // Passes the clicked control to ToChangeHeight, then raises HeightChanged so listeners
            // can re-read the size.
            ToChangeHeight?.Invoke(sender);
            HeightChanged?.Invoke();
        }


        /// <summary>
        /// Aligns the tops of selected child RotateControls (IsCtrlKey true) to the smallest Top.
        /// With no selection, neither loop runs and nothing moves.
        /// </summary>
        public void ToTop()
        {
            int mintop = int.MaxValue;
            foreach (Control x in
                from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                if (mintop > x.Top)
                    mintop = x.Top;
            }
            foreach (RotateControl x in
                from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                x.Top = mintop;
                // Each moved control's handles are repositioned straight after its Top changes, so
                // they keep following it.
                x.MoveHandles();
            }
        }
        /// <summary>
        /// Aligns the bottoms to the largest bottom. Tops 10 and 50 with heights 30 and 20 give a
        /// bottom of 70, so the new tops are 40 and 50.
        /// </summary>
        public void ToDown()
        {
            int maxtop = int.MinValue;
            foreach (Control x in
                from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                if (maxtop < x.Top+x.Height)
                    maxtop = x.Top+x.Height;
            }
            foreach (RotateControl x in
               from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                x.Top=maxtop-x.Height;
                x.MoveHandles();
            }
        }
        /// <summary>
        /// Aligns left edges to the smallest Left among the selected child RotateControls.
        /// </summary>
        public void ToLeft()
        {
            int minleft = int.MaxValue;
            foreach (Control x in
                from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                if (minleft > x.Left)
                    minleft = x.Left;
            }
            foreach (RotateControl x in
               from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                x.Left=minleft;
                x.MoveHandles();
            }
        }
        /// <summary>
        /// Aligns right edges to the largest right edge, so each control's Left becomes that edge
        /// minus its own Width.
        /// </summary>
        public void ToRight()
        {
            int maxleft = int.MinValue;
            foreach (Control x in
               from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                if (maxleft < x.Left+x.Width)
                    maxleft = x.Left+x.Width;
            }
            foreach (RotateControl x in
               from d in Controls.Cast<Control>().OfType<RotateControl>() where d.IsCtrlKey select d)
            {
                x.Left=maxleft-x.Width;
                x.MoveHandles();
            }
        }

        public void ToHorCenter()
        {
            
        }

        public void ToVerCenter()
        {
         
        }

        /// <summary>
        /// Rubber-band selection state. MouseRect is in this control's client coordinates, and
        /// startPoint is the fixed corner of the drag.
        /// </summary>
        private bool MouseIsDown;
        private Rectangle MouseRect = Rectangle.Empty;
        private Point startPoint;

        private void BaseControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Grows the band only while a drag started in BaseControl_MouseDown is in progress.
            if (MouseIsDown == false) return;
            ResizeToRectangle(sender, e.Location);
        }

        private void BaseControl_MouseUp(object sender, MouseEventArgs e)
        {
            //取消对鼠标的捕获并清除剪辑区域边界
            Capture = false;
            Cursor.Clip = Rectangle.Empty;
            MouseIsDown = false;
            // The band is erased before selection so no dotted outline is left on screen.
            DrawRact(false);
            // Every child RotateControl whose bounds overlap the band becomes selected and shows
            // its handles.
            foreach (var rc in from rc in ((BaseControl)sender).Controls.Cast<Control>().OfType<RotateControl>()
                               where MouseRect.IntersectsWith(rc.Bounds)
                               select rc)
            {
                rc.IsCtrlKey = true;
                if (rc.IsCtrlKey)
                {
                    rc.ShowHandles();
                }
            }
            // Clearing the rectangle means the next drag starts from an empty band.
            MouseRect = Rectangle.Empty;
        }

        private void BaseControl_MouseDown(object sender, MouseEventArgs e)
        {
            // The second press of a double-click is ignored, so DoubleClick does not start a band.
            if (e.Clicks > 1) return;
            MouseIsDown = true;
            // A new press first clears the current selection and hides blank-text child labels,
            // then starts a fresh band.
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is RotateControl)
                {
                    ((RotateControl)Controls[i]).IsCtrlKey = false;
                }
                if (Controls[i].Text.Trim().Length == 0 && Controls[i] is Label)
                {
                    Controls[i].Visible = false;
                }
            }
            DrawStart(sender, e.Location);
        }

        /// <summary>
        /// Normalises the band so its size is never negative, whatever the drag direction. Start
        /// (50,40) and p (20,100) give width 30, height 60 and location (20,40).
        /// </summary>
        private void ResizeToRectangle(object sender, Point p)
        {
            //先清除原有矩形
            DrawRact(false);
            int width = p.X - startPoint.X;
            int height = p.Y - startPoint.Y;
            MouseRect.Width = Math.Abs(width);
            MouseRect.Height = Math.Abs(height);
            MouseRect.Location = new Point(Math.Min(startPoint.X, p.X), Math.Min(startPoint.Y, p.Y));
            DrawRact(true);
        }

        private void BaseControl_Paint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            // Writes ucName in light grey at the control's top-left corner on every paint.
            using (var brush = new SolidBrush(Color.LightGray))
            using (var font = new Font("宋体", 10))
                graphics.DrawString(ucName, font, brush, new Point(0, 0));
        }

        /// <summary>
        /// Draws through CreateGraphics outside Paint, so the band is not part of normal
        /// repainting. Erasing means drawing the same dotted rectangle in BackColor.
        /// </summary>
        private void DrawRact(bool show)
        {
            using (var brush = new SolidBrush(show ? Color.Gray : BackColor))
            using (var pen = new Pen(brush) {DashStyle = System.Drawing.Drawing2D.DashStyle.Dot})
            using (var graphics = CreateGraphics())
                graphics.DrawRectangle(pen, MouseRect);
        }

        private void DrawRectangle(object sender)
        {
            ControlPaint.DrawReversibleFrame(((Control)sender).RectangleToScreen(MouseRect), Color.White,
                FrameStyle.Dashed);
        }

        private void DrawStart(object sender, Point StartPoint)
        {
            // 对该控件捕获鼠标，然后使用 Cursor 将鼠标限制在该控件上
            ((Control)sender).Capture = true;
            // Bounds are in parent coordinates, so Parent converts them to screen coordinates.
            // This keeps the cursor inside this control while the band is dragged.
            Cursor.Clip = Parent.RectangleToScreen(Bounds);
            startPoint = StartPoint;
            // The band starts as an empty rectangle at the press point.
            MouseRect = new Rectangle(StartPoint.X, StartPoint.Y, 0, 0);
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "BaseControl";
            this.Click += new System.EventHandler(this.Control_Click);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BaseControl_Paint);
            this.DoubleClick += new System.EventHandler(this.BaseControl_DoubleClick);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
