using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AblePick;
using CalvaRia;
using CalvaRia.Bel;
using CalvaRia.Del;
using MySqlConnector;

namespace CalvaRia.Tests
{
    /// <summary>Shared set-up of the CalvaRia tests: seed data, settings, tips and reflection.</summary>
    static class Cal
    {
        public const string Conn = "Server=127.0.0.1;Port=3306;User ID=wms;Password=Wms#2026;CharacterSet=utf8mb4";
        public static readonly List<string> Tips = new List<string>();
        /// <summary>The AblePick stand-in's lock, under which it appends to Dapapi.log.</summary>
        static readonly object Sync = typeof(Dapapi).GetField("sync", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>Reloads the seed rows, points the program at 127.0.0.1 and returns a fresh engine.</summary>
        public static LightTaskHelper NewHelper()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // retried: a stand-in call of the engine just stopped may still hold them open (Mono sharing violation)
            Until(() => { File.WriteAllText("IPINDEX", "1 4660 127.0.0.1"); File.Delete("Dapapi.log"); return true; });
            Exec(File.ReadAllText("sql/calvaria_seed.sql"));
            CreateConnection.LempSqlStr = Db("Data Source=127.0.0.1,3306;Initial Catalog=calvaria_label;User ID=wms;Password=Wms#2026");
            CreateConnection.TaskSqlStr = Db("Data Source=127.0.0.1,3306;Initial Catalog=calvaria_task;User ID=wms;Password=Wms#2026");
            GlobalSetting.cj = EBqCj.ShangShang;
            OnlyOne.Intence.JPSFactory.Clear();
            OnlyOne.Intence.DPSFactory.Clear();
            LightDataRecord.GateLempData.Clear();
            LightTaskHelper.GatewayState.Clear();
            LightTaskHelper.GatewayState[1] = 7;
            while (QueTips.Tips.TryDequeue(out _)) { }
            Tips.Clear();
            lock (Sync) // the stand-in's shown texts and queued presses are static: none of a former test's are left
                foreach (var f in new[] { "shown", "messages" })
                {
                    var o = typeof(Dapapi).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                    o.GetType().GetMethod("Clear").Invoke(o, null);
                }
            var lt = new LightTaskHelper();
            lt.GatewayIDs.Add(1); // as FrmMain reads IPINDEX
            return lt;
        }

        /// <summary>StartJPS as FrmMain's 拣货任务执行 calls it after the registration check: with a fresh JPS token.</summary>
        public static void Start(LightTaskHelper lt)
        {
            lt.ctsJPS = new CancellationTokenSource();
            lt.tokenJPS = lt.ctsJPS.Token;
            lt.StartJPS();
        }

        /// <summary>StopJPS as FrmMain calls it, then waits for a pull still running to end.</summary>
        public static void Stop(LightTaskHelper lt)
        {
            lt.StopJPS();
            Until(() => (int)Get(lt, "sqlLock") == 0);
        }

        /// <summary>CAL_DB=prefix_ runs against private copies of the two databases (parallel runs on one machine).</summary>
        public static string Db(string sql) => sql.Replace("calvaria_", Environment.GetEnvironmentVariable("CAL_DB") ?? "calvaria_");

        public static void Exec(string sql)
        {
            using (var c = new MySqlConnection(Conn)) { c.Open(); new MySqlCommand(Db(sql), c).ExecuteNonQuery(); }
        }

        public static object Scalar(string sql)
        {
            using (var c = new MySqlConnection(Conn)) { c.Open(); return new MySqlCommand(Db(sql), c).ExecuteScalar(); }
        }

        /// <summary>Polls f (the engine's dictionaries are read while its threads write them: a throw counts as not yet).</summary>
        public static bool Until(Func<bool> f, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); ; Thread.Sleep(50))
            {
                try { if (f()) return true; } catch (Exception) { }
                if (DateTime.Now > end) return false;
            }
        }

        /// <summary>Waits for a tip containing the text.</summary>
        public static bool Tip(string text, int ms = 20000) => Until(() =>
        {
            while (QueTips.Tips.TryDequeue(out var q)) Tips.Add(q.Msg);
            return Tips.Any(t => t.Contains(text));
        }, ms);

        public static string Dump() { Tip("\u0001", 0); return string.Join("|", Tips); }

        public static object Get(object o, string field) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        public static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

        /// <summary>
        /// Lines of Dapapi.log (the AblePick stand-in's record of every display call), read under the stand-in's lock:
        /// under Mono a read while the engine appends makes that display call fail (sharing violation), its line lost.
        /// </summary>
        public static string[] Log() { lock (Sync) return File.Exists("Dapapi.log") ? File.ReadAllLines("Dapapi.log") : new string[0]; }
    }
}
