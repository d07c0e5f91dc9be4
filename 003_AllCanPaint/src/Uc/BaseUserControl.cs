using System.Windows.Forms;

namespace AllCanPaint.Uc
{
    /// <summary>
    /// Base of the plan blocks. LocalDock places the block at the page top (Top) or from the
    /// bottom (any other value); BandPrint pads a table with empty bordered rows to the page end.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        public DockStyle LocalDock { get; set; } = DockStyle.Top;
        public bool BandPrint { get; set; }
    }
}
