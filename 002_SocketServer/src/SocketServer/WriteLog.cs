/*
 * Appends timestamped messages to text files under a Log folder in the current directory on a
 * background thread, creating the folder and file on first use.
 */
namespace SocketServer {
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class WriteLog {
        static readonly object locker = new object();
        public static void Write(string msg, string logFile = "server") {
            Action LogMsg = () => {

                // The lock keeps concurrent writes from interleaving; any I/O error is swallowed,
                // so a failed message is dropped silently.
                lock (locker) try {
                    var basePath = Environment.CurrentDirectory + @"\Log\";
                    if (!Directory.Exists(basePath)) {
                        Directory.CreateDirectory(basePath);
                    }
                    // With the default name, the path becomes the current directory plus
                    // "\Log\server.log".
                    logFile = basePath + logFile + ".log";
                    if (!File.Exists(logFile)) {
                        FileStream fsn = new FileStream(logFile, FileMode.CreateNew);
                        fsn.Close();
                        using (StreamWriter writer = File.AppendText(logFile)) {
                            // A new file gets a fixed header line before its first entry.
                            writer.WriteLine("电子标签控制服务端");
                        }
                    }
                    using (StreamWriter writer = File.AppendText(logFile)) {
                        writer.WriteLine(DateTime.Now.ToString() + "\t\t" + msg);
                    }
                } catch {

                }
            };
            // Calls run on separate threads but write one at a time, so two messages may land in
            // either order.
            LogMsg.BeginInvoke(null, null);
        }
    }
}
