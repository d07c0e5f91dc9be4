/*
 * Shows a message box and appends the message to LedAPI.log in the current directory. The
 * one-argument Show always logs; the other overloads log only when their flag is true. Each entry
 * is the local time, two tabs and the message. A fixed header line is written only once, when the
 * log file is first created. Any I/O error while logging is swallowed, so logging can never throw.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LEDControlDao
{
    /// <summary>
    /// 错误信息提示
    /// </summary>
    public class ShowMsgbox
    {
        /// <summary>
        /// 错误信息提示
        /// </summary>
        /// <param name="msg">提示信息</param>
        public static void Show(string msg)
        {
            MessageBox.Show(msg, "LEDAPI接口提示");
            WriteLog(msg);
        }
        /// <summary>
        /// 错误信息提示
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="logfile">是否需要将错误信息保存起来</param>
        public static void Show(string msg, bool logfile)
        {
            MessageBox.Show(msg, "LEDAPI接口提示");
            if (logfile)
            {
                WriteLog(msg);
            }
        }
        /// <summary>
        /// 错误信息提示
        /// </summary>
        /// <param name="msg">显示的信息</param>
        /// <param name="captoin">标题信息</param>
        /// <param name="but">按扭信息</param>
        /// <param name="icon">图标信息</param>
        /// <param name="logfile">是否需要将错误信息保存起来</param>
        public static void Show(string msg, string captoin,MessageBoxButtons but,MessageBoxIcon icon, bool logfile)
        {
            // The box is modal, so the caller blocks until the user dismisses it, and only then is
            // the message logged.
            MessageBox.Show(msg, captoin,but,icon);
            if (logfile)
            {
                WriteLog(msg);
            }
        }

        /// <summary>
        /// 将错误信息写入文件
        /// </summary>
        /// <param name="msg">错误信息</param>
        public static void WriteLog(string msg)
        {
            try
            {
                string filename = "LedAPI.log";
                // The header is written only on creation, so an existing log is never given a
                // second header.
                if (File.Exists(filename) == false)
                {
                    FileStream fs = new FileStream(filename, FileMode.CreateNew);
                    fs.Close();
                    using (StreamWriter sw = File.AppendText(filename))
                    {
                        sw.WriteLine("LEDAPI接口 设计：eltaria QQ10000000 时间：2017/04/14");
                    }
                }

                using (StreamWriter sw = File.AppendText(filename))
                {
                    sw.WriteLine(DateTime.Now.ToString() + "\t\t" + msg);
                }
            }
            catch
            {

            }
        }
    }
}
