/*
 * Turns DataTable rows, or items dragged in from a field panel, into movable elements on this
 * surface: a barcode picture when Txt begins with tmyuewm, a separator label when Txt begins with
 * line and is 36 characters long, and a rotatable text box otherwise. Init(DataTable) builds live
 * controls, InitNoControl builds plain model objects into ListObj, and Init() re-attaches controls
 * already held in controlList. Each control created here sends its mouse events to handlers that
 * move the other Ctrl-selected controls by the same amounts. Checkboxes in PnlList are ticked for
 * fields already placed, and a drop of a ticked field is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using FastReportImport;
using AllCanPaint.Uc;
using System.Data;
namespace AllCanPaint.Uc
{
    internal partial class XiaoPiao : BaseControl
    {
        public XiaoPiao()
        {
            InitializeComponent();
            #region 右击后的菜单
            ToolStripMenuItem nsXuanZhuan = new ToolStripMenuItem { Text = "旋转" };
            nsXuanZhuan.Click += Item_Click;
            ToolStripMenuItem nsDelete = new ToolStripMenuItem { Text = "删除" };
            nsDelete.Click += ItemDelete_Click;
            // menuStrip is created by its field initializer before this constructor body runs, so
            // the items can be added here; it is handed only to barcode pictures, while separators
            // and text boxes get deleteStrip.
            menuStrip.Items.Add(nsXuanZhuan);
            menuStrip.Items.Add(nsDelete);
            #endregion

            this.DoubleBuffered = true;

            this.ucName = "小票形式";

        }



        private void Item_Click(object sender, EventArgs e)
        {
            // The clicked item's parent is the context menu, and SourceControl is the control it
            // was opened on; menuStrip is given only to barcode PictureBoxRotate controls in this
            // code.
            PictureBoxRotate picRotate = ((ContextMenuStrip)((ToolStripMenuItem)sender).GetCurrentParent()).SourceControl as PictureBoxRotate;
            bool isRotate = picRotate.IsRotate;
            picRotate.IsRotate = !isRotate;
            // Width and height are swapped because the picture stretches its image: a 100x50 box
            // becomes 50x100 to match the turned bitmap instead of squashing it.
            int temp = picRotate.Height;
            picRotate.Height = picRotate.Width;
            picRotate.Width = temp;
            // The image is rotated again on every toggle, not redrawn from the barcode text.
            // Turning it back takes a further half turn, so a second toggle shows it upright again.
            Image old = picRotate.Image;
            picRotate.Image = XiaoPiao.RotateImage(old);
            if (isRotate) picRotate.Image.RotateFlip(RotateFlipType.Rotate180FlipNone);
            // RotateImage drew the old pixels into a new bitmap, so the old image is no longer
            // needed once replaced and is released here.
            old.Dispose();
            picRotate.MoveHandles();
        }

        /// <summary>
        /// Builds a bitmap with width and height swapped, then translates down by its height and
        /// rotates by -90 degrees, so a source point (x, y) lands at (y, img.Width - x), a quarter
        /// turn counterclockwise. For a 150x75 barcode the result is 75x150, and the source's
        /// top-left corner ends at (0, 150), the bottom-left. The caller owns the returned bitmap.
        /// </summary>
        public static Image RotateImage(Image img)
        {
            Bitmap bitmap = new Bitmap(img.Height, img.Width);
            Graphics g = Graphics.FromImage(bitmap);
            g.TranslateTransform(0, bitmap.Height);
            g.RotateTransform(-90);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, new Point(0, 0));
            g.Dispose();
            return bitmap;
        }

        public ContextMenuStrip menuStrip = new ContextMenuStrip();


        public void InitNoControl(DataTable dt)
        {
            // Builds model objects only; nothing is added to Controls and no barcode image is
            // generated, so Picture carries just its text in Tag.
            this.ListObj = new List<object>();
            foreach (DataRow dr in dt.Rows)
            {
                var strIsRotate = dr["IsRotate"].ToString().Trim();
                bool isRotate = false;
                // TryParse leaves isRotate false for an empty or unrecognised cell, and the field
                // below requires both a successful parse and true, so a missing IsRotate means not
                // rotated.
                var b_isRotate = bool.TryParse(strIsRotate, out isRotate);
                #region 条形码
                var txt = dr["Txt"].ToString();
                // Here the prefix and length tests run on the untrimmed cell text, so leading or
                // trailing spaces change which branch a row takes.
                if (txt.StartsWith("tmyuewm"))
                {
                    Picture p = new Picture()
                    {
                        Tag = dr["Txt"].ToString().Trim(),
                        Left = int.Parse(dr["x"].ToString().Trim()),
                        Top = int.Parse(dr["y"].ToString().Trim()),
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        IsRotate = b_isRotate && isRotate,
                    };
                    this.ListObj.Add(p);
                }
                else if (txt.StartsWith("line") && txt.Length == 36)
                {
                    LabelModel l = new LabelModel()
                    {
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        Left = int.Parse(dr["x"].ToString().Trim()),
                        Top = int.Parse(dr["y"].ToString().Trim())
                    };
                    this.ListObj.Add(l);
                }
                else
                {
                    TextBoxModel t = new TextBoxModel()
                    {
                        Text = dr["Txt"].ToString().Trim(),
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        Left = int.Parse(dr["x"].ToString().Trim()),
                        Top = int.Parse(dr["y"].ToString().Trim()),
                        IsRotate = b_isRotate && isRotate,
                    };
                    var str_Bold = dr["Bold"].ToString().Trim();
                    var isBold = false;
                    var b_isBold = bool.TryParse(str_Bold, out isBold);
                    FontStyle fontStyle = FontStyle.Regular;
                    if (b_isBold && isBold)
                    {
                        fontStyle = FontStyle.Bold;
                    }
                    // float.Parse reads fontsize with the current culture, so "10.5" becomes 10.5f
                    // where a dot is the decimal separator.
                    Font font = new Font(dr["fontfamily"].ToString().Trim(), float.Parse(dr["fontsize"].ToString().Trim()), fontStyle);
                    t.Font = font;
                    var borderStyle = dr["BorderStyle"].ToString().Trim();
                    // An empty BorderStyle cell falls back to None; other values must be exact
                    // BorderStyle member names, such as FixedSingle, or Enum.Parse throws.
                    t.BorderStyle = (BorderStyle)Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(borderStyle) ? "None" : borderStyle);
                    this.ListObj.Add(t);
                }
                #endregion
            }
        }
        /// <summary>
        /// 根据Dt填充控件
        /// </summary>
        /// <param name="dt"></param>
        public void Init(DataTable dt)
        {
            base.Init();
            this.Controls.Clear();
            // i counts every row, including barcode rows that get no TabIndex, so a text box on
            // the third row gets TabIndex 2.
            int i = 0;

            foreach (DataRow dr in dt.Rows)
            {
                #region 条形码
                var txt = dr["Txt"].ToString().Trim();
                if (txt.StartsWith("tmyuewm"))
                {
                    Code128 c = new Code128();
                    c.ValueFont = null;
                    // Unlike InitNoControl, bool.Parse here throws if IsRotate is empty or not
                    // true/false.
                    PictureBoxRotate p = new PictureBoxRotate()
                    {
                        Name = dr["Txt"].ToString().Trim(),
                        Tag = dr["Txt"].ToString().Trim(),
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        SizeMode = PictureBoxSizeMode.StretchImage,
                        Location = new System.Drawing.Point(int.Parse(dr["x"].ToString().Trim()), int.Parse(dr["y"].ToString().Trim())),
                        IsRotate = bool.Parse(dr["IsRotate"].ToString().Trim())
                    };
                    // The picture stretches this generated image to the row's w and h; those sizes
                    // are used as stored and are not swapped for a rotated image here.
                    Image img = c.GetBarcode(dr["Txt"].ToString().Trim(), 150, 75);
                    p.ContextMenuStrip = menuStrip;
                    p.Image = p.IsRotate ? RotateImage(img) : img;
                    this.Controls.Add(p);
                    // In every path of this class Create is called only after the control is
                    // already in this.Controls.
                    p.Create();
                    p.MouseMoved += Control_MouseMoved;
                    p.MouseDowned += Control_MouseDowned;
                    p.MouseUped += Control_MouseUped;
                    p.Delete += DeleteWord;
                    // controlList is what Init() re-attaches later and what the checkbox names
                    // below are taken from.
                    this.controlList.Add(p);
                }
                #endregion
                else if (txt.StartsWith("line") && txt.Length == 36)
                {
                    //使用自定义Label的原因是自定义Label中有拉拽控件的功能
                    LabelRotate lab = new LabelRotate()
                    {
                        Name = txt,
                        Text = txt,
                        TabIndex = i,
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        Location = new System.Drawing.Point(int.Parse(dr["x"].ToString().Trim()), int.Parse(dr["y"].ToString().Trim())),
                        Tag = "宋体",
                        BorderStyle = BorderStyle.None,
                        Cursor = System.Windows.Forms.Cursors.Default,
                        IsRotate = false
                    };
                    lab.DoubleClick += new EventHandler(txt_DoubleClick);
                    this.Controls.Add(lab);
                    // Separators get deleteStrip rather than menuStrip, so they have no rotate
                    // entry.
                    lab.ContextMenuStrip = this.deleteStrip;
                    lab.Create();
                    lab.MouseMoved += Control_MouseMoved;
                    lab.MouseDowned += Control_MouseDowned;
                    lab.MouseUped += Control_MouseUped;
                    lab.Delete += DeleteWord;
                    this.controlList.Add(lab);
                    this.Controls.Add(lab);
                }
                else
                {
                    TextBoxRotate textBox = new TextBoxRotate()
                    {
                        Name = dr["Txt"].ToString().Trim(),
                        Text = dr["Txt"].ToString().Trim(),
                        TabIndex = i,
                        Width = int.Parse(dr["w"].ToString().Trim()),
                        Height = int.Parse(dr["h"].ToString().Trim()),
                        Location = new System.Drawing.Point(int.Parse(dr["x"].ToString().Trim()), int.Parse(dr["y"].ToString().Trim())),
                        Cursor = System.Windows.Forms.Cursors.Default,
                        IsRotate = bool.Parse(dr["IsRotate"].ToString().Trim())
                    };
                    var isBold = bool.Parse(dr["Bold"].ToString());
                    Font font = isBold ? new Font(dr["fontfamily"].ToString().Trim(), float.Parse(dr["fontsize"].ToString().Trim()), FontStyle.Bold) : new Font(dr["fontfamily"].ToString().Trim(), float.Parse(dr["fontsize"].ToString().Trim()), FontStyle.Regular);
                    textBox.Font = font;
                    textBox.ContextMenuStrip = deleteStrip;
                    // Tag holds the font family name; txt_DoubleClick reads it to prefill the font
                    // dialog and writes the chosen family back.
                    textBox.Tag = dr["fontfamily"].ToString().Trim();
                    var borderStyle = dr["BorderStyle"].ToString().Trim();
                    textBox.BorderStyle = (BorderStyle)Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(borderStyle) ? "None" : borderStyle);
                    this.Controls.Add(textBox);
                    textBox.Create();
                    textBox.DoubleClick += new EventHandler(txt_DoubleClick);
                    textBox.MouseMoved += Control_MouseMoved;
                    textBox.MouseDowned += Control_MouseDowned;
                    textBox.MouseUped += Control_MouseUped;
                    textBox.Delete += DeleteWord;
                    this.controlList.Add(textBox);
                }
                i++;
            }
            // A checkbox is ticked when a placed control has its text as Name, so
            // XiaoPiao_DragDrop will refuse to place that field again.
            List<string> namelist = controlList.Select(d => d.Name).ToList();
            foreach (Control item in PnlList.Controls)
            {
                if (item is CheckBox)
                {
                    (item as CheckBox).Checked = namelist.Contains(item.Text);
                }
            }
            SetBeCenter();
        }
        /// <summary>
        /// 该方法用于初始化之前打印机的区域数据。
        /// 传入本对象用于存储打印机数据的this.controlList；
        /// 然后将其加到context.controls集合
        /// </summary>
        public void Init()
        {
            base.Init();
            this.Controls.Clear();
            // These controls already had their mouse and Delete handlers wired when built, so they
            // are only re-added and re-created here.
            foreach (Control con in controlList)
            {
                this.Controls.Add(con);
                ((RotateControl)con).Create();
            }
            SetBeCenter();
        }
        void Control_MouseUped(object sender)
        {
            // Forwards the mouse-up to every other Ctrl-selected rotatable control; the sender is
            // skipped because it handles its own release.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is RotateControl && ((RotateControl)this.Controls[i]).IsCtrlKey && !this.Controls[i].Equals(sender))
                {
                    ((RotateControl)this.Controls[i]).LocationUp();
                }
            }
        }

        void Control_MouseDowned(object sender)
        {
            // Same pattern as the mouse-up handler: each other Ctrl-selected control gets
            // LocationDown so a group drag starts together.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is RotateControl && ((RotateControl)this.Controls[i]).IsCtrlKey && !this.Controls[i].Equals(sender))
                {
                    ((RotateControl)this.Controls[i]).LocationDown();
                }
            }
        }

        /// <summary>
        /// 控件移动事件
        /// 用于判断其他被选择的控件，同时拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        void Control_MouseMoved(object sender, int xOffset, int yOffset)
        {
            // Dragging one control by (5, -3) calls LocationMove(5, -3) on each other
            // Ctrl-selected control, so the whole selection moves by the same offset.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is RotateControl && ((RotateControl)this.Controls[i]).IsCtrlKey && !this.Controls[i].Equals(sender))
                {
                    ((RotateControl)this.Controls[i]).LocationMove(xOffset, yOffset);
                }
            }
        }
        private void txt_DoubleClick(object sender, EventArgs e)
        {
            // Releasing mouse capture and clearing the cursor clip before the modal dialog opens
            // lets the pointer move freely into it.
            this.Capture = false;
            Cursor.Clip = Rectangle.Empty;
            TextBox txt = sender as TextBox;
            // The size goes to FontForm as a string and comes back as one, which float.Parse turns
            // into a number again on OK.
            string size = txt.Font.Size.ToString();
            string family = txt.Tag.ToString();
            bool cu = txt.Font.Bold;
            FontForm frm = new FontForm(size, family, cu, txt.BorderStyle);
            frm.ShowDialog();
            if (frm.DialogResult == DialogResult.OK)
            {
                Font font;
                if (frm.isCu)
                {
                    font = new Font(frm.fontfamily, float.Parse(frm.fontsize), FontStyle.Bold);
                }
                else
                {
                    font = new Font(frm.fontfamily, float.Parse(frm.fontsize), FontStyle.Regular);
                }
                txt.Font = font;
                // Updating Tag keeps the next double-click in step with the family just chosen.
                txt.Tag = frm.fontfamily;
                txt.BorderStyle = frm.BorderStyle;
            }
            // A form shown with ShowDialog is hidden, not disposed, when closed, so it is released
            // here after its values are read.
            frm.Dispose();
        }



        private void XiaoPiao_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // bMouseDown is set in XiaoPiao_DragEnter and cleared after each drop, so a drop is
            // handled only after a drag has entered this control.
            if (bMouseDown == true)
            {
                //相对于上层窗体的容器--pnl的坐标位置，是相对于Form的Location
                Rectangle rect = this.Parent.RectangleToScreen(this.Bounds);
                // e.X and e.Y are screen coordinates; with this control's screen rectangle at
                // (300, 200), a drop at (350, 260) places the new element at (50, 60).
                Point point = new Point(e.X - rect.X, e.Y - rect.Y);
                #region 添加分割线
                //添加分割线
                if (e.Data.GetData(typeof(Label)) != null)
                {
                    // Guid format N gives 32 hex digits, so the name is 4 + 32 = 36 characters and
                    // passes the separator test used by Init and InitNoControl.
                    string lineName = "line" + System.Guid.NewGuid().ToString("N");
                    //使用自定义Label的原因是自定义Label中有拉拽控件的功能
                    LabelRotate lab = new LabelRotate()
                    {
                        Name = lineName,
                        Text = lineName,
                        Location = point,
                        Tag = "宋体",
                        BorderStyle = BorderStyle.None,
                        Cursor = System.Windows.Forms.Cursors.Default,
                        IsRotate = false
                    };
                    lab.DoubleClick += new EventHandler(txt_DoubleClick);
                    this.Controls.Add(lab);
                    lab.ContextMenuStrip = this.deleteStrip;
                    lab.Create();
                    lab.MouseMoved += Control_MouseMoved;
                    lab.MouseDowned += Control_MouseDowned;
                    lab.MouseUped += Control_MouseUped;
                    lab.Delete += DeleteWord;
                    this.controlList.Add(lab);
                    this.Controls.Add(lab);
                }
                #endregion
                // 添加字段控件
                object objCb = e.Data.GetData(typeof(CheckBox));
                // The Label and CheckBox checks are separate, so one drop is tested for both kinds
                // of data.
                if (objCb != null)
                {
                    CheckBox ck = (CheckBox)objCb;

                    // A ticked box means the field is already placed; the flag is cleared before
                    // returning so the next drop needs a fresh DragEnter.
                    if (ck.Checked)
                    {
                        this.bMouseDown = false;
                        MessageBox.Show("不能重复添加字段");
                        return;
                    }
                    // Ticking the box here is what makes a second drop of the same field hit the
                    // check above.
                    ck.Checked = true;
                    if (ck.Text.StartsWith("tmyuewm"))
                    {
                        PictureBoxRotate p = new PictureBoxRotate();
                        Code128 c = new Code128();
                        c.ValueFont = null;
                        p.Name = ck.Text;
                        p.Tag = ck.Text;
                        p.SizeMode = PictureBoxSizeMode.StretchImage;
                        p.Location = point;
                        p.IsRotate = false;
                        // A dropped barcode starts at 100x50 and its generated image is stretched
                        // to fit.
                        p.Height = 50;
                        p.Width = 100;
                        p.Image = c.GetBarcode(ck.Text, 150, 75);
                        p.ContextMenuStrip = menuStrip;
                        this.Controls.Add(p);
                        p.Create();
                        p.MouseMoved += Control_MouseMoved;
                        p.MouseDowned += Control_MouseDowned;
                        p.MouseUped += Control_MouseUped;
                        p.Delete += DeleteWord;
                        this.controlList.Add(p);
                        this.Controls.Add(p);
                    }
                    else
                    {
                        TextBoxRotate textBox = new TextBoxRotate()
                        {
                            Name = ck.Text,
                            Text = ck.Text,
                            Location = point,
                            Tag = "宋体",
                            BorderStyle = BorderStyle.None,
                            Cursor = System.Windows.Forms.Cursors.Default,
                            IsRotate = false
                        };
                        textBox.DoubleClick += new EventHandler(txt_DoubleClick);
                        this.Controls.Add(textBox);
                        textBox.ContextMenuStrip = this.deleteStrip;
                        textBox.Create();
                        textBox.MouseMoved += Control_MouseMoved;
                        textBox.MouseDowned += Control_MouseDowned;
                        textBox.MouseUped += Control_MouseUped;
                        textBox.Delete += DeleteWord;
                        this.controlList.Add(textBox);
                        this.Controls.Add(textBox);
                    }
                }
                // Cleared on the normal path too, so every drop needs its own DragEnter.
                this.bMouseDown = false;
            }
        }

        private void XiaoPiao_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Move is offered for any dragged data; XiaoPiao_DragDrop decides what, if anything,
            // is added.
            e.Effect = DragDropEffects.Move;
            this.bMouseDown = true;
        }
    }
}
