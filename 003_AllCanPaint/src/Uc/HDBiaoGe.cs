/*
 * Hosts a design surface where barcode boxes, line labels and text fields are placed, moved,
 * rotated and restyled. Fields arrive either from data rows through Init or by dragging a label or
 * a field check box onto the surface. Each becomes a rotate-capable child in Controls and
 * controlList, wired to shared move, delete and context-menu handlers. InitNoControl reads the
 * same row layout into plain models in ListObj without creating controls. Check boxes in PnlList
 * record which fields are already placed, and children flagged IsCtrlKey follow the one being
 * dragged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using MessageBoxShowSpace;
using AllCanPaint.Code;

namespace AllCanPaint.Uc
{
    class HDBiaoGe : BaseControl
    {
        /// <summary>
        /// Holds designer-created components, which are released in Dispose.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// One menu instance serves every barcode box; Item_Click finds the clicked box through the
        /// strip's SourceControl.
        /// </summary>
        public ContextMenuStrip menuStrip = new ContextMenuStrip();//右键控件事件

        public HDBiaoGe()
        {
            InitializeComponent();

            //设置右健菜单中的菜单项 
            ToolStripMenuItem itemNew = new ToolStripMenuItem();
            // The first item toggles a quarter-turn rotation through Item_Click; the second is
            // handled by ItemDelete_Click.
            itemNew.Text = "旋转";
            itemNew.Click += new EventHandler(Item_Click);

            ToolStripMenuItem itemDelete = new ToolStripMenuItem();
            itemDelete.Text = "删除";
            itemDelete.Click += new EventHandler(ItemDelete_Click);

            menuStrip.Items.Add(itemNew);
            menuStrip.Items.Add(itemDelete);

            // Double buffering keeps the surface from flickering while children are dragged and
            // redrawn.
            this.DoubleBuffered = true;
            ucName = "活动表格";
        }
        private void Item_Click(object sender, EventArgs e)
        {
            // Only barcode boxes are given menuStrip, so the menu's SourceControl is a
            // PictureBoxRotate here.
            PictureBoxRotate pb = ((sender as ToolStripMenuItem).GetCurrentParent() as ContextMenuStrip).SourceControl as PictureBoxRotate;

            // The old flag is kept because it decides the direction of the turn below.
            var isRotate = pb.IsRotate;
            pb.IsRotate = !isRotate;

            // Width and height are swapped so the box keeps the rotated image's shape; for
            // example, 100x50 becomes 50x100.
            int height = pb.Height;
            pb.Height = pb.Width;
            pb.Width = height;

            // Turning back takes a further half turn, so a second toggle shows it upright again.
            Image old = pb.Image;
            pb.Image = RotateImage(old);
            if (isRotate) pb.Image.RotateFlip(RotateFlipType.Rotate180FlipNone);
            // RotateImage always returns a new bitmap, so the previous image is no longer used by
            // the box and is released here.
            old.Dispose();

            // Handles are realigned to the box's swapped bounds.
            pb.MoveHandles();
        }

        /// <summary>
        /// Returns a new bitmap holding img turned a quarter turn counter-clockwise, and leaves img
        /// untouched and undisposed. Trace: a 150x75 image gives a 75x150 bitmap. The translate and
        /// the -90 rotation send a source point (x, y) to (y, 150 - x), so the source's top-right
        /// corner (150, 0) lands at (0, 0).
        /// </summary>
        public static Image RotateImage(Image img)
        {
            //create a new empty bitmap to hold rotated image 
            Bitmap bm = new Bitmap(img.Height, img.Width);

            //make a graphics object from the empty bitmap 
            Graphics graph = Graphics.FromImage(bm);

            //move origin to the bottom edge of the new image 
            graph.TranslateTransform(0, bm.Height);
            //rotate 
            graph.RotateTransform(-90);

            //set the InterpolationMode to HighQualityBicubic so to ensure a high 
            //quality image once it is transformed to the specified size 
            graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
            //draw passed in image onto graphics object 
            graph.DrawImage(img, new Point(0, 0));
            // The Graphics is released before returning; the bitmap stays usable.
            graph.Dispose();

            return bm;
        }

        /// <summary>
        /// Replaces ListObj with one model per row and creates no controls. Rows need Txt, x, y, w,
        /// h and IsRotate, and text rows also need Bold, fontfamily, fontsize and BorderStyle. A
        /// non-numeric x, y, w or h makes int.Parse throw.
        /// </summary>
        public void InitNoControl(DataTable dt)
        {
            ListObj = new List<object>();

            foreach (DataRow row in dt.Rows)
            {
                var strIsRotate = row["IsRotate"].ToString().Trim();
                bool isRotate = false;
                // TryParse makes a blank or unparseable IsRotate read as false instead of
                // throwing.
                var b_isRotate = bool.TryParse(strIsRotate, out isRotate);
                var txt = row["Txt"].ToString();
                // The Txt prefix picks the kind: tmyuewm gives a Picture model, a 36-character
                // line name gives a label model, and anything else gives a text model.
                if (txt.StartsWith("tmyuewm"))
                {
                    Picture pic = new Picture()
                    {
                        Tag = row["Txt"].ToString().Trim(),
                        Left = int.Parse(row["x"].ToString().Trim()),
                        Top = int.Parse(row["y"].ToString().Trim()),
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        IsRotate = b_isRotate && isRotate
                    };

                    ListObj.Add(pic);
                }
                else if (txt.StartsWith("line") && txt.Length == 36)
                {
                    LabelModel line = new LabelModel()
                    {
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        Left = int.Parse(row["x"].ToString().Trim()),
                        Top = int.Parse(row["y"].ToString().Trim())
                    };

                    ListObj.Add(line);
                }
                else
                {
                    TextBoxModel textModel = new TextBoxModel()
                    {
                        Text = row["Txt"].ToString().Trim(),
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        Left = int.Parse(row["x"].ToString().Trim()),
                        Top = int.Parse(row["y"].ToString().Trim()),
                        IsRotate = b_isRotate && isRotate
                    };
                    var str_Bold = row["Bold"].ToString().Trim();
                    var isBold = false;
                    bool b_isBold = bool.TryParse(str_Bold, out isBold);
                    FontStyle fontStyle = FontStyle.Regular;
                    // Bold applies only when the Bold column parses to true; a blank or any other
                    // value gives Regular.
                    fontStyle = b_isBold && isBold ? FontStyle.Bold : FontStyle.Regular;
                    // Family and size come straight from the row; float.Parse throws on a blank or
                    // non-numeric size.
                    Font font = new Font(row["fontfamily"].ToString().Trim(), float.Parse(row["fontsize"].ToString().Trim()), fontStyle);
                    textModel.Font = font;
                    var borderStyle = row["BorderStyle"].ToString().Trim();
                    // A blank BorderStyle falls back to FixedSingle; any other text must match a
                    // BorderStyle member name, or Enum.Parse throws.
                    textModel.BorderStyle = (BorderStyle)Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(borderStyle) ? "FixedSingle" : borderStyle);

                    ListObj.Add(textModel);
                }
            }
        }

        /// <summary>
        /// Rebuilds the live surface from rows, turning each row into a child control wired to the
        /// shared handlers, and then syncs the field check boxes. Unlike InitNoControl, IsRotate
        /// and Bold are read here with bool.Parse, which throws on blank or non-boolean values.
        /// </summary>
        public void Init(DataTable dt)
        {
            base.Init();
            Controls.Clear();

            // index counts rows and becomes the TabIndex of each label and text box.
            int index = 0;
            foreach (DataRow row in dt.Rows)
            {
                var txt = row["Txt"].ToString().Trim();
                if (txt.StartsWith("tmyuewm"))
                {
                    // The barcode image is requested at 150 by 75 and then stretched to the box's
                    // saved width and height.
                    Code128 code128 = new Code128();
                    code128.ValueFont = null;
                    PictureBoxRotate pb = new PictureBoxRotate()
                    {
                        Name = row["Txt"].ToString().Trim(),
                        Tag = row["Txt"].ToString().Trim(),
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        SizeMode = PictureBoxSizeMode.StretchImage,
                        Location = new Point(int.Parse(row["x"].ToString().Trim()), int.Parse(row["y"].ToString().Trim())),
                        IsRotate = bool.Parse(row["IsRotate"].ToString().Trim())
                    };
                    Image barcodeImage = code128.GetBarcode(row["Txt"].ToString().Trim(), 150, 75);
                    pb.ContextMenuStrip = menuStrip;
                    pb.Delete += DeleteWord;
                    // A row saved as rotated gets its image turned a quarter turn, so the image
                    // matches the box's saved orientation.
                    pb.Image = pb.IsRotate ? RotateImage(barcodeImage) : barcodeImage;
                    Controls.Add(pb);
                    pb.Create();
                    // Subscribing to these three events lets this box lead a group move of the
                    // IsCtrlKey-flagged controls.
                    pb.MouseMoved += Control_MouseMoved;
                    pb.MouseDowned += Control_MouseDowned;
                    pb.MouseUped += Control_MouseUped;
                    controlList.Add(pb);
                }
                else if (txt.StartsWith("line") && txt.Length == 36)
                {
                    LabelRotate lineControl = new LabelRotate()
                    {
                        Name = txt,
                        Text = txt,
                        TabIndex = index,
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        Location = new Point(int.Parse(row["x"].ToString().Trim()), int.Parse(row["y"].ToString().Trim())),
                        Tag = "宋体",
                        BorderStyle = BorderStyle.None,
                        Cursor = Cursors.Default,
                        IsRotate = false
                    };
                    lineControl.DoubleClick += txt_DoubleClick;
                    Controls.Add(lineControl);
                    // Labels and text boxes use deleteStrip, while barcode boxes get menuStrip
                    // with its rotate item.
                    lineControl.ContextMenuStrip = deleteStrip;
                    lineControl.Create();
                    lineControl.MouseMoved += Control_MouseMoved;
                    lineControl.MouseDowned += Control_MouseDowned;
                    lineControl.MouseUped += Control_MouseUped;
                    lineControl.Delete += DeleteWord;
                    controlList.Add(lineControl);
                    this.Controls.Add(lineControl);
                }
                else
                {

                    TextBoxRotate txtControl = new TextBoxRotate()
                    {
                        Name = row["Txt"].ToString().Trim(),
                        Text = row["Txt"].ToString().Trim(),
                        TabIndex = index,
                        Width = int.Parse(row["w"].ToString().Trim()),
                        Height = int.Parse(row["h"].ToString().Trim()),
                        Location = new Point(int.Parse(row["x"].ToString().Trim()), int.Parse(row["y"].ToString().Trim())),
                        Cursor = Cursors.Default,
                        IsRotate = bool.Parse(row["IsRotate"].ToString().Trim())
                    };
                    Font myFont = bool.Parse(row["Bold"].ToString()) ? new Font(row["fontfamily"].ToString().Trim(), float.Parse(row["fontsize"].ToString().Trim()), FontStyle.Bold) : new Font(row["fontfamily"].ToString().Trim(), float.Parse(row["fontsize"].ToString().Trim()), FontStyle.Regular);
                    txtControl.Font = myFont;
                    // Tag keeps the family name separately, for FontForm on double-click.
                    txtControl.Tag = row["fontfamily"].ToString().Trim();
                    var borderStyle = row["BorderStyle"].ToString().Trim();
                    txtControl.BorderStyle = (BorderStyle)Enum.Parse(typeof(BorderStyle), string.IsNullOrWhiteSpace(borderStyle) ? "FixedSingle" : borderStyle);
                    this.Controls.Add(txtControl);
                    txtControl.Create();
                    txtControl.Delete += DeleteWord;
                    txtControl.ContextMenuStrip = deleteStrip;
                    txtControl.DoubleClick += txt_DoubleClick;
                    txtControl.MouseMoved += Control_MouseMoved;
                    txtControl.MouseDowned += Control_MouseDowned;
                    txtControl.MouseUped += Control_MouseUped;
                    controlList.Add(txtControl);
                }
                index++;
            }

            // Each field check box is ticked when its text matches a placed control's Name and
            // cleared otherwise, so the list reflects what is on the surface.
            var listtxt = controlList.Select(d => d.Name).ToList();
            foreach (Control item in PnlList.Controls)
            {
                if (item is CheckBox)
                {
                    ((CheckBox)item).Checked = listtxt.Contains(item.Text);
                }
            }

            SetBeCenter();
        }

        /// <summary>
        /// Re-adds the controls already in controlList and calls Create on each again. This hides
        /// the base Init instead of overriding it, so a call made through a BaseControl reference
        /// runs only the base version.
        /// </summary>
        public new void Init()
        {
            base.Init();
            Controls.Clear();
            foreach (var item in controlList)
            {
                Controls.Add(item);
                (item as RotateControl).Create();
            }

            SetBeCenter();
        }

        /// <summary>
        /// These three relays pass the dragged control's mouse-up, mouse-down and move on to every
        /// other child flagged IsCtrlKey. The sender is skipped because it handles its own motion.
        /// </summary>
        private void Control_MouseUped(object sender)
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is RotateControl && ((RotateControl)Controls[i]).IsCtrlKey && !Controls[i].Equals(sender))
                {
                    ((RotateControl)Controls[i]).LocationUp();
                }
            }
        }

        private void Control_MouseDowned(object sender)
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is RotateControl && ((RotateControl)Controls[i]).IsCtrlKey && !Controls[i].Equals(sender))
                {
                    ((RotateControl)Controls[i]).LocationDown();
                }
            }
        }

        /// <summary>
        /// Each flagged follower receives the same offsets the dragged control reported; for
        /// example, a reported (5, -3) is passed unchanged to every one of them.
        /// </summary>
        private void Control_MouseMoved(object sender, int xOffset, int yOffset)
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is RotateControl && ((RotateControl)Controls[i]).IsCtrlKey && !Controls[i].Equals(sender))
                {
                    ((RotateControl)Controls[i]).LocationMove(xOffset, yOffset);
                }
            }
        }

        private void txt_DoubleClick(object sender, EventArgs e)
        {
            // Mouse capture and cursor clipping left from a drag are released first, so the modal
            // dialog can be reached with the mouse.
            Capture = false;
            Cursor.Clip = Rectangle.Empty;

            TextBox textBox = sender as TextBox;
            // The Tag set when the control was created supplies the current family name to the
            // dialog.
            FontForm fontForm = new FontForm(textBox.Font.Size.ToString(), textBox.Tag.ToString(), textBox.Font.Bold, textBox.BorderStyle);
            fontForm.ShowDialog();
            // On OK, the font is rebuilt from the dialog's family, size and bold flag, and Tag and
            // BorderStyle are updated, so the next double-click opens with these values. Any other
            // result leaves the control unchanged.
            if (fontForm.DialogResult == DialogResult.OK)
            {
                Font myFont;
                if (fontForm.isCu)
                {
                    myFont = new Font(fontForm.fontfamily, float.Parse(fontForm.fontsize), FontStyle.Bold);
                }
                else
                {
                    myFont = new Font(fontForm.fontfamily, float.Parse(fontForm.fontsize), FontStyle.Regular);
                }
                textBox.Font = myFont;
                textBox.Tag = fontForm.fontfamily;
                textBox.BorderStyle = fontForm.BorderStyle;
            }
            // The dialog is disposed whichever way it was closed.
            fontForm.Dispose();
        }

        /// <summary>
        /// 接收拖动鼠标停止时（鼠标一直拖放异常，必须通过松开鼠标触发添加控件动作）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HDBiaoGe_DragDrop(object sender, DragEventArgs e)
        {
            // bMouseDown is armed by HDBiaoGe_DragEnter and cleared at the end, so a drop only
            // acts after a drag has entered this surface.
            if (bMouseDown)
            {
                //windows的屏幕坐标
                Rectangle screenRectangle = Parent.RectangleToScreen(Bounds);
                // Drop coordinates are in screen space, and subtracting this control's screen
                // origin gives the child location. For example, with the surface at screen (200,
                // 100), a drop at (260, 130) places the control at (60, 30).
                Point Pos = new Point(e.X - screenRectangle.X, e.Y - screenRectangle.Y);
                //控件
                Object dragData;

                dragData = e.Data.GetData(typeof(Label));
                if (dragData != null)
                {
                    // The name is line plus a 32-digit Guid, 36 characters in all, which Init and
                    // InitNoControl test to recognise labels when reloading.
                    string name = "line" + Guid.NewGuid().ToString("N"); //标签
                    LabelRotate lineControl = new LabelRotate()
                    {
                        Name = name,
                        Text = name,
                        Location = Pos,
                        Tag = "宋体",
                        BorderStyle = BorderStyle.None,
                        Cursor = Cursors.Default,
                        IsRotate = false
                    };
                    lineControl.DoubleClick += txt_DoubleClick;
                    Controls.Add(lineControl);
                    lineControl.ContextMenuStrip = deleteStrip;
                    lineControl.Create();
                    lineControl.MouseMoved += Control_MouseMoved;
                    lineControl.MouseDowned += Control_MouseDowned;
                    lineControl.MouseUped += Control_MouseUped;
                    lineControl.Delete += DeleteWord;
                    controlList.Add(lineControl);
                    this.Controls.Add(lineControl);
                }
                // A dropped check box carries a field name, and its check mark records that the
                // field is on the surface.
                dragData = e.Data.GetData(typeof(CheckBox));
                if (dragData != null)
                {
                    CheckBox checkBox = (CheckBox)dragData;
                    // A field already placed is refused; the flag is cleared here because this
                    // path returns before the reset below.
                    if (checkBox.Checked)
                    {
                        bMouseDown = false;
                        MessageBox.Show("不能重复添加字段"); return;
                    }
                    checkBox.Checked = true;
                    if (checkBox.Text.StartsWith("tmyuewm"))
                    {
                        PictureBoxRotate pb = new PictureBoxRotate();
                        Code128 code128 = new Code128();
                        code128.ValueFont = null;
                        pb.Name = checkBox.Text;
                        pb.Tag = checkBox.Text;
                        pb.SizeMode = PictureBoxSizeMode.StretchImage;
                        pb.Location = Pos;
                        pb.IsRotate = false;
                        // A new barcode box starts upright at 100x50 and shows the 150x75
                        // generated image stretched to fit.
                        pb.Height = 50;
                        pb.Width = 100;
                        pb.Image = code128.GetBarcode(checkBox.Text, 150, 75);
                        pb.ContextMenuStrip = menuStrip;
                        pb.Delete += DeleteWord;

                        Controls.Add(pb);
                        pb.Create();
                        pb.MouseMoved += Control_MouseMoved;
                        pb.MouseDowned += Control_MouseDowned;
                        pb.MouseUped += Control_MouseUped;
                        controlList.Add(pb);
                        this.Controls.Add(pb);
                    }
                    else
                    {
                        TextBoxRotate txtControl = new TextBoxRotate()
                        {
                            Name = checkBox.Text,
                            Text = checkBox.Text,
                            Location = Pos,
                            Tag = "宋体",
                            BorderStyle = BorderStyle.None,
                            Cursor = Cursors.Default,
                            IsRotate = false
                        };
                        txtControl.DoubleClick += txt_DoubleClick;
                        Controls.Add(txtControl);
                        txtControl.Create();
                        txtControl.Delete += DeleteWord;
                        txtControl.ContextMenuStrip = deleteStrip;
                        txtControl.MouseMoved += Control_MouseMoved;
                        txtControl.MouseDowned += Control_MouseDowned;
                        txtControl.MouseUped += Control_MouseUped;
                        controlList.Add(txtControl);
                        this.Controls.Add(txtControl);
                    }
                }
                bMouseDown = false;
            }
        }
        private void HDBiaoGe_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag that enters the surface is accepted as a move and arms the drop flag.
            e.Effect = DragDropEffects.Move;
            bMouseDown = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Besides size and colour, this setup wires the DragDrop and DragEnter handlers that make
        /// drops on the surface work.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "HDBiaoGe";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.HDBiaoGe_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.HDBiaoGe_DragEnter);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
