/*
 * Test helpers that answer Windows Forms dialogs and check printed PDFs. Modal polls the open
 * forms from a pool-thread timer and, through BeginInvoke, records and answers each visible modal
 * form once on that form's own thread. WaitFor pumps messages on the calling thread until enough
 * answers are recorded. Pdf.Print snapshots the output folder, runs a job and returns the files
 * that appeared, remembering them so that Clean can delete them. Pages, Text and Barcodes run
 * command-line tools on one of those files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZXing;

namespace AllCanPaint.Tests
{
    /// <summary>Answers every modal form that opens while it lives, on the form's own thread (print jobs show
    /// their boxes from pool threads). Seen lists the message text, or the form's type name.</summary>
    sealed class Modal : IDisposable
    {
        /// <summary>
        /// Ticks every 100 ms on a pool thread. The queued delegates run only when the form's
        /// thread pumps messages, through a modal loop or WaitFor's DoEvents.
        /// </summary>
        readonly System.Threading.Timer timer;
        /// <summary>
        /// A form stays in OpenForms until it closes, so later ticks find it again; Add returns
        /// false for a form already queued, which answers it once.
        /// </summary>
        readonly HashSet<Form> done = new HashSet<Form>();
        public readonly List<string> Seen = new List<string>();

        public Modal(Action<Form> answer = null)
        {
            timer = new System.Threading.Timer(_ =>
            {
                try
                {
                    // ToList snapshots the forms, but the enumeration itself can still throw if a
                    // form opens or closes meanwhile.
                    foreach (var f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.Modal && f.Visible && f.IsHandleCreated && done.Add(f))
                            f.BeginInvoke((Action)(() =>
                            {
                                // Seen is written here on the form's thread and read by WaitFor on
                                // the test thread.
                                lock (Seen)
                                    Seen.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string ?? f.GetType().Name);
                                if (answer != null) answer(f); else f.Close();
                            }));
                }
                catch (InvalidOperationException) { } // the collection changed; next tick
            }, null, 100, 100);
        }

        public string[] WaitFor(int count, int seconds = 30)
        {
            for (var t = Stopwatch.StartNew(); t.Elapsed.TotalSeconds < seconds; Thread.Sleep(50))
            {
                // Forms owned by the test thread run their queued answer only while this pumps.
                Application.DoEvents();
                // WaitFor(1) returns as soon as one entry exists. After the time limit it returns
                // whatever was seen, so the caller's assert shows any shortfall.
                lock (Seen) if (Seen.Count >= count) break;
            }
            lock (Seen) return Seen.ToArray();
        }

        public void Dispose() => timer.Dispose();
    }

    static class Pdf
    {
        /// <summary>
        /// Path.Combine throws if HOME is unset.
        /// </summary>
        public static readonly string Dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        static readonly List<string> made = new List<string>();

        public static void Clean()
        {
            // Deletes only the files that Print returned.
            made.ForEach(File.Delete);
            made.Clear();
        }

        /// <summary>Runs the job and waits for the PDFs that the CUPS queue PDF writes for it.</summary>
        public static string[] Print(Action job, int count = 1)
        {
            Directory.CreateDirectory(Dir);
            // Only file names absent from this snapshot count as output of the job.
            var before = new HashSet<string>(Directory.GetFiles(Dir));
            job();
            string[] got = new string[0];
            // Polls every 200 ms for up to 60 seconds until count new files exist, ordering them
            // oldest first.
            for (var t = Stopwatch.StartNew(); got.Length < count && t.Elapsed.TotalSeconds < 60; Thread.Sleep(200))
                got = Directory.GetFiles(Dir).Where(f => !before.Contains(f)).OrderBy(File.GetLastWriteTimeUtc).ToArray();
            Thread.Sleep(1500); // cups-pdf closes the file; no further copy follows
            // Re-reading after the pause catches any extra file, so the equality check below fails
            // on surplus output.
            got = Directory.GetFiles(Dir).Where(f => !before.Contains(f)).OrderBy(File.GetLastWriteTimeUtc).ToArray();
            Assert.Equal(count, got.Length);
            made.AddRange(got);
            return got;
        }

        static string Run(string tool, string args)
        {
            var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, UseShellExecute = false });
            // Reads all of stdout before waiting, so a full pipe cannot block the child process.
            var s = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return s;
        }

        /// <summary>
        /// The pdfinfo line "Pages:   2" becomes "   2" after Substring(6), and then 2 after Trim.
        /// </summary>
        public static int Pages(string pdf) => int.Parse(Run("pdfinfo", $"\"{pdf}\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());

        public static string Text(string pdf) => Run("pdftotext", $"-layout \"{pdf}\" -");

        /// <summary>The barcodes on one page, read from a 200 dpi image of it.</summary>
        public static string[] Barcodes(string pdf, int page)
        {
            var png = Path.GetTempFileName();
            // -singlefile makes pdftoppm append ".png" to the given name, which is why the bitmap
            // is opened at png + ".png".
            Run("pdftoppm", $"-r 200 -png -singlefile -f {page} -l {page} \"{pdf}\" \"{png}\"");
            using (var bmp = new Bitmap(png + ".png"))
            {
                // AutoRotate also finds barcodes printed turned.
                var r = new BarcodeReader { AutoRotate = true };
                r.Options.TryHarder = true;
                r.Options.PossibleFormats = new[] { BarcodeFormat.CODE_128 };
                // DecodeMultiple yields null when nothing is found, giving an empty array. Sorting
                // makes comparisons independent of scan order.
                return (r.DecodeMultiple(bmp) ?? new Result[0]).Select(x => x.Text).OrderBy(x => x).ToArray();
            }
        }
    }
}
