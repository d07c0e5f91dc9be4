/*
 * Appends error reports to one log file per day and can also show them to the user.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MessageBoxShowSpace;

namespace WMS.Class
{
    public static class LogHelper
    {
        /// <summary>
        /// Serialises writers from every thread, so two reports never interleave in the file.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>Appends time, title, message and stack trace to Log/yyyyMMdd.log next to the program; never throws.
        /// With show, also warns the user.</summary>
        public static void WriteErrorMsg(string title, Exception ex, bool show = false)
        {
            try
            {
                lock (locker)
                {
                    string dir = Path.Combine(Application.StartupPath, "Log");
                    Directory.CreateDirectory(dir);
                    // The date at write time picks the file, so entries after midnight go to a new
                    // one. A null ex writes empty message and trace lines.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + title + Environment.NewLine
                        + ex?.Message + Environment.NewLine + ex?.StackTrace + Environment.NewLine + Environment.NewLine);
                }
            }
            catch { }
            // The warning comes after the lock is released, so a modal box does not hold up other
            // threads. It is shown even if the file write failed.
            if (show)
            {
                try { MessageBoxShow.ShowWarn(title + ": " + ex?.Message); } catch { }
            }
        }
    }
}
