using System.Drawing;
using System.Windows.Forms;

namespace AllCanPaint
{
    /// <summary>Barcode element of a saved plan; Tag is the column that holds the value.</summary>
    class Picture
    {
        public object Tag { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsRotate { get; set; }
    }

    /// <summary>Text element of a saved plan: a column name, "yema" or a "$" page total.</summary>
    class TextBoxModel
    {
        public string Text { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsRotate { get; set; }
        public Font Font { get; set; }
        public BorderStyle BorderStyle { get; set; }
    }

    /// <summary>Line element of a saved plan, printed as a filled rectangle.</summary>
    class LabelModel
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
