/*
 * Tests of PrintDll against print plans in a MySQL database. Each test builds a PrintDll from a
 * plan id and a document number. Some tests check the page layout computed through Layout. Others
 * print to the "PDF" printer and inspect the files, or catch the dialogs raised with Modal. Tests
 * that change shared settings, the printer ini file or the gsetup mode, put them back in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AllCanPaint.Code;
using SqlRun;
using WMS;
using Xunit;

namespace AllCanPaint.Tests
{
    /// <summary>The host's calls into PrintDll against the plans in sql/allcanpaint.sql; jobs print to the CUPS queue PDF.</summary>
    public class PrintTests : IDisposable
    {
        public PrintTests()
        {
            // xUnit creates a new instance for every test, so the static connection string that
            // PrintDll reads is set before each one.
            PubVar.sqlstr = "Server=127.0.0.1;Port=3306;Database=allcanpaint;User ID=wms;Password=Wms#2026";
        }

        /// <summary>
        /// Runs after each test, so no PDF is left for the next test's snapshot.
        /// </summary>
        public void Dispose() => Pdf.Clean();

        static PrintDll Plan(string id, string djbh, int copies = 1)
        {
            var p = new PrintDll(id);
            // Sets the document number and copy count. SetPrintName then overrides any printer
            // mapped in PrintName.ini.
            p.SetDYCiShu(djbh, copies);
            p.SetPrintName("PDF");
            return p;
        }

        [Fact]
        public void A_missing_plan_is_refused()
        {
            using (var m = new Modal())
            {
                // The constructor alone raises the message box; nothing else may be shown.
                new PrintDll("NOPE");
                Assert.Equal(new[] { "请先设计打印方案" }, m.WaitFor(1));
            }
        }

        [Fact]
        public void Header_table_and_footer_print_over_two_pages()
        {
            var p = Plan("T1", "D001");
            var l = new Layout(p, "D001");
            Assert.Equal(2, l.Texts.Count);
            // Superset ignores order and duplicates. Page 1 must hold the header, its page total
            // and the first rows, while SP030 must open page 2.
            Assert.Superset(new[] { "D001", "华东客户", "第1/2页", "435.0", "商品编号", "商品名称", "数量", "SP001", "商品29", "页脚备注" }.ToHashSet(), l.Texts[0].ToHashSet());
            Assert.DoesNotContain("SP030", l.Texts[0]);
            Assert.Superset(new[] { "第2/2页", "385.0", "商品编号", "SP030", "商品40", "页脚备注" }.ToHashSet(), l.Texts[1].ToHashSet());
            // BandPrint pads page 2 with empty rows down to the depth of page 1; the bottom block sits below the grid.
            Assert.Equal(l.Items[0].OfType<LineRectanglePrint>().Count(), l.Items[1].OfType<LineRectanglePrint>().Count());
            var footer = l.Items[1].OfType<TextPrint>().Single(t => t.Title == "页脚备注");
            // The footer must start below the bottom edge of every grid rectangle.
            Assert.True(footer.Rec.Top > l.Items[1].OfType<LineRectanglePrint>().Max(r => r.Rec.Bottom));
            // On a printer half as wide as the design the footer keeps its place at half scale.
            var half = new Layout(p, "D001", 0.5M).Items[1].OfType<TextPrint>().Single(t => t.Title == "页脚备注");
            // The expected value is 1129 / 2 = 564 with integer division.
            Assert.Equal((1169 - 50 + 10) / 2, half.Rec.Top);

            // Single fails unless the job writes exactly one file.
            var pdf = Pdf.Print(p.print).Single();
            Assert.Equal(2, Pdf.Pages(pdf));
            // Page 2 carries the document number as a Code 128 barcode.
            Assert.Equal(new[] { "D001" }, Pdf.Barcodes(pdf, 2));
            Assert.Contains("华东客户", Pdf.Text(pdf));
            // The print must leave a BiaoGe XML file for D001 under Data.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Application.StartupPath, "Data"), "AllCanPaint.Uc.BiaoGe_D001_*.xml"));
        }

        [Fact]
        public void GroupKey_breaks_the_page_an_all_XiaoPiao_plan_prints_one_record_per_page_and_two_tables_print_all_rows()
        {
            var g = new Layout(new PrintDll("T2"), "D002");
            Assert.Equal(2, g.Texts.Count);
            // Plan T2 breaks the page on its group key: three records, then two.
            Assert.Equal(new[] { "SP001", "SP002", "SP003" }, g.Texts[0].Where(t => t.StartsWith("SP")));
            Assert.Equal(new[] { "SP004", "SP005" }, g.Texts[1].Where(t => t.StartsWith("SP")));

            var x = new Layout(new PrintDll("T4"), "D002");
            // Plan T4 gives five pages, and each page's first text is its one record code.
            Assert.Equal(new[] { "SP001", "SP002", "SP003", "SP004", "SP005" }, x.Texts.Select(t => t[0]));

            var two = new Layout(new PrintDll("T5"), "D002").Texts.Single();
            // Plan T5 fits on a single page. The second table's texts from its "grp" header on
            // hold both group rows.
            Assert.Equal(new[] { "grp", "数量", "A", "6", "B", "9" }, two.SkipWhile(t => t != "grp"));
        }

        [Fact]
        public void Two_copies_print_twice_and_the_next_job_still_prints()
        {
            // Two copies give two separate files of two pages each.
            var copies = Pdf.Print(Plan("T2", "D002", 2).print, 2);
            Assert.All(copies, f => Assert.Equal(2, Pdf.Pages(f)));

            var hd = Plan("T3", "D003");
            var l = new Layout(hd, "D003");
            // Plan T3 puts HD1 through HD5 on page 1 and HD6 on page 2.
            Assert.Equal(new[] { "HD1", "HD2", "HD3", "HD4", "HD5" }, l.Texts[0].Where(t => t.StartsWith("HD")));
            Assert.Equal(new[] { "HD6" }, l.Texts[1].Where(t => t.StartsWith("HD")));
            var pdf = Pdf.Print(hd.print).Single();
            Assert.Equal(2, Pdf.Pages(pdf));
            Assert.Equal(new[] { "HD6" }, Pdf.Barcodes(pdf, 2)); // turned 90°
        }

        [Fact]
        public void The_printer_comes_from_PrintName_ini_unless_SetPrintName_overrides_it()
        {
            var ini = Path.Combine(Application.StartupPath, "ini", "PrintName.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            // Maps plan T2 to a printer named NOSUCH, so printing raises a box whose text starts
            // with "打印TimerTick".
            File.WriteAllText(ini, "[PrintName]\nT2=NOSUCH\n");
            try
            {
                var p = new PrintDll("T2");
                p.SetDYCiShu("D002", 1);
                using (var m = new Modal())
                {
                    p.print();
                    Assert.StartsWith("打印TimerTick", m.WaitFor(1).Single());
                }
                p.SetPrintName("PDF");
                // On the same instance, SetPrintName overrides the ini mapping, and the job prints
                // normally.
                Assert.Equal(2, Pdf.Pages(Pdf.Print(p.print).Single()));
            }
            finally
            {
                // Deleted in finally so that no later test reads the mapping.
                File.Delete(ini);
            }
        }

        [Fact]
        public void The_print_dialog_chooses_a_page_range()
        {
            var p = new PrintDll("T1");
            // The third argument shows FrmPrintDialog before printing.
            p.SetDYCiShu("D001", 1, true);
            string shown = null;
            using (new Modal(f =>
            {
                var d = (FrmPrintDialog)f;
                shown = d.PrintName;
                // Choosing pages 2 to 2 of a two-page document must yield a one-page PDF.
                d.FromNum = d.ToNum = 2;
                ((Button)d.AcceptButton).PerformClick();
            }))
                Assert.Equal(1, Pdf.Pages(Pdf.Print(p.print).Single()));
            // Checked after Modal is disposed: the dialog showed the printer given by
            // SetPrintName.
            Assert.Equal("PDF", shown);
        }

        [Fact]
        public void Preview_opens_the_preview_dialog()
        {
            using (var m = new Modal())
            {
                Plan("T1", "D001").printPreView();
                Assert.Equal("PrintPreviewDialog", m.WaitFor(1)[0]);
                // Any warning box would add a non-dialog entry.
                Assert.All(m.Seen, s => Assert.EndsWith("Dialog", s)); // no warning box
            }
        }

        [Fact]
        public void Report_mode_reaches_the_FastReport_stand_in()
        {
            var db = new SqlExec(PubVar.sqlstr);
            // Switches gsetup to report mode. Both print and preview must then answer with the
            // same message; finally restores 'dll'.
            db.RunTSqlScalar("UPDATE dbo.gsetup SET shurz = 'report'");
            try
            {
                var p = Plan("T1", "D001");
                using (var m = new Modal())
                {
                    p.print();
                    p.printPreView();
                    Assert.Equal(new[] { "FastReport 报表打印不可用", "FastReport 报表打印不可用" }, m.WaitFor(2));
                }
            }
            finally
            {
                db.RunTSqlScalar("UPDATE dbo.gsetup SET shurz = 'dll'");
            }
        }

        [Fact]
        public void A_barcode_value_Code128_cannot_encode_is_reported()
        {
            using (var m = new Modal())
            {
                // A document number that Code 128 cannot encode raises an EENCODE message, yet one
                // page still prints.
                var pdf = Pdf.Print(Plan("T1", "坏码").print).Single();
                Assert.Contains("EENCODE", m.WaitFor(1).Single());
                Assert.Equal(1, Pdf.Pages(pdf));
            }
        }
    }
}
