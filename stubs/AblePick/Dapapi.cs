// Stand-in for the AblePick gateway API (Dapapi), a device that cannot be had here.
// Gateways are the IDs listed in IPINDEX ("ID Port IP" per line) of the working directory: they open and report
// status 7. Every call sent to a gateway appends one line to Dapapi.log in the working directory, e.g.
// AB_LB_DspStr(1,12,"    34",0,0). A button press is read from Dapapi.press ("gw node" per line, consumed) or
// queued by Press(); it is returned by AB_Tag_RcvUIDMsg / AB_Tag_RcvMsg with the text last shown on that tag
// (a 2- or 3-window label answers "C" + its two case digits + the quantity, the form the program reads).
// Node +252 / -252 = every tag on port 2 / port 1 of the gateway.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AblePick
{
    public static class Dapapi
    {
        private class Msg { public int Gw, Node; public short SubCmd, MsgType; public string Data, Uid; }

        private static readonly object sync = new object();
        private static readonly Queue<Msg> messages = new Queue<Msg>();
        private static readonly Dictionary<string, KeyValuePair<long, string>> shown = new Dictionary<string, KeyValuePair<long, string>>();
        private static long seq;

        /// <summary>Queues a tag event (default: confirm button, data = text last shown on the tag).</summary>
        public static void Press(int gw, int node, short subCmd = 6, short msgType = 0, string data = null, string uid = "")
        {
            lock (sync) messages.Enqueue(new Msg { Gw = gw, Node = node, SubCmd = subCmd, MsgType = msgType, Data = data ?? LastShown(gw, node), Uid = uid ?? "" });
        }

        /// <summary>Text last shown on a tag, directly or by a broadcast to its port.</summary>
        public static string LastShown(int gw, int node)
        {
            lock (sync)
            {
                KeyValuePair<long, string> a, b;
                shown.TryGetValue(gw + " " + node, out a);
                shown.TryGetValue(gw + " " + (node < 0 ? -252 : 252), out b);
                return (a.Key >= b.Key ? a.Value : b.Value) ?? "";
            }
        }

        private static bool Listed(int gw)
        {
            try
            {
                return File.Exists("IPINDEX") && File.ReadAllLines("IPINDEX")
                    .Select(l => l.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                    .Any(f => f.Length >= 3 && f[0] == gw.ToString());
            }
            catch (IOException) { return false; }
        }

        private static int Send(int gw, string call, params object[] args)
        {
            string line = call + "(" + string.Join(",", args.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a))) + ")";
            lock (sync) File.AppendAllText("Dapapi.log", DateTime.Now.ToString("HH:mm:ss.fff") + " " + line + Environment.NewLine, new UTF8Encoding(false));
            return Listed(gw) ? 1 : -1;
        }

        private static int Show(int gw, int node, string text, string call, params object[] args)
        {
            lock (sync) shown[gw + " " + node] = new KeyValuePair<long, string>(++seq, text);
            return Send(gw, call, args);
        }

        private static Msg Next()
        {
            lock (sync)
            {
                if (File.Exists("Dapapi.press"))
                    try
                    {
                        // taken over (renamed) before it is read: a line appended meanwhile starts a new Dapapi.press
                        string taken = "Dapapi.press." + (++seq);
                        File.Move("Dapapi.press", taken);
                        string[] lines = File.ReadAllLines(taken);
                        File.Delete(taken);
                        foreach (string l in lines)
                        {
                            string[] f = l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            int gw, node;
                            if (f.Length >= 2 && int.TryParse(f[0], out gw) && int.TryParse(f[1], out node)) Press(gw, node);
                        }
                    }
                    catch (IOException) { }
                return messages.Count > 0 ? messages.Dequeue() : null;
            }
        }

        private static int Copy(string text, byte[] buf)
        {
            byte[] b = Encoding.ASCII.GetBytes(text ?? "");
            int n = Math.Min(b.Length, buf.Length);
            Array.Clear(buf, 0, buf.Length);
            Array.Copy(b, buf, n);
            return n;
        }

        public static int AB_API_Open() { return 0; }
        public static int AB_API_Close() { return 0; }
        public static int AB_GW_Open(int gw) { return Send(gw, "AB_GW_Open", gw) > 0 ? 0 : -1; }
        public static int AB_GW_Status(int gw) { return Listed(gw) ? 7 : 0; }
        public static int AB_GW_TagDiag(int gw, int port) { return Send(gw, "AB_GW_TagDiag", gw, port); }
        public static int AB_GW_RcvMsg(int gw, byte[] buf) { return 0; }

        /// <summary>Counts the button codes (non-zero bytes) of a no-light push message.</summary>
        public static int AB_GW_RcvButton(byte[] data, ref int cnt) { return data.Take(cnt).Count(b => b != 0); }

        public static int AB_Tag_RcvMsg(ref int gw, ref int node, ref short subCmd, ref short msgType, byte[] data, ref short dataCnt)
        {
            Msg m = Next();
            if (m == null) return 0;
            gw = m.Gw; node = m.Node; subCmd = m.SubCmd; msgType = m.MsgType;
            dataCnt = (short)Copy(m.Data, data);
            return 1;
        }

        public static int AB_Tag_RcvUIDMsg(ref int gw, ref int node, ref short subCmd, ref short msgType, ref int bufIndex, ref int arrowIndex, byte[] data, byte[] uid, ref int dataCnt)
        {
            Msg m = Next();
            if (m == null) return 0;
            gw = m.Gw; node = m.Node; subCmd = m.SubCmd; msgType = m.MsgType; bufIndex = 0; arrowIndex = 0;
            dataCnt = Copy(m.Data, data);
            Copy(m.Uid, uid);
            return 1;
        }

        public static int AB_LB_DspNum(int gw, int node, int value, byte dot, short interval)
        { return Show(gw, node, interval == -3 ? "" : value.ToString(), "AB_LB_DspNum", gw, node, value, dot, interval); }
        public static int AB_LB_DspStr(int gw, int node, string text, byte dot, short interval)
        { return Show(gw, node, interval == -3 ? "" : text, "AB_LB_DspStr", gw, node, text, dot, interval); }
        public static int AB_2W_LB_DspNum(int gw, int node, int caseUnit, int pieceUnit, byte dot, int interval)
        { return Show(gw, node, interval == -3 ? "" : "C" + caseUnit.ToString("00") + pieceUnit, "AB_2W_LB_DspNum", gw, node, caseUnit, pieceUnit, dot, interval); }
        public static int AB_3W_LB_DspNum(int gw, int node, string row, string col, int value, byte dot, int interval)
        { return Show(gw, node, interval == -3 ? "" : "C" + row + col + value, "AB_3W_LB_DspNum", gw, node, row, col, value, dot, interval); }
        public static int AB_AHA_DspStr(int gw, int node, string text, byte beConfirm, byte digitSta)
        { return Show(gw, node, text, "AB_AHA_DspStr", gw, node, text, beConfirm, digitSta); }
        public static int AB_AHA_ClrDsp(int gw, int node) { return Show(gw, node, "", "AB_AHA_ClrDsp", gw, node); }
        public static int AB_LB_DspAddr(int gw, int node) { return Show(gw, node, "", "AB_LB_DspAddr", gw, node); }
        public static int AB_TAG_Reset(int gw, int node) { return Show(gw, node, "", "AB_TAG_Reset", gw, node); }
        public static int AB_LED_Dsp(int gw, int node, byte sta, byte interval) { return Send(gw, "AB_LED_Dsp", gw, node, sta, interval); }
        public static int AB_LED_Status(int gw, int node, byte color, byte sta) { return Send(gw, "AB_LED_Status", gw, node, color, sta); }
        public static int AB_BUZ_On(int gw, int node, byte type) { return Send(gw, "AB_BUZ_On", gw, node, type); }
        public static int AB_AHA_BUZ_On(int gw, int node, short type) { return Send(gw, "AB_AHA_BUZ_On", gw, node, type); }
        public static int AB_DIO_SetDO(int gw, int node, int channel, int status) { return Send(gw, "AB_DIO_SetDO", gw, node, channel, status); }
        public static int AB_TAG_RFID(int gw, int node, byte on, byte saveMode) { return Send(gw, "AB_TAG_RFID", gw, node, on, saveMode); }
    }
}
