/*
 * Supports the console tests by building a fresh run of FrmMdiMain inside the test process. NewDir
 * gives each test its own temp folder, writes a copied INI with a free service port, and clears
 * the form's static key table, key-choice list and licence; Start then creates and shows the form
 * with its timer off. NewDir has to run before Start so the form starts against that folder and
 * INI. Get, Set and Call reach private fields and handlers by reflection. Modal drives modal
 * windows, Ask acts as a client of the console's service, Peer acts as the central server, and
 * Pump keeps the UI thread processing messages while the network tasks run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarbeLia;
using LEDControlDao;
using Newtonsoft.Json;
using RegServerControl;

namespace GarbeLia.Tests
{
    /// <summary>Plays the host around FrmMdiMain: a fresh working folder and INI, modal boxes answered, a loopback peer.</summary>
    static class Host
    {
        /// <summary>
        /// Module keys that tests compare with KeyTable and pass to ClassDesPwd.DesDecrypt; a fresh
        /// start gives every module Second, and a module moved to the old key gets First.
        /// </summary>
        public const string First = "<FIRST_DES_KEY>", Second = "<SECOND_DES_KEY>";
        /// <summary>
        /// Covers instance and static, public and non-public members, so private fields and
        /// handlers declared on the form's own type can be reached.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Passing a Type reads a static field with a null target, and passing an instance reads
        /// the field on its runtime type; an unknown name leaves GetField returning null, so the
        /// GetValue call throws.
        /// </summary>
        public static object Get(object o, string name) =>
            (o as Type ?? o.GetType()).GetField(name, All).GetValue(o is Type ? null : o);
        public static void Set(object o, string name, object v) =>
            (o as Type ?? o.GetType()).GetField(name, All).SetValue(o is Type ? null : o, v);
        /// <summary>
        /// The method is looked up by name only, so an overloaded name throws
        /// AmbiguousMatchException; event handlers are called with (null, null).
        /// </summary>
        public static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, All).Invoke(o, args);
        /// <summary>
        /// The form's static module-to-key dictionary; NewDir clears it and tests seed or read it
        /// directly.
        /// </summary>
        public static Dictionary<string, string> KeyTable => (Dictionary<string, string>)Get(typeof(FrmMdiMain), "keyOldNew");
        /// <summary>
        /// The running-info list is joined with newlines so tests can search the whole log with
        /// Contains.
        /// </summary>
        public static string Log(FrmMdiMain f) => string.Join("\n", ((ListBox)Get(f, "lstRunningInfo")).Items.Cast<string>());

        /// <summary>Fresh working folder with the shipped INI (service port changed to a free one), static state cleared.</summary>
        public static string NewDir(bool withDb = true)
        {
            // A GUID in the folder name keeps the INI and licence files of each test apart.
            string dir = Path.Combine(Path.GetTempPath(), "garbelia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Files the form opens by relative path now resolve inside the new folder.
            Environment.CurrentDirectory = dir;
            // The INI next to the test assembly is the template; its service port entry is swapped
            // for a free port so runs don't collide on the listening port.
            string ini = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WmsRegServerSet.INI"))
                .Replace("端口=6006", "端口=" + FreePort());
            // Without a database, everything from the [setting] section onward is dropped, so the
            // start finds no database settings.
            if (!withDb) ini = ini.Substring(0, ini.IndexOf("[setting]"));
            File.WriteAllText(Path.Combine(dir, "WmsRegServerSet.INI"), ini);
            // The form keeps its INI reader in a static field, so it is replaced here and no
            // longer points at a previous test's folder.
            FrmMdiMain.ini = new IniReadorWrite(Path.Combine(dir, "WmsRegServerSet.INI"));
            // Static tables outlive a test in the same process; once they are cleared, the next
            // start rebuilds them from the new INI.
            KeyTable.Clear();
            ((List<NewOrOld>)Get(typeof(FrmMdiMain), "NewOrOld")).Clear();
            // With the licence null, nothing is registered until the start or the test sets one.
            FrmMdiMain.rsInfo = null;
            return dir;
        }

        /// <summary>Starts the console as Program does (Load runs); the 1 s timer is left to the tests' direct calls.</summary>
        public static FrmMdiMain Start()
        {
            var f = new FrmMdiMain();
            // Show raises Load, which runs the start-up work the tests check.
            f.Show();
            ((Timer)Get(f, "timerBar")).Enabled = false;
            return f;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; only the number is kept after the
            // listener stops.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Builds a licence for this machine's id with two modules in a fixed order. The first,
        /// SKWMS, uses the given state, end date and forever flag. The second, DPS, is not
        /// purchased and shares the end date.
        /// </summary>
        public static RegStrInfo Licence(string end, bool forever = false, string state = "已购买") => new RegStrInfo
        {
            In_mid = FrmMdiMain.sysID, IP = "127.0.0.1", In_dwmch = "测试公司",
            DtRegInfo = new List<DataInfo>
            {
                new DataInfo { Remark = "SKWMS", Mkbh = "01", Mkmch = "仓储管理", State = state, Out_regDate = "2026-01-01", Out_endDate = end, Out_isRegForever = forever },
                new DataInfo { Remark = "DPS", Mkbh = "02", Mkmch = "播种系统", State = "未购买", Out_endDate = end }
            }
        };

        /// <summary>Pumps messages until the task ends (the listener thread reports through Invoke).</summary>
        public static T Pump<T>(Task<T> t)
        {
            // Waits up to ten seconds, and the loop keeps pumping because the service thread's
            // Invoke calls need the UI thread to run.
            var until = DateTime.Now.AddSeconds(10);
            while (!t.IsCompleted && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            // Result rethrows a faulted task's exception wrapped in AggregateException, which is
            // what Refused catches for a closed port.
            return t.Result;
        }

        /// <summary>A client of the service: sends each request on one connection, returns each reply.</summary>
        public static Task<string[]> Ask(int port, params string[] requests) => Task.Run(() =>
        {
            using (var c = new TcpClient())
            {
                c.Connect(IPAddress.Loopback, port);
                // Each Read waits at most five seconds, so a silent server fails the task instead
                // of hanging it.
                c.ReceiveTimeout = 5000;
                var s = c.GetStream();
                return requests.Select(r =>
                {
                    // Requests and replies are UTF-16 text; each request is matched with one Read
                    // of up to 8192 bytes as its reply, in order.
                    byte[] b = Encoding.Unicode.GetBytes(r), buf = new byte[8192];
                    s.Write(b, 0, b.Length);
                    return Encoding.Unicode.GetString(buf, 0, s.Read(buf, 0, buf.Length));
                }).ToArray();
            }
        });
    }

    /// <summary>Answers modal windows: message boxes are recorded and closed, other dialogs get the test's action.</summary>
    sealed class Modal : IDisposable
    {
        /// <summary>
        /// Text of every message box met, in order, so tests can assert what would have been shown.
        /// </summary>
        public readonly List<string> Boxes = new List<string>();
        readonly Timer timer = new Timer { Interval = 100 };
        /// <summary>
        /// Forms already handled; without this set, a window still open on the next tick would be
        /// handled twice.
        /// </summary>
        readonly HashSet<Form> seen = new HashSet<Form>();

        public Modal(Action<Form> dialog = null)
        {
            // Ticks run on the UI thread and still fire inside a modal loop, so the new window
            // shows up in Application.OpenForms.
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Skips the main form, hidden forms and forms already handled.
                    if (f is FrmMdiMain || !f.Visible || !seen.Add(f)) continue;
                    // Message boxes are recognised by runtime type name, their text is read from a
                    // private field, and they are closed. Any other form gets the test's action
                    // through BeginInvoke, so the action runs once the dialog is up, and the form
                    // is closed afterwards if it is still open.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        Boxes.Add((string)Host.Get(f, "msgbox_text"));
                        f.Close();
                    }
                    else
                        f.BeginInvoke((Action)(() => { dialog?.Invoke(f); if (!f.IsDisposed && f.Visible) f.Close(); }));
                }
            };
            // Polling starts at construction, so the Modal must exist before the call that opens a
            // modal window.
            timer.Start();
        }

        /// <summary>
        /// Disposing only stops the polling; forms that are still open stay open.
        /// </summary>
        public void Dispose() => timer.Dispose();
    }

    /// <summary>The central registration server played on 127.0.0.1:6007: reads one JSON request, answers one JSON reply.</summary>
    sealed class Peer : IDisposable
    {
        /// <summary>
        /// Binds the fixed loopback port the console contacts for the central server, so only one
        /// Peer can exist at a time.
        /// </summary>
        readonly TcpListener l = new TcpListener(IPAddress.Loopback, 6007);
        readonly Task<RegStrInfo> task;
        /// <summary>
        /// Blocks until the single request has been read and the reply written, and rethrows if
        /// that exchange failed.
        /// </summary>
        public RegStrInfo Request => task.Result;

        public Peer(RegStrInfo reply)
        {
            // ReuseAddress lets the next test bind the same port right after this listener stops.
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            // Accepts exactly one connection and reads one UTF-16 JSON request in a single Read of
            // up to 64 KiB. It replies with the given object as JSON and returns the parsed
            // request for the test to inspect.
            task = Task.Run(() =>
            {
                using (var c = l.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    byte[] buf = new byte[65536];
                    var req = JsonConvert.DeserializeObject<RegStrInfo>(Encoding.Unicode.GetString(buf, 0, s.Read(buf, 0, buf.Length)));
                    byte[] b = Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(reply));
                    s.Write(b, 0, b.Length);
                    return req;
                }
            });
        }

        /// <summary>
        /// Stopping frees the port, and if no client ever connected, the pending AcceptTcpClient
        /// fails and the task faults.
        /// </summary>
        public void Dispose() => l.Stop();
    }
}
