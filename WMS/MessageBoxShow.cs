using System.Windows.Forms;

namespace MessageBoxShowSpace
{
    public static class MessageBoxShow
    {
        /// <summary>Shows a modal warning box with an OK button.</summary>
        public static void ShowWarn(string msg)
        {
            MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
