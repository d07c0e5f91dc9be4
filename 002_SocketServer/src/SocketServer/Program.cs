/*
 * Runs the main form only when no other running copy holds a named mutex keyed by the product
 * name; a second start shows a warning box instead.
 */
using LEDControlDao;
using System;
using System.Threading;
using System.Windows.Forms;

namespace SocketServer
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createNew;
            using (Mutex mutex = new Mutex(true, Application.ProductName, out createNew))
            {
                if (createNew)
                {
                    // Releasing ownership still leaves the named mutex open until the using block
                    // ends after Application.Run, so later starts find it existing.
                    mutex.ReleaseMutex();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new FrmMain());
                }
                else
                {
                    ShowMsgbox.Show("服务已经在运行!", "警告", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                }
            }
        }
    }
}
