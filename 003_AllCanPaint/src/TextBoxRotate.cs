using System.Drawing;

namespace AllCanPaint
{
    /// <summary>
    /// Editable text element of the designer. LabelRotate is its restyled copy (a 1-px black bar);
    /// this constructor undoes that styling and keeps the handles, drag, keys and events.
    /// </summary>
    class TextBoxRotate : LabelRotate
    {
        public TextBoxRotate()
        {
            ReadOnly = false;
            BackColor = SystemColors.Window;
            Height = PreferredHeight;
        }
    }
}
