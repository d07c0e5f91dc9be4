/*
 * Runs the form-based server as a shared xUnit fixture on loopback, next to a fake HTTP controller
 * and the socket clients the tests drive it with. Host writes LedAPI.INI into a "run" folder,
 * makes that folder the current directory and starts a Controller on the control port. It then
 * creates FrmMain on a separate STA thread and blocks until the form is shown; tests reach the
 * form's private fields and methods by reflection and marshal UI work through Invoke. A pool timer
 * closes message boxes and queues their caption and text in Boxes. Dispose stops the service and
 * closes the form with its closing handlers removed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LEDControlDao;
using Newtonsoft.Json.Linq;
using SocketServer;
using Xunit;

namespace SocketServer.Tests
{
    /// <summary>
    /// Every test class in collection "002" gets this one Host instance, and xUnit runs those
    /// classes one after another, so they share the form, the ports and the working folder.
    /// </summary>
    [CollectionDefinition("002")]
    public class Collection002 : ICollectionFixture<Host> { }

    /// <summary>Plays the host: a working folder with LedAPI.INI on free loopback ports, FrmMain on its own UI thread
    /// (Load runs, the refused licence box is answered), modal boxes answered and recorded.</summary>
    public class Host : IDisposable
    {
        /// <summary>
        /// Private and public instance members alike, because the form's fields and handlers are
        /// reached by name.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// FreePort picks each port when the fixture is built, and each is written into LedAPI.INI,
        /// so the form listens where the tests connect.
        /// </summary>
        public readonly int ServerPort = FreePort(), ClientPort = FreePort(), HttpPort = FreePort(), CtrlPort = FreePort();
        /// <summary>
        /// The folder becomes the current directory, so relative names such as IPINDEX and
        /// Dapapi.log, here and in the tests, resolve inside it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "run");
        public readonly ConcurrentQueue<string> Boxes = new ConcurrentQueue<string>();
        public readonly Controller Ctrl;
        public FrmMain Form;
        readonly System.Threading.Timer closer;
        readonly Thread ui;

        public Host()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            // Clears files from an earlier run so the Load test reads only what this start wrote;
            // File.Delete does nothing for a file that is not there.
            foreach (var f in new[] { "IPINDEX", "Dapapi.log", "Dapapi.press" }) File.Delete(f);
            // The placeholders {0} to {3} take the four ports in field order, and the controller
            // is given id 1 at CtrlPort; the Load test checks that the form rewrites 调试 and
            // IPINDEX.
            File.WriteAllText("LedAPI.INI", string.Format("[服务器设置]\n服务器IP=127.0.0.1\n服务器接收端口={0}\n发送客户端端口={1}\n驿传接收端口={2}\n调试=1\n自动运行=0\n" +
                "[标签版本]\n版本=上尚\n[控制器设置]\nID=1\nIP=127.0.0.1\nPort={3}\nReIP=127.0.0.1\n灯颜色=2\n字符闪烁=0\n灯闪烁=1\nIPINDEX=0\n",
                ServerPort, ClientPort, HttpPort, CtrlPort));
            // Fires on a pool thread every 200 ms, starting after 200 ms. Tag marks a box as
            // handled, so a box still visible on the next tick is not queued twice. Close goes
            // through BeginInvoke because the box belongs to the UI thread.
            closer = new System.Threading.Timer(_ =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name.Contains("MessageBox") && f.IsHandleCreated && f.Visible && f.Tag == null)
                    {
                        f.Tag = "closed";
                        // Each entry is "caption|text"; the text comes from the private
                        // msgbox_text field, and if that field is absent the ?. yields null, which
                        // concatenates as empty.
                        Boxes.Enqueue(f.Text + "|" + f.GetType().GetField("msgbox_text", All)?.GetValue(f));
                        f.BeginInvoke(new Action(f.Close));
                    }
            }, null, 200, 200);
            // Started before the form, so posts made during Load or a service start find a
            // listener.
            Ctrl = new Controller(CtrlPort);
            var ready = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                // Built on the thread that runs its message loop, because WinForms controls must
                // be used from the thread that created them.
                Form = new FrmMain();
                // Set before Application.Run, so Load already reads this INI through an absolute
                // path.
                Set("ini", new IniReadorWrite(Path.Combine(Dir, "LedAPI.INI")));
                // Shown is raised after Load has finished, which releases the constructor's wait.
                Form.Shown += (s, e) => ready.Set();
                Application.Run(Form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // If the form is not shown within 30 s, the whole fixture fails.
            Assert.True(ready.Wait(30000), "FrmMain did not show");
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port. The listener is stopped before the number
            // is returned, so the form or a test can bind that port later.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Runs f on the UI thread and waits for it; an exception thrown inside reaches the caller
        /// through Invoke.
        /// </summary>
        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);
        public void Ui(Action a) => Form.Invoke(a);
        /// <summary>
        /// GetField returns null for a wrong name, and GetValue then throws NullReferenceException.
        /// </summary>
        public object Get(string name) => typeof(FrmMain).GetField(name, All).GetValue(Form);
        public void Set(string name, object v) => typeof(FrmMain).GetField(name, All).SetValue(Form, v);
        public object Call(string name, params object[] args) => typeof(FrmMain).GetMethod(name, All).Invoke(Form, args);
        public T Ctl<T>(string name) => (T)Get(name);
        /// <summary>
        /// The form's run log, one list item per line, read on the UI thread.
        /// </summary>
        public string Log() => Ui(() => string.Join("\n", Ctl<ListBox>("lstRunningInfo").Items.Cast<object>()));

        /// <summary>
        /// Polls every 20 ms until ms have passed, then checks cond one last time, so a condition
        /// that becomes true at the deadline still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                if (cond()) return true;
            return cond();
        }

        /// <summary>Dapapi.log lines written while the action runs.</summary>
        public static string Dapapi(Action a)
        {
            // The current length is the start offset, so only bytes appended while a() runs are
            // returned; a missing file counts as length 0.
            long start = File.Exists("Dapapi.log") ? new FileInfo("Dapapi.log").Length : 0;
            a();
            // FileShare.ReadWrite allows reading while the writer still holds the file;
            // OpenOrCreate keeps this from throwing when a() wrote nothing and the file never
            // existed.
            using (var s = new FileStream("Dapapi.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                s.Position = start;
                return new StreamReader(s).ReadToEnd();
            }
        }

        /// <summary>Mode and the service as 【启动】 sets them up after its licence check (FrmMain.cs:47-59, 驿传 :60-91).</summary>
        public void StartService(string verson)
        {
            // Verson is set before the UI work so that the handlers run in that mode.
            Set("Verson", verson);
            Ui(() =>
            {
                // Skips the bind while the listener thread from an earlier start is still alive,
                // so repeated calls across tests reuse one running server.
                if (!(Get("svrThread") is Thread t && t.IsAlive))
                {
                    var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // ReuseAddress lets a later start bind ServerPort again right after a stop has
                    // closed the previous socket.
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    s.Bind(new IPEndPoint(IPAddress.Loopback, ServerPort));
                    s.Listen(10);
                    Set("serverSocket", s);
                    // The form's private ListenClientConnect becomes the body of a background
                    // thread that accepts clients on serverSocket.
                    var th = new Thread((ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), Form, typeof(FrmMain).GetMethod("ListenClientConnect", All))) { IsBackground = true };
                    th.Start();
                    Set("svrThread", th);
                }
                // Puts the toolbar into its running state; Exit_IsRefusedWhileRunning relies on
                // tsButStop being enabled afterwards.
                Call("SetUIBut", true);
            });
            // Runs only while the form holds no yiChuan, so a second call in the same run posts
            // nothing to the controller.
            if (verson == "驿传" && Get("yiChuan") == null)
            {
                var ini = new IniReadorWrite(Path.Combine(Dir, "LedAPI.INI"));
                // Url points at the INI's controller address, which is the test Controller; Port
                // is the form's HttpPort field, where callbacks arrive.
                var yc = new YiChuan
                {
                    IP = ini.ReadValue("控制器设置", "ReIP", ""),
                    Url = "http://" + ini.ReadValue("控制器设置", "IP", "") + ":" + ini.ReadValue("控制器设置", "Port", ""),
                    Color = ini.ReadValue("控制器设置", "灯颜色", ""),
                    Port = (string)Get("HttpPort")
                };
                yc.StartListen();
                yc.SetColor();
                // Presses that arrive through YiChuan go to the form's private YiChuan_Mie
                // handler.
                yc.Mie += (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), Form, typeof(FrmMain).GetMethod("YiChuan_Mie", All));
                Set("yiChuan", yc);
                string msg;
                // && stops at the first call that fails, and msg then holds that call's message
                // for the assertion.
                Assert.True(yc.ContenctController(out msg) && yc.StartPolling(out msg) && yc.RemoveAllJob(out msg), msg);
            }
        }

        public void Dispose()
        {
            // The timer is stopped first so it no longer reaches into forms while they close.
            closer.Dispose();
            Ctrl.Dispose();
            // Invoke needs a window handle; if the form never got one, cleanup ends here.
            if (!Form.IsHandleCreated) return;
            // Stops the service so its sockets and listener threads are released before the form
            // closes.
            Ui(() => Call("tsButStop_Click", null, null));
            Ui(() => // ends the UI thread before the test domain unloads; FormClosed would call Environment.Exit
            {
                // CreateDelegate with a method name builds a delegate equal to the handler already
                // attached, so -= detaches it.
                Form.FormClosing -= (FormClosingEventHandler)Delegate.CreateDelegate(typeof(FormClosingEventHandler), Form, "FrmMain_FormClosing");
                Form.FormClosed -= (FormClosedEventHandler)Delegate.CreateDelegate(typeof(FormClosedEventHandler), Form, "FrmMain_FormClosed");
                Form.Close();
            });
            // Waits up to 5 s for Application.Run to return.
            ui.Join(5000);
        }
    }

    /// <summary>A check-station client: commands to the server port (UTF-16LE), presses received on the client port.</summary>
    public class Client : IDisposable
    {
        /// <summary>
        /// With ReceiveTimeout set, Read throws SocketException instead of blocking when the server
        /// stays silent.
        /// </summary>
        readonly Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 5000 };
        /// <summary>
        /// Binds to `from` on a port the OS chooses, so clients on different 127.0.0.x addresses
        /// appear as different check stations; the 32-byte greeting is "Server Say Hello", 16
        /// UTF-16 characters.
        /// </summary>
        public Client(int port, string from = "127.0.0.1") { s.Bind(new IPEndPoint(IPAddress.Parse(from), 0)); s.Connect(IPAddress.Loopback, port); Assert.Equal("Server Say Hello", Read(32)); }

        string Read(int n)
        {
            var b = new byte[n];
            // Loops until n bytes have arrived or the peer closes (Receive returns 0), because one
            // Receive may return fewer bytes.
            for (int got = 0; got < n;) { int r = s.Receive(b, got, n - got, SocketFlags.None); if (r == 0) break; got += r; }
            // Zero bytes left unfilled by a short read would decode as NUL characters, so they are
            // trimmed.
            return Encoding.Unicode.GetString(b).TrimEnd('\0');
        }

        /// <summary>
        /// 28 bytes is 14 UTF-16 characters, the length of "Server Say Yes".
        /// </summary>
        public string Send(string cmd) { s.Send(Encoding.Unicode.GetBytes(cmd)); return Read(28); }
        public void Dispose() => s.Close();

        /// <summary>Listens once on the client port; returns the label the server sends, after answering it.</summary>
        public static Task<string> AwaitPress(int port)
        {
            var l = new TcpListener(IPAddress.Loopback, port);
            // ReuseAddress lets the port of an earlier AwaitPress be listened on again at once.
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            return Task.Run(() =>
            {
                try
                {
                    // Poll takes microseconds, so this waits up to 8 s for a connection and
                    // returns null on timeout; finally stops the listener either way.
                    if (!l.Server.Poll(8000000, SelectMode.SelectRead)) return null;
                    using (var c = l.AcceptSocket())
                    {
                        c.ReceiveTimeout = 5000;
                        var b = new byte[1024];
                        // One Receive of up to 1024 bytes, decoded as UTF-16LE.
                        string label = Encoding.Unicode.GetString(b, 0, c.Receive(b));
                        c.Send(Encoding.Unicode.GetBytes("OK"));
                        return label;
                    }
                }
                finally { l.Stop(); }
            });
        }
    }

    /// <summary>The 驿传 HTTP controller on loopback: records every posted command, answers ok unless Reply says otherwise.</summary>
    public class Controller : IDisposable
    {
        readonly HttpListener l = new HttpListener();
        public readonly BlockingCollection<JObject> Posts = new BlockingCollection<JObject>();
        public Func<JObject, string> Reply = j => "{\"Status\":\"ok\"}";

        public Controller(int port)
        {
            // The prefix ends with "/" and matches every path under the root, so the path each
            // request used is kept in _path.
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            Task.Run(() =>
            {
                // After Dispose closes the listener, GetContext throws, the catch swallows the
                // exception, and IsListening ends the loop.
                while (l.IsListening)
                    try
                    {
                        var c = l.GetContext();
                        // A body that is not JSON throws into the catch, and that request is
                        // dropped without an answer.
                        var j = JObject.Parse(new StreamReader(c.Request.InputStream).ReadToEnd());
                        j["_path"] = c.Request.Url.AbsolutePath;
                        Posts.Add(j);
                        // Reply is read for each request, so a test can swap it while the
                        // controller runs.
                        var r = Encoding.UTF8.GetBytes(Reply(j));
                        c.Response.OutputStream.Write(r, 0, r.Length);
                        c.Response.Close();
                    }
                    catch (Exception) { }
            });
        }

        /// <summary>
        /// Next waits up to 5 s and returns null on timeout; Drain discards posts until 300 ms pass
        /// with none.
        /// </summary>
        public JObject Next() { JObject j; Posts.TryTake(out j, 5000); return j; }
        public void Drain() { JObject j; while (Posts.TryTake(out j, 300)) { } }
        public void Dispose() => l.Close();
    }
}
