using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AllCanPaint.Code;

namespace AllCanPaint.Tests
{
    /// <summary>One document laid out as the print job does it (PrintDll.ChargePrint, scale 1 unless given): per page the
    /// draw items and the texts as the page handler prints them ("第n/m页" and "$" page totals filled in).
    /// Mono's printer Graphics misplaces text drawn into a rectangle, so the PDFs carry the pages but not
    /// all of their text; the texts are read here.</summary>
    class Layout
    {
        public readonly List<List<PrintModel>> Items = new List<List<PrintModel>>();
        public readonly List<List<string>> Texts = new List<List<string>>();

        public Layout(PrintDll p, string djbh, decimal px = 1M)
        {
            const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var type = typeof(PrintDll).GetNestedType("CcqModel", F);
            var m = System.Activator.CreateInstance(type, true);
            void Set(string f, object v) => type.GetField(f, F).SetValue(m, v);
            Set("djbh", djbh);
            Set("printSource", new Dictionary<int, List<PrintModel>>());
            foreach (var f in new[] { "sql", "controls", "paper", "groupKey" })
                Set(f, typeof(PrintDll).GetField(f, F).GetValue(p));
            typeof(PrintDll).GetMethod("ChargePrint", F).Invoke(null, new[] { px, m });
            var pages = (Dictionary<int, List<PrintModel>>)type.GetField("printSource", F).GetValue(m);
            var sums = (Dictionary<int, Dictionary<string, decimal>>)type.GetField("sumValue", F).GetValue(m);
            var total = (int)type.GetField("totalPage", F).GetValue(m);
            foreach (var page in pages.OrderBy(x => x.Key))
            {
                Items.Add(page.Value);
                Texts.Add(page.Value.OfType<TextPrint>().Select(t => t.Title == "第{0}/{1}页" ? string.Format(t.Title, page.Key, total)
                    : sums != null && sums[page.Key].ContainsKey(t.Title) ? sums[page.Key][t.Title].ToString() : t.Title).ToList());
            }
        }
    }
}
