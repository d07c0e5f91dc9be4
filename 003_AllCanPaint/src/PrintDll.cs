/*
 * Lays out and prints documents from a print scheme stored in the database. The constructor loads
 * the paper size, rotation flag, grouping column and ordered layout controls for a scheme ID, or
 * hands everything to ReportPrint when the gsetup setting reads "report". print copies the
 * instance state into a CcqModel and puts it on a static queue. A 50 ms timer drains that queue
 * one job at a time on a background task, guarded by lockNum. For each job, ChargePrint runs every
 * control's SQL with the document number and builds, page by page, lists of text, barcode, box and
 * line items plus per-page totals; the PrintPage handler only replays those lists, EndPrint
 * re-queues the job for extra copies, and printPreView runs the same layout synchronously into a
 * preview dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows.Forms;
using AllCanPaint.Code;
using AllCanPaint.Uc;
using MessageBoxShowSpace;
using SqlRun;
using WMS;
using WMS.Class;
using FastReportImport;
using System.IO;

namespace AllCanPaint
{
    /// <summary>
    /// Each instance holds one scheme's settings, and the static members run a single print
    /// pipeline shared by every instance in the process. A queued job carries its own copy of the
    /// settings in a CcqModel, so changing an instance after print has no effect on jobs already
    /// queued.
    /// </summary>
    public class PrintDll
    {
        /// <summary>
        /// Busy flag for the print pipeline: 0 means free and 1 means a job is being laid out or
        /// printed. It is set by Interlocked.Exchange in Timer_Tick and set back to 0 on an empty
        /// queue, a cancelled dialog, in EndPrint, or in the outer catch.
        /// </summary>
        private static int lockNum = 0;

        /// <summary>
        /// Snapshot of one print job. It is filled from a PrintDll instance by print, or from a
        /// previous copy in EndPrint, and then mutated by ChargePrint and the PrintDocument event
        /// handlers while that job prints.
        /// </summary>
        private class CcqModel
        {
            internal int yeMa;//页面index
            internal int nowCs;//当前打印次数
            internal int nowRowIndex;//第几行打印数据
            internal int totalPage;//总页数
            /// <summary>
            /// Page number (starting at 1) mapped to the drawing items ChargePrint built for that
            /// page; PrintPage looks pages up here by yeMa.
            /// </summary>
            internal Dictionary<int, List<PrintModel>> printSource;
            /// <summary>
            /// Page number mapped to the total text (such as "Sum$qty") and its running value on
            /// that page. It stays null unless some text box contains '$', and PrintPage uses null
            /// to mean there are no totals.
            /// </summary>
            internal Dictionary<int, Dictionary<string, decimal>> sumValue;
            /// <summary>
            /// Page range chosen in FrmPrintDialog. BeginPrint treats 0 or an out-of-range value as
            /// "from the first page" or "to the last page".
            /// </summary>
            internal int fromPage;
            internal int toPage;
            internal bool isRotate;
            internal string printName;
            internal bool isShowPrintDialog;
            internal PaperSize paper;
            internal List<BaseControl> controls;
            internal SqlExec sql;
            internal string djbh = "";
            /// <summary>
            /// Number of copies wanted. BeginPrint counts copies in nowCs, and EndPrint re-queues
            /// the job until nowCs reaches this value.
            /// </summary>
            internal int daYinCs = 1;
            internal string groupValue = "";    //分组字段值
            internal string groupKey = "";  //分组字段
        }

        /// <summary>
        /// Created once by Start and never disposed; its callback drives Timer_Tick every 50 ms.
        /// </summary>
        private static System.Threading.Timer timer = null;

        /// <summary>
        /// Jobs waiting to print, in FIFO order. Both print and EndPrint enqueue here, and only
        /// Timer_Tick dequeues.
        /// </summary>
        private static readonly ConcurrentQueue<CcqModel> CdSource = new ConcurrentQueue<CcqModel>();


        private static int isStart = 0;

        /// <summary>
        /// Starts the polling timer on first use. The due time is 0 and the period is 50 ms, so the
        /// queue is checked right away and then about 20 times a second for the life of the
        /// process.
        /// </summary>
        private static void Start()
        {

            if (isStart == 0 || timer == null)
            {
                timer =new System.Threading.Timer(d=> {
                    Timer_Tick(new object(), new EventArgs());
                    },null,0,50);
                isStart = 1;
            }

        }


        /// <summary>
        /// Takes at most one job from the queue and prints it synchronously. Ticks that arrive
        /// while a job is running return at once because lockNum is still 1. The sender and event
        /// arguments are placeholders created by the timer callback.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e1)
        {
            // Each tick runs on its own task, so a job that takes longer than 50 ms does not block
            // the timer; the lockNum check is what keeps those tasks from printing two jobs at
            // once.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    //完成此轮打印后改变lockNum为此轮循环未进入状态,该段代码不封闭,引起了单号拦截无法输出
                    if (Interlocked.Exchange(ref lockNum, 1) == 1)
                    {
                        return;
                    }
                    // On an empty queue TryDequeue leaves model null; the lock must be released
                    // here, or no later job would ever be taken.
                    CdSource.TryDequeue(out CcqModel model);
                    if (model == null)
                    {
                        Interlocked.Exchange(ref lockNum, 0);
                        return;
                    }
                    // The document number is written through the error logger, wrapped in an
                    // Exception, as a trace of which job started.
                    LogHelper.WriteErrorMsg("打印单号", new Exception(model.djbh));
                    // StandardPrintController sends pages straight to the printer without a
                    // progress window, so Print returns only after the whole document has been
                    // produced.
                    StandardPrintController controller = new StandardPrintController();
                    PrintDocument printDocument = new PrintDocument { PrintController = controller };
                    if (!string.IsNullOrWhiteSpace(model.printName))
                    {
                        printDocument.PrinterSettings.PrinterName = model.printName;
                    }
                    // When the dialog is on, the user can change the printer and the page range.
                    // Cancelling drops this job entirely, and the lock is released so the next job
                    // can start.
                    if (model.isShowPrintDialog)
                    {
                        var frm = new FrmPrintDialog { PrintName = printDocument.PrinterSettings.PrinterName };
                        if (frm.ShowDialog() != DialogResult.OK)
                        {
                            Interlocked.Exchange(ref lockNum, 0);
                            return;
                        }
                        model.fromPage = frm.FromNum;
                        model.toPage = frm.ToNum;
                        printDocument.PrinterSettings.PrinterName = frm.PrintName;
                    }
                    else
                    {
                        // Zero means "no limit"; BeginPrint turns it into the first and last page
                        // once totalPage is known.
                        model.fromPage = 0;
                        model.toPage = 0;
                    }
                    {   //2017年10月14日 19:20:04 采用此种嵌套型函数控制页面定位更加精确
                        // Page bounds for the selected printer, in hundredths of an inch, the same
                        // unit as PaperSize.
                        RectangleF printerBounds = printDocument.DefaultPageSettings.Bounds;   
                        // Scale from the designed paper width to the printer's page width. For
                        // example, bounds width 400 and paper width 800 give 0.5. A zero paper
                        // width makes this decimal division throw, and the outer catch logs it.
                        decimal percent = (decimal)printerBounds.Width / model.paper.Width;
                        // Custom paper scaled by the same factor. With percent 0.5, an 800 x 1200
                        // design becomes 400 x 600. RawKind 0 marks the size as custom.
                        PaperSize customPaper = new PaperSize("ZDY", (int)(model.paper.Width * percent), (int)(model.paper.Height * percent)) { RawKind = 0 };
                        printDocument.DefaultPageSettings.PaperSize = customPaper;
                        printDocument.PrinterSettings.DefaultPageSettings.PaperSize = customPaper;
                        // Layout coordinates are multiplied by this factor but never enlarged: a
                        // printer wider than the design (for example percent 1.25) still lays out
                        // at 1:1.
                        ChargePrint(percent>decimal.One?decimal.One:percent, model);
                        // Counters used during layout are reset, because the page handlers reuse
                        // the same model fields to step through pages.
                        model.nowRowIndex = 0;
                        model.yeMa = 0;
                        model.groupValue = "";
                        // Replays the precomputed item list for one page. Nothing is queried or
                        // measured here; every position was fixed by ChargePrint.
                        printDocument.PrintPage += (obj, e) =>
                        { try {
                            // Moving the origin down by the page height and rotating by -90
                            // degrees maps a design point (x, y) to (y, height - x), so the layout
                            // is drawn turned onto the portrait page.
                            if (model.isRotate)
                            {
                                e.Graphics.TranslateTransform(0, e.PageBounds.Height);
                                e.Graphics.RotateTransform(-90);
                            }
                            e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                            e.Graphics.Clear(Color.White);
                            // yeMa starts at fromPage - 1 (set in BeginPrint), so the first call
                            // draws page fromPage.
                            model.yeMa++;
                            var pm = new List<PrintModel>();
                            model.printSource.TryGetValue(model.yeMa, out pm);
                            // sumValue exists only when the scheme has total fields; in that case
                            // the totals for this page are fetched alongside its items.
                            var isSum = model.sumValue != null;
                            var sumDict = new Dictionary<string, decimal>();
                            if (isSum)
                            {
                                model.sumValue.TryGetValue(model.yeMa, out sumDict);
                            }
                            if (pm == null)
                            {
                                MessageBox.Show("m没有获取值");
                            }
                            foreach (var mx in pm)
                            {
                                if (mx is TextPrint textPrint)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    // The page-number placeholder produced for a "yema" text box
                                    // is filled here, because totalPage is only known after
                                    // layout. Page 2 of 5 prints as 第2/5页.
                                    var str = textPrint.Title == "第{0}/{1}页" ? string.Format(textPrint.Title, model.yeMa, model.totalPage) : textPrint.Title ?? "";
                                    // A text equal to a total key, such as "Sum$qty", is replaced
                                    // by that page's accumulated value for the qty column.
                                    str = isSum && sumDict.Keys.Contains(str) ? sumDict[str].ToString() : str;
                                    e.Graphics.DrawString(str, textPrint.Font, textPrint.Brush,
                                        textPrint.Rec, textPrint.Format);


                                }
                                else if (mx is PicturePrint picturePrint)
                                {
                                    // Barcodes are drawn with bicubic scaling and SourceCopy, so
                                    // the image's own pixels replace what is underneath instead of
                                    // being blended.
                                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    e.Graphics.CompositingMode = CompositingMode.SourceCopy;
                                    e.Graphics.DrawImage(picturePrint.Pic, picturePrint.Rec);
                                }
                                else if (mx is RectanglePrint rectanglePrint)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    e.Graphics.DrawRectangle(rectanglePrint.Pen, rectanglePrint.Rec);
                                }
                                else if (mx is LineRectanglePrint linePrintRec)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    // A LineRectanglePrint draws only the bottom edge and then the
                                    // right edge of its cell. Neighbouring cells therefore share
                                    // edges, and the table's top and left sides come from separate
                                    // LinePrint items.
                                    e.Graphics.DrawLine(linePrintRec.Pen, linePrintRec.Rec.X, linePrintRec.Rec.Y + linePrintRec.Rec.Height,
                                        linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y + linePrintRec.Rec.Height);
                                    e.Graphics.DrawLine(linePrintRec.Pen, linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y,
                                        linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y + linePrintRec.Rec.Height);
                                }else if (mx is LinePrint linePrint)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    // A LinePrint uses Rec.X and Rec.Y as the start point and
                                    // Rec.Width and Rec.Height as the end point, not as sizes. For
                                    // example, Rectangle(minX, lineTop, minX + printW, lineTop) is
                                    // a horizontal line.
                                    e.Graphics.DrawLine(linePrint.Pen, linePrint.Rec.X, linePrint.Rec.Y, linePrint.Rec.Width, linePrint.Rec.Height);
                                }else if (mx is LabelPrint label)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    // A label model is printed as a solid black filled block.
                                    e.Graphics.FillRectangle(label.Brush,label.Rec);
                                }
                            }

                            // Printing stops after page toPage. With toPage 3, page 2 sets true (2
                            // < 3) and page 3 sets false.
                            e.HasMorePages = model.yeMa < model.toPage;

                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteErrorMsg("生成打印任务",ex,true);
                            e.HasMorePages = false;
                        } };
                        // Runs once per Print call, before the first page, and clamps the
                        // requested range to the pages ChargePrint produced.
                        printDocument.BeginPrint += (obj, e) =>
                        {
                            if (model == null)
                            {
                                MessageBox.Show("出大事了！");
                                e.Cancel = true;
                            }
                            // Counts this run as one copy; EndPrint compares the count with
                            // daYinCs.
                            model.nowCs++;
                            if (model.fromPage > model.totalPage)
                            {
                                model.fromPage = model.totalPage;
                            }
                            // Example: totalPage 5 and fromPage 2 give yeMa 1, so the first page
                            // drawn is 2. fromPage 0 gives -1, which is raised to 0.
                            model.yeMa = model.fromPage - 1;
                            if (model.yeMa < 0)
                            {
                                model.yeMa = 0;
                            }
                            // With no dialog toPage is 0, so all totalPage pages print.
                            if (model.toPage == 0 || model.toPage > model.totalPage)
                            {
                                model.toPage = model.totalPage;
                            }
                        };
                        // Runs after the last page. While copies remain, a fresh job is queued
                        // carrying the current copy count. With daYinCs 3, runs end with nowCs 1
                        // and 2 and re-queue; the run ending with 3 stops.
                        printDocument.EndPrint += (obj, e) =>
                        {
                            if (model.nowCs < model.daYinCs)
                            {
                                // The copy starts with empty pages, a zero range and no totals, so
                                // the next tick redoes the dialog (if enabled) and the whole
                                // layout, including the database queries.
                                CcqModel m = new CcqModel
                                {
                                    djbh = model.djbh,
                                    daYinCs = model.daYinCs,
                                    nowCs = model.nowCs,
                                    nowRowIndex = 0,
                                    totalPage = 0,
                                    yeMa = 0,
                                    printSource = new Dictionary<int, List<PrintModel>>(),
                                    isRotate = model.isRotate,
                                    isShowPrintDialog = model.isShowPrintDialog,
                                    paper = model.paper,
                                    printName = model.printName,
                                    sql = model.sql,
                                    controls = model.controls,
                                    fromPage = 0,
                                    toPage = 0,
                                    groupKey = model.groupKey
                                };
                                // The copy is queued before the lock is released, so it waits
                                // behind any jobs already queued rather than jumping ahead of
                                // them.
                                CdSource.Enqueue(m);
                                Interlocked.Exchange(ref lockNum, 0);
                            }
                            else
                            {
                                // The last copy has been printed; the lock is released for the
                                // next job, as it is above once the next copy is queued.
                                Interlocked.Exchange(ref lockNum, 0);
                            }
                        };
                        // Orientation stays portrait; any turn to landscape is done by the
                        // transform in PrintPage when isRotate is set.
                        printDocument.DefaultPageSettings.Landscape = false;
                        // Runs BeginPrint, then PrintPage for each page, then EndPrint, on this
                        // task thread before returning.
                        printDocument.Print();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this job frees the pipeline so later jobs still print.
                    Interlocked.Exchange(ref lockNum, 0);
                    // Messages containing the token EENCODE are shown to the user as a barcode
                    // data warning; every other error is only logged.
                    if (ex.Message.Contains("EENCODE"))
                    {
                        MessageBoxShow.ShowWarn("打印出错:条码数据异常请检查!\r\n"+ex.Message);
                    }else
                    {
                        LogHelper.WriteErrorMsg("打印TimerTick",ex,true);
                    }
                }
            });
        }

        /// <summary>
        /// Instance state that print copies into each queued job; SetDYCiShu resets the row and
        /// page counters before a new document.
        /// </summary>
        private string djbh { get; set; }
        private int yeMa;//新加 记录页码--当前页
        private int nowCs;//新加 记录页码--当前打印次数

        private readonly List<BaseControl> controls = new List<BaseControl>();
        private int nowRowIndex;//新加 记录页码--记录当前行数
        private int totalPage;//当前记录页码--总页数    
        /// <summary>
        /// Prepares the next print for document djbh with num copies and sets whether the print
        /// dialog appears. A call with only two arguments binds to the overload below instead,
        /// which leaves isShowPrintDialog unchanged.
        /// </summary>
        public void SetDYCiShu(string djbh, int num = 1, bool isShowDialog = false)
        {
            nowCs = 0;
            yeMa = 0;
            nowRowIndex = 0;
            this.djbh = djbh;
            daYinCs = num;
            isShowPrintDialog = isShowDialog;
        }
        /// <summary>
        /// Same as the overload above, except that it keeps whatever dialog setting the instance
        /// already has.
        /// </summary>
        public void SetDYCiShu(string djbh, int num)
        {
            nowCs = 0;
            yeMa = 0;
            nowRowIndex = 0;
            this.djbh = djbh;
            daYinCs = num;
        }
        private int daYinCs = 1;//打印打印次数
        private bool isShowPrintDialog = false;
        private bool isRotate = false;
        private string printName = "";
        /// <summary>
        /// Design paper size from the scheme's summary row; it stays null when the constructor
        /// finds no scheme.
        /// </summary>
        private PaperSize paper;
        private int fromPage = 0; //打印起始页码
        private int toPage = 0; //打印结束页码
        private string groupKey = ""; //分组打印条件

        private static void ChargePrint(decimal px, CcqModel model)
        {
            try
            {
                int yeMa = 1; //页码
                model.nowRowIndex = 0;
                var strData = new Dictionary<string, DataTable>();
                // The loop body runs on this thread one control at a time, in TabIndex order;
                // results are keyed by control Name, so two controls with the same Name make Add
                // throw.
                foreach (var c in model.controls.AsParallel())
                {
                    // Every control's query receives the document number as the @djbh parameter.
                    var localData = model.sql.RunSqlReturnTable(c.Sqlstr, new[] { new SqlParameter("@djbh", model.djbh) });
                    // The result table is also passed to DataSetToFile under a name built from the
                    // control type, the document number and a millisecond timestamp.
                    WMS.Class.DataAndFile.DataSetToFile(localData, $"{c.GetType()}_{model.djbh}_{DateTime.Now.ToString("yyyyMMddHHmmssfff")}");
                    strData.Add(c.Name, localData);
                    if (c is BiaoGe)
                    {
                        #region 表格响应实际名称
                        // Builds a caption lookup over the table's columns, with single quotes
                        // doubled. Columns qty and name give: select fdname,chnname from fldlist
                        // where fdname in ('qty','name',
                        var captionSql =
                            localData.Columns.Cast<DataColumn>()
                                .Aggregate("select fdname,chnname from fldlist where fdname in (",
                                    (current, dc) => current + ("'" + dc.ColumnName.Trim().Replace("'", "''") + "',"));
                        // Replaces the trailing comma with the closing parenthesis.
                        captionSql = captionSql.Remove(captionSql.Length - 1) + ")";
                        {
                            var dataNames = model.sql.RunSqlReturnDataTable(captionSql);
                            // Stored under "Fldlist" plus the table's TabIndex; the header row of
                            // that table reads captions from it.
                            strData.Add("Fldlist" + c.TabIndex, dataNames);
                        }
                        #endregion
                    }

                }
                #region 是否含有合计列
                var isHj = false;
                var dicCol = new Dictionary<string, string>();
                var dicHj = new Dictionary<string, decimal>();
                // A text box whose text contains '$' marks a total. For "Sum$qty", dicCol maps
                // "qty" to "Sum$qty" and dicHj starts "qty" at 0. A second text box with the same
                // name after '$' makes Add throw, and the outer catch logs it.
                foreach (var uc in model.controls)
                {
                    foreach (var obj in uc.ListObj)
                    {
                        if (obj is TextBoxModel tbm && tbm.Text.Contains("$"))
                        {
                            isHj = true;
                            dicCol.Add(tbm.Text.Split('$')[1],tbm.Text);
                            dicHj.Add(tbm.Text.Split('$')[1],decimal.Zero);
                        }
                    }
                }

                if (isHj)
                {
                    model.sumValue = new Dictionary<int, Dictionary<string, decimal>>();
                }
                #endregion
                #region 预判行内控件是否单独打印
                // True when the scheme has anything besides XiaoPiao blocks. In that case every
                // XiaoPiao block uses its first data row on every page; otherwise page N shows row
                // N-1, giving one page per row.
                var isFirstRow = model.controls.Any(d => d.GetType() != typeof(XiaoPiao));
                #endregion
                #region 页首数据行数预判
                // Height left for table rows once all XiaoPiao blocks are placed. For example,
                // paper 1100 with XiaoPiao blocks of 200 and 100 leaves 800.
                var maxShangCeHigth = model.paper.Height -
                                      model.controls.Where(d => d is XiaoPiao).Select(d => d.Height).Sum();
                #endregion
                var isPrintEnd = true;
                // Each table block keeps its own row cursor across the pages.
                var rowIndex = new Dictionary<string, int>();
                // Builds one page per pass. isPrintEnd is a single flag for the whole page, so the
                // value left by the last control that changes it decides whether another page
                // follows.
                do
                {
                    // Design-unit offsets already used at the top and at the bottom of this page;
                    // Top-docked blocks and tables stack downwards from top.
                    var top = 0;
                    var btm = 0;
                    isPrintEnd = true;
                    List<PrintModel> printSource = new List<PrintModel>();
                    // Totals for this page are seeded with the current running values and stored
                    // in sumValue before the controls fill them in, so the items and the totals
                    // for a page share the same page number.
                    var pageTotals = new Dictionary<string, decimal>();
                    foreach (var v in dicHj)
                    {
                        pageTotals.Add(dicCol[v.Key], v.Value);
                    }
                    model.printSource.Add(yeMa,printSource);
                    if (isHj)
                    {
                        model.sumValue.Add(yeMa, pageTotals);
                    }
                    
                    foreach (var uc in model.controls)
                    {
                        var blockTop = 0;//px表示比例
                        var tabData = strData[uc.Name];
                        // A control whose query returned no rows adds nothing to the page, not
                        // even a header.
                        if (tabData == null || tabData.Rows.Count == 0) continue;
                        // Restores this control's row cursor from earlier pages; when the control
                        // has none yet, TryGetValue sets nowRowIndex to 0.
                        rowIndex.TryGetValue(uc.Name, out model.nowRowIndex);
                        if (uc is XiaoPiao)
                        {
                            // Data row used for this block: always the first row while other
                            // controls exist, else the row matching this page.
                            var i = isFirstRow ? 0 : yeMa - 1;
                            foreach (var obj in ((XiaoPiao)uc).ListObj)
                            {
                                // A Top-docked block starts at the current top offset; any other
                                // dock is placed up from the bottom. For example, paper height
                                // 1000, btm 0 and block height 150 give 850.
                                blockTop = uc.LocalDock == DockStyle.Top ? top : model.paper.Height - btm - uc.Height;
                                #region 生成数据对象
                                if (obj is TextBoxModel textBoxModel)
                                {
                                    var brush = new SolidBrush(Color.Black);
                                    var sf = new StringFormat { LineAlignment = StringAlignment.Center };//垂直对齐
                                    var rec = new Rectangle((int)(textBoxModel.Left * px), (int)((textBoxModel.Top + blockTop) * px), (int)(textBoxModel.Width * px), (int)(textBoxModel.Height * px));
                                    var font = textBoxModel.Font;
                                    #region 边框
                                    if (textBoxModel.BorderStyle == BorderStyle.FixedSingle)
                                    {
                                        printSource.Add(new RectanglePrint { Rec = rec, Pen = new Pen(brush) });
                                    }
                                    #endregion
                                    // A text box whose text is "yema" (any case, trimmed) becomes
                                    // the page-number placeholder; any other text names the column
                                    // to print from row i.
                                    var title = textBoxModel.Text.ToLower().Trim() == "yema" ? "第{0}/{1}页" : tabData.Rows[i][textBoxModel.Text].ToString();
                                    if (isHj)
                                    {
                                        // Total text boxes keep their "$" text so PrintPage can
                                        // swap in the page total.
                                        title = textBoxModel.Text.Contains("$") ? textBoxModel.Text : title;
                                    }
                                    printSource.Add(new TextPrint { Brush = Brushes.Black, Font = font, Format = sf, Rec = rec, Title = title });
                                }
                                else if (obj is Picture picture)
                                {

                                    // The barcode value comes from the column named by the
                                    // picture's Tag, trimmed, and is drawn at 1500 x 750 before
                                    // being scaled into the picture's rectangle.
                                    var img = new Code128 { ValueFont = null }.GetBarcode(tabData.Rows[i][picture.Tag.ToString()].ToString().Trim(), 1500, 750); //条码单独做对齐处理的原因,采用矩阵二次生成图片
                                    printSource.Add(new PicturePrint
                                    {
                                        Pic = picture.IsRotate ? XiaoPiao.RotateImage(img) : img,
                                        Rec = new Rectangle((int)(picture.Left * px), (int)((picture.Top + blockTop) * px), (int)(picture.Width * px), (int)(picture.Height * px))
                                    });
                                }
                                else if (obj is LabelModel labelModel)
                                {
                                    var brush = new SolidBrush(Color.Black);
                                    var rec = new Rectangle((int)(labelModel.Left * px), (int)((labelModel.Top + blockTop) * px), (int)(labelModel.Width * px), (int)(labelModel.Height * px));
                                    printSource.Add(new LabelPrint { Rec = rec,Brush = brush });
                                }
                                #endregion
                            }
                            // After the block is placed, the offset on its side grows by its
                            // height so the next block of that side goes past it.
                            if (uc.LocalDock == DockStyle.Top)
                            {
                                top += uc.Height;
                            }
                            else
                            {
                                btm += uc.Height;
                            }
                            // In one-row-per-page mode, another page is needed until row i is the
                            // last row.
                            if (!isFirstRow)
                            {
                                if (tabData.Rows.Count != (i + 1))
                                {
                                    isPrintEnd = false;

                                }
                                else
                                {
                                    isPrintEnd = true;
                                }
                            }
                        }
                        else if (uc is BiaoGe)
                        {
                            // Caption table fetched for this table in the query phase.
                            var fldlist = strData["Fldlist" +uc.TabIndex];
                            var controlH = 0;
                            var printH = 0;
                            // Starts high so the smallest scaled Left among the columns replaces
                            // it; that becomes the x of the table's left border.
                            var minX = 1000;
                            var printW = 0;
                            var lineTop = 0;
                            foreach (var obj in ((BiaoGe)uc).ListObj)
                            {
                                if (obj is TextBoxModel textBoxModel)
                                {
                                    var brush = new SolidBrush(Color.Black);
                                    var sf = new StringFormat { LineAlignment = StringAlignment.Center };//垂直对齐
                                    // Header text is the chnname whose fdname matches the column
                                    // text, or the column text itself when fldlist has no match.
                                    var name = fldlist.Select("fdname ='" + textBoxModel.Text + "'").Length == 0 ? textBoxModel.Text : fldlist.Select("fdname ='" + textBoxModel.Text + "'")[0]["chnname"].ToString();
                                    var rec = new Rectangle((int)(textBoxModel.Left * px), (int)((textBoxModel.Top + top) * px), (int)(textBoxModel.Width * px), (int)(textBoxModel.Height * px));
                                    printSource.Add(new LineRectanglePrint { Rec = rec,Pen = new Pen(brush) });
                                    var font = textBoxModel.Font;
                                    printSource.Add(new TextPrint { Brush = brush, Font = font, Format = sf, Rec = rec, Title = name });

                                    // Row height is taken from the last text box; printH and the
                                    // page-break test count in these units.
                                    controlH = textBoxModel.Height;
                                    printW += textBoxModel.Width;
                                    if (minX > (int)(textBoxModel.Left * px))
                                    {
                                        minX = (int)(textBoxModel.Left * px);
                                    }
                                }
                            }




                            // Total column width scaled once here, while minX was already scaled
                            // per column.
                            printW = (int)(printW * px);
                            lineTop = (int)(top * px);
                            {
                                var oBrush = new SolidBrush(Color.Black);
                                // Top border across all columns at the header's top, from minX to
                                // minX plus the scaled width.
                                printSource.Add(new LinePrint { Rec = new Rectangle(minX, lineTop, minX + printW, lineTop), Pen = new Pen(oBrush) });
                                // The header height counts toward the space used, so printH equal
                                // to controlH means no data row is on the page yet.
                                printH += controlH;
                                top += controlH;
                                // Totals restart for each table on each page, so each page shows
                                // only the sum of its own rows.
                                dicHj = dicHj.ToDictionary(d => d.Key, d => 0.0M);
                                //内部数据打印
                                for (var j = model.nowRowIndex; j < tabData.Rows.Count; j++)
                                {
                                    var oDr = tabData.Rows[j];
                                    #region 分组逻辑
                                    // Grouping: groupValue lives on the model, so it carries from
                                    // page to page, and the first row seen sets it.
                                    if (!string.IsNullOrWhiteSpace(model.groupKey))
                                    {
                                        var str = oDr[model.groupKey].ToString();
                                        if (string.IsNullOrWhiteSpace(model.groupValue))
                                        {
                                            model.groupValue = str;
                                        }
                                        // A new group value ends the page, unless no data row is
                                        // on the page yet; that check avoids an empty page when a
                                        // page starts with a new group. The row is left for the
                                        // next page.
                                        if (model.groupValue != str && printH != controlH)
                                        {
                                            model.groupValue = str;
                                            isPrintEnd = false;
                                            foreach (var v in dicHj)
                                            {
                                                pageTotals[dicCol[v.Key]] = v.Value;
                                            }
                                            if (uc.BandPrint)
                                            {
                                                #region 空白行预填
                                                // With BandPrint, empty bordered rows are added
                                                // until the next row would pass maxShangCeHigth, so
                                                // the table fills the page.
                                                while (printH + controlH <= maxShangCeHigth)
                                                {
                                                    foreach (var obj in ((BiaoGe)uc).ListObj)
                                                    {
                                                        if (obj is TextBoxModel textBoxModel)
                                                        {
                                                            var brush = new SolidBrush(Color.Black);
                                                            var rec = new Rectangle(
                                                                (int)(textBoxModel.Left * px),
                                                                (int)((textBoxModel.Top + top) * px),
                                                                (int)(textBoxModel.Width * px),
                                                                (int)(textBoxModel.Height * px));
                                                            if (textBoxModel.BorderStyle == BorderStyle.FixedSingle)
                                                            {
                                                                printSource.Add(new LineRectanglePrint { Rec = rec, Pen = new Pen(brush) });
                                                            }
                                                        }
                                                    }
                                                    printH += controlH;
                                                    top += controlH;
                                                }
                                                #endregion
                                            }
                                            // Left border from the top line down through
                                            // everything placed, in scaled units.
                                            printSource.Add(new LinePrint { Rec = new Rectangle(minX, lineTop, minX, lineTop + (int)(printH * px)), Pen = new Pen(oBrush) });
                                            // nowRowIndex still points at this row, so the next
                                            // page starts the new group with it.
                                            break;
                                        }

                                    }

                                    #endregion
                                    foreach (var obj in ((BiaoGe)uc).ListObj)
                                    {
                                        if (obj is TextBoxModel textBoxModel)
                                        {
                                            var brush = new SolidBrush(Color.Black);
                                            var sf = new StringFormat { LineAlignment = StringAlignment.Center };//垂直对齐
                                            var str = oDr[textBoxModel.Text].ToString();
                                            var rec = new Rectangle((int)(textBoxModel.Left * px), (int)((textBoxModel.Top + top) * px), (int)(textBoxModel.Width * px), (int)(textBoxModel.Height * px));
                                            printSource.Add(new LineRectanglePrint { Rec = rec,Pen = new Pen(brush) });
                                            var font = textBoxModel.Font;
                                            printSource.Add(new TextPrint { Brush = brush, Font = font, Format = sf, Rec = rec, Title = str });
                                            // Values in a total column are added only when they
                                            // parse as decimal; text that does not parse adds
                                            // nothing.
                                            if (isHj && dicHj.Keys.Contains(textBoxModel.Text))
                                            {
                                                var amount = new decimal(.1);
                                                if (decimal.TryParse(str, out amount))
                                                {
                                                    dicHj[textBoxModel.Text] += amount;
                                                }
                                            }

                                        }
                                    }

                                    printH += controlH;
                                    top += controlH;
                                    // Cursor now points past this row, and rowIndex saves it after
                                    // the control finishes.
                                    model.nowRowIndex = j + 1;
                                    foreach (var v in dicHj)
                                    {
                                        pageTotals[dicCol[v.Key]] = v.Value;
                                    }
                                    // Page break when another row would not fit and rows remain.
                                    // With maxShangCeHigth 600 and row height 30, the header plus
                                    // 19 rows reach 600; 630 > 600 breaks, so 19 rows fit on a
                                    // page.
                                    if (printH + controlH > maxShangCeHigth && model.nowRowIndex != tabData.Rows.Count)
                                    {

                                        isPrintEnd = false;
                                        printSource.Add(new LinePrint { Rec = new Rectangle(minX, lineTop, minX, lineTop + (int)(printH * px)), Pen = new Pen(oBrush) });
                                        break;
                                    }
                                    // After the last row the table is done; BandPrint pads the
                                    // rest of the page with empty rows, then the left border is
                                    // closed.
                                    if (model.nowRowIndex == tabData.Rows.Count)
                                    {
                                        isPrintEnd = true;
                                        if (uc.BandPrint)
                                        {
                                            #region 预填充空行
                                            while (printH + controlH <= maxShangCeHigth)
                                            {
                                                foreach (var obj in ((BiaoGe)uc).ListObj)
                                                {
                                                    if (obj is TextBoxModel textBoxModel)
                                                    {
                                                        var brush = new SolidBrush(Color.Black);
                                                        var rec = new Rectangle(
                                                            (int)(textBoxModel.Left * px),
                                                            (int)((textBoxModel.Top + top) * px),
                                                            (int)(textBoxModel.Width * px),
                                                            (int)(textBoxModel.Height * px));
                                                        if (textBoxModel.BorderStyle == BorderStyle.FixedSingle)
                                                        {
                                                            printSource.Add(new LineRectanglePrint { Rec = rec, Pen = new Pen(brush) });
                                                        }
                                                    }
                                                }
                                                printH += controlH;
                                                top += controlH;
                                            }
                                            #endregion
                                        }
                                        printSource.Add(new LinePrint { Rec = new Rectangle(minX, lineTop, minX, lineTop + (int)(printH * px)), Pen = new Pen(oBrush) });
                                    }
                                }
                            }
                        }
                        else if (uc is HDBiaoGe)
                        {//合对表格除域名标题外其余处理方式类似表格
                            // This table has no header row or grouping. Each data row repeats all
                            // of the control's items, stepping down by the control's own height.
                            dicHj = dicHj.ToDictionary(d => d.Key, d => 0.0M);
                            //固定列不具备分组合计逻辑
                            var controlH = 0;
                            for (var j = model.nowRowIndex; j < tabData.Rows.Count; j++)
                            {
                                var oDr = tabData.Rows[j];
                                foreach (var obj in ((HDBiaoGe)uc).ListObj)
                                {
                                    if (obj is TextBoxModel textBoxModel)
                                    {
                                        var brush = new SolidBrush(Color.Black);
                                        var sf = new StringFormat { LineAlignment = StringAlignment.Center };//垂直对齐

                                        var str = oDr[textBoxModel.Text].ToString();
                                        var rec = new Rectangle((int)(textBoxModel.Left * px), (int)((textBoxModel.Top + top) * px), (int)(textBoxModel.Width * px), (int)(textBoxModel.Height * px));
                                        if (textBoxModel.BorderStyle == BorderStyle.FixedSingle)
                                        {
                                            printSource.Add(new RectanglePrint { Rec = rec, Pen = new Pen(brush) });
                                        }
                                        var font = textBoxModel.Font;
                                        printSource.Add(new TextPrint { Brush = brush, Font = font, Format = sf, Rec = rec, Title = str });

                                        if (isHj && dicHj.Keys.Contains(textBoxModel.Text))
                                        {
                                            var amount = new decimal(.1);
                                            if (decimal.TryParse(str, out amount))
                                            {
                                                dicHj[textBoxModel.Text] += amount;
                                            }
                                        }
                                    }
                                    else if (obj is Picture picture)
                                    {

                                        var img = new Code128 { ValueFont = null }.GetBarcode(oDr[picture.Tag.ToString()].ToString().Trim(), 1500, 750); //条码单独做对齐处理的原因,采用矩阵二次生成图片
                                        printSource.Add(new PicturePrint
                                        {
                                            Pic = picture.IsRotate ? XiaoPiao.RotateImage(img) : img,
                                            Rec =
                                                new Rectangle((int)(picture.Left * px), (int)((picture.Top + top) * px),
                                                    (int)(picture.Width * px), (int)(picture.Height * px)),

                                        }
                                        );
                                    }
                                    else if (obj is LabelModel labelModel)
                                    {
                                        var brush = new SolidBrush(Color.Black);
                                        var rec = new Rectangle((int)(labelModel.Left * px), (int)((labelModel.Top + top) * px), (int)(labelModel.Width * px), (int)(labelModel.Height * px));
                                        printSource.Add(new LabelPrint { Rec = rec, Brush = brush });
                                    }
                                }
                                // Here controlH accumulates the height used on this page, not a
                                // single row height.
                                controlH += uc.Height;
                                top += uc.Height;
                                model.nowRowIndex = j + 1;
                                // Example: maxShangCeHigth 600 and control height 100: after 5
                                // rows controlH is 500 ≥ 500, so 5 rows fit on a page.
                                if (controlH >= maxShangCeHigth - uc.Height && model.nowRowIndex != tabData.Rows.Count)
                                {
                                    //打印预合计
                                    foreach (var v in dicHj)
                                    {
                                        pageTotals[dicCol[v.Key]] = v.Value;
                                    }
                                    isPrintEnd = false;

                                    break;

                                }
                                // Rows remain, so totals are copied and the next row is laid out;
                                // only the last row reaches the line that ends the table.
                                if (model.nowRowIndex != tabData.Rows.Count)
                                {
                                    foreach (var v in dicHj)
                                    {
                                        pageTotals[dicCol[v.Key]] = v.Value;
                                    }
                                    continue;
                                }
                                isPrintEnd = true;
                            }

                        }
                        // Saves this control's cursor so the next page resumes where it stopped.
                        rowIndex[uc.Name] = model.nowRowIndex;
                    }

                    // The page counter advances; the page was already added to printSource at the
                    // start of the pass.
                    yeMa++;
                } while (!isPrintEnd);
                // Total pages equal the number of pages built, and the page-number text uses this
                // value.
                model.totalPage = model.printSource.Count;
            }
            catch (Exception ex)
            {
                // On failure the pages built so far stay in printSource, totalPage keeps its
                // previous value, and the error is only logged.
                LogHelper.WriteErrorMsg("打印计算控件",ex,true);
            }

        }


        /// <summary>
        /// Overrides the printer read from the ini file; in report mode the name is also passed on
        /// to ReportPrint.
        /// </summary>
        public void SetPrintName(string name)
        {
            printName = name;
            if (isReport == "report")
            {
                ReportPrint.SetPrintName(name);
            }
        }

        SqlExec sql;
        /// <summary>
        /// Loads the scheme fangAnId. A blank ID loads nothing. Otherwise the gsetup setting
        /// chooses report mode, or the scheme's paper, rotation, group column and controls are read
        /// into this instance.
        /// </summary>
        public PrintDll(string fangAnId)
        {
            TryCatch.ToDo(() => {
                if (fangAnId.Trim() == "")
                {
                    return;
                }
                sql = new SqlExec(PubVar.sqlstr);
                // isReport is static, so the value read by the most recently constructed instance
                // is what every instance's print, printPreView and SetPrintName see.
                isReport = sql.RunTSqlScalar("SELECT shurz FROM dbo.gsetup WHERE mkbh = 'a3' AND shezdm = '仓储管理系统' AND shezmc = '打印方案引用dll'")?.ToString();
                if (isReport == "report")
                {
                    ReportPrint = new ReportPrint(fangAnId);
                }
                else
                {
                    // The ID with single quotes doubled, for the string-built queries below.
                    var fangAnKey = fangAnId.Replace("'", "''");
                    // The printer name for this scheme is read from ini/PrintName.ini under the
                    // application's startup folder, with the scheme ID as the key.
                    var ini = new Ini(Path.Combine(Application.StartupPath, "ini", "PrintName.ini"));
                    printName = ini.ReadValue("PrintName", fangAnId);
                    try
                    {
                        // A missing IsRotate value counts as false. If parsing throws, the catch
                        // sets false and groupKey is not read, so it stays empty.
                        isRotate = bool.Parse(sql.RunTSqlScalar("SELECT IsRotate FROM SYRERIA_WMS_FangAnHZ WHERE FangAnID='" + fangAnKey + "'")?.ToString() ?? "false");
                        groupKey = sql.RunTSqlScalar("SELECT GroupKey FROM SYRERIA_WMS_FangAnHZ WHERE FangAnID='" + fangAnKey + "'")?.ToString() ?? "";
                        groupKey = groupKey.Trim();
                    }
                    catch
                    {
                        isRotate = false;
                    }
                    #region 获取打印方案
                    var dt = sql.RunSqlReturnDataTable("SELECT PaperName,PaperWidth,PaperHeight FROM SYRERIA_WMS_FangAnHZ WHERE FangAnID='" + fangAnKey + "'");    //打印方案汇总主表
                    // Without a summary row or a PaperName, the user is warned and the instance is
                    // left with no paper and no controls.
                    if (dt == null || dt.Rows.Count == 0 || dt.Rows[0].TryGet("PaperName") == null)
                    {
                        MessageBoxShow.ShowWarn("请先设计打印方案");
                        return;
                    }
                    var hzRow = dt.Rows[0];
                    // Missing width or height values become 0.
                    paper = new PaperSize(hzRow.TryGet("PaperName")?.ToString(), int.Parse(hzRow.TryGet("PaperWidth")?.ToString() ?? "0"), int.Parse(hzRow.TryGet("PaperHeight")?.ToString() ?? "0"));
                    var dFangAnControl = sql.RunSqlReturnDataTable("select * from SYRERIA_WMS_FangAnControl where FangAnID='" + fangAnKey + "'");//打印方案控件设计主表
                    #endregion
                    // Each control row gets its item rows, ordered by x, from the detail table,
                    // and becomes a layout control whose Name is a type prefix plus TabIndex.
                    if (dFangAnControl.Rows.Count > 0)
                    {
                        foreach (DataRow row in dFangAnControl.Rows)
                        {
                            var ctrType = row["ControlType"].ToString();
                            string baseControlId = row["BaseControlID"].ToString();
                            DataTable controlData = sql.RunSqlReturnDataTable("select * from SYRERIA_WMS_FangAnMX where BaseControlID='" + baseControlId.Replace("'", "''") + "' and FangAnID='" + fangAnKey + "' Order by x");   //打印方案控件子表
                            int tabIndex = int.Parse(row["TabIndex"].ToString());
                            var localDock = row["LocalDock"].ToString();
                            bool bandPrint = false;
                            // A BandPrint value that does not parse as a boolean leaves bandPrint
                            // false.
                            bool.TryParse(row["BandPrint"].ToString(), out bandPrint);
                            // A blank LocalDock means Top; any other value must be a DockStyle
                            // member name, or Enum.Parse throws.
                            DockStyle dock = string.IsNullOrWhiteSpace(localDock)
                                ? DockStyle.Top
                                : (DockStyle)Enum.Parse(typeof(DockStyle), localDock);
                            // Rows whose ControlType is none of these three are ignored.
                            switch (ctrType)
                            {
                                case "XiaoPiao":
                                    var xp = new XiaoPiao
                                    {
                                        TabIndex = tabIndex,
                                        Name = "xp" + tabIndex,
                                        Sqlstr = row["sqlstr"].ToString(),
                                        List = TransSql.GetZiDuan(row["sqlstr"].ToString()),
                                        Width = int.Parse(row["w"].ToString()),
                                        Height = int.Parse(row["h"].ToString()),
                                        LocalDock = dock,
                                        BandPrint = bandPrint
                                    };
                                    xp.InitNoControl(controlData);
                                    controls.Add(xp);
                                    break;
                                case "BiaoGe":
                                    var bg = new BiaoGe
                                    {
                                        TabIndex = tabIndex,
                                        Name = "ptbg" + tabIndex,
                                        Sqlstr = row["sqlstr"].ToString(),
                                        List = TransSql.GetZiDuan(row["sqlstr"].ToString()),
                                        Width = int.Parse(row["w"].ToString()),
                                        Height = int.Parse(row["h"].ToString()),
                                        LocalDock = dock,
                                        BandPrint = bandPrint
                                    };
                                    bg.InitNoControl(controlData);
                                    controls.Add(bg);
                                    break;
                                case "HDBiaoGe":
                                    var hdbg = new HDBiaoGe
                                    {
                                        TabIndex = tabIndex,
                                        Name = "hdbg" + tabIndex,
                                        Sqlstr = row["sqlstr"].ToString(),
                                        List = TransSql.GetZiDuan(row["sqlstr"].ToString()),
                                        Width = int.Parse(row["w"].ToString()),
                                        Height = int.Parse(row["h"].ToString()),
                                        LocalDock = dock,
                                        BandPrint = bandPrint
                                    };
                                    hdbg.InitNoControl(controlData);
                                    controls.Add(hdbg);
                                    break;
                            }
                        }
                        // Layout order follows TabIndex, which decides the stacking order of
                        // Top-docked blocks and tables in ChargePrint.
                        controls.Sort((a, b) => a.TabIndex - b.TabIndex);
                    }
                }
            });
        }

        private static string isReport;
        ReportPrint ReportPrint;
        /// <summary>
        /// In report mode this prints through ReportPrint right away; otherwise it only queues the
        /// job, and printing happens later on the timer's task.
        /// </summary>
        public void print()
        {
            if (isReport == "report")
            {
                ReportPrint.isShowDialog = isShowPrintDialog;
                ReportPrint.Print(djbh);
            }
            else
            {
                Start();
                // The current settings are copied into the job. The controls list is shared by
                // reference with this instance, not copied.
                var model = new CcqModel
                {
                    djbh = djbh,
                    daYinCs = daYinCs,
                    nowCs = nowCs,
                    nowRowIndex = nowRowIndex,
                    totalPage = totalPage,
                    yeMa = yeMa,
                    printSource = new Dictionary<int, List<PrintModel>>(),
                    isRotate = isRotate,
                    isShowPrintDialog = isShowPrintDialog,
                    paper = paper,
                    printName = printName,
                    sql = sql,
                    controls = controls,
                    fromPage = fromPage,
                    toPage = toPage,
                    groupKey = groupKey
                };
                CdSource.Enqueue(model);
            }
        }

        /// <summary>
        /// Same layout as print, but it runs now on the calling thread into a preview dialog. It
        /// does not use the queue or lockNum and produces a single copy.
        /// </summary>
        public void printPreView()
        {
            if (isReport == "report")
            {
                ReportPrint.Print(djbh);
            }
            else
            {
                Start();
                var model = new CcqModel
                {
                    djbh = djbh,
                    daYinCs = daYinCs,
                    nowCs = nowCs,
                    nowRowIndex = nowRowIndex,
                    totalPage = totalPage,
                    yeMa = yeMa,
                    printSource = new Dictionary<int, List<PrintModel>>(),
                    isRotate = isRotate,
                    isShowPrintDialog = isShowPrintDialog,
                    paper = paper,
                    printName = printName,
                    sql = sql,
                    controls = controls,
                    fromPage = fromPage,
                    toPage = toPage,
                    groupKey = groupKey
                };
                try
                {
                    // PreviewPrintController renders the pages for the preview dialog instead of
                    // sending them to a printer.
                    var controller = new PreviewPrintController();
                    var printDocument = new PrintDocument { PrintController = controller };
                   
                    if (!string.IsNullOrWhiteSpace(printName))
                    {
                        printDocument.PrinterSettings.PrinterName = printName;
                    }
                    if (isShowPrintDialog)
                    {
                        var frm = new FrmPrintDialog { PrintName = printDocument.PrinterSettings.PrinterName };
                        if (frm.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        // The dialog's range is also stored in the instance fields, so later print
                        // calls reuse it; without the dialog both fields are reset to 0.
                        model.fromPage = fromPage = frm.FromNum;
                        model.toPage = toPage = frm.ToNum;
                        printDocument.PrinterSettings.PrinterName = frm.PrintName;
                    }
                    else
                    {
                        fromPage = 0;
                        toPage = 0;
                    }

                    //2016-11-22 修改打印纸张大小
                    printDocument.OriginAtMargins = true;
                    // With OriginAtMargins and zero margins, drawing starts at the page corner.
                    printDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                    {   //2017年10月14日 19:20:04 采用此种嵌套型函数控制页面定位更加精确
                        RectangleF printerBounds = printDocument.DefaultPageSettings.Bounds;
                        decimal percent = (decimal)printerBounds.Width / paper.Width;
                        PaperSize customPaper = new PaperSize("ZDY", (int)(paper.Width * percent), (int)(paper.Height * percent)) { RawKind = 0 };
                        printDocument.DefaultPageSettings.PaperSize = customPaper;
                        printDocument.PrinterSettings.DefaultPageSettings.PaperSize = customPaper;
                        ChargePrint(percent > decimal.One ? decimal.One : percent, model);
                        // Counters reset after layout; yeMa is set again by BeginPrint from
                        // fromPage.
                        model.nowCs = 0;
                        model.nowRowIndex = 0;
                        model.yeMa = 0;
                        model.fromPage = fromPage;
                        model.toPage = toPage;
                        model.groupValue = "";
                        // Same drawing steps as in Timer_Tick, except that rectangles, lines and
                        // labels set no rendering hints of their own.
                        printDocument.PrintPage += (obj, e) =>
                        { try {
                             if (isRotate)
                             {
                                e.Graphics.TranslateTransform(0, e.PageBounds.Height);
                                e.Graphics.RotateTransform(-90);
                             }
                            e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                            e.Graphics.Clear(Color.White);
                            model.yeMa++;
                            var pm = new List<PrintModel>();
                            model.printSource.TryGetValue(model.yeMa, out pm);
                            var isSum = model.sumValue != null;
                            var sumDict = new Dictionary<string, decimal>();
                            if (isSum)
                            {
                                model.sumValue.TryGetValue(model.yeMa, out sumDict);
                            }
                            if (pm == null)
                            {
                                MessageBox.Show("m没有获取值");
                            }
                            foreach (var mx in pm)
                            {
                                if (mx is TextPrint textPrint)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                                    var str = textPrint.Title == "第{0}/{1}页" ? string.Format(textPrint.Title, model.yeMa, model.totalPage) : textPrint.Title ?? "";
                                    str = isSum && sumDict.Keys.Contains(str) ? sumDict[str].ToString() : str;
                                    e.Graphics.DrawString(str, textPrint.Font, textPrint.Brush,
                                        textPrint.Rec, textPrint.Format);


                                }
                                else if (mx is PicturePrint picturePrint)
                                {
                                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    e.Graphics.CompositingMode = CompositingMode.SourceCopy;
                                    e.Graphics.DrawImage(picturePrint.Pic, picturePrint.Rec);
                                }
                                else if (mx is RectanglePrint rectanglePrint)
                                {
                                    // This item keeps whatever rendering hints and compositing
                                    // mode the previous item left on the Graphics.
                                    e.Graphics.DrawRectangle(rectanglePrint.Pen, rectanglePrint.Rec);
                                }
                                else if (mx is LineRectanglePrint linePrintRec)
                                {
                                    e.Graphics.DrawLine(linePrintRec.Pen, linePrintRec.Rec.X, linePrintRec.Rec.Y + linePrintRec.Rec.Height,
                                        linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y + linePrintRec.Rec.Height);
                                    e.Graphics.DrawLine(linePrintRec.Pen, linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y,
                                        linePrintRec.Rec.X + linePrintRec.Rec.Width, linePrintRec.Rec.Y + linePrintRec.Rec.Height);
                                }else if (mx is LinePrint linePrint)
                                {
                                    e.Graphics.DrawLine(linePrint.Pen, linePrint.Rec.X, linePrint.Rec.Y, linePrint.Rec.Width, linePrint.Rec.Height);
                                }else if (mx is LabelPrint label)
                                {
                                    e.Graphics.FillRectangle(label.Brush,label.Rec);
                                }
                            }

                            e.HasMorePages = model.yeMa < model.toPage;

                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteErrorMsg("生成打印任务",ex,true);
                            e.HasMorePages = false;
                        } };
                        printDocument.BeginPrint += (obj, e) =>
                        {
                            if (model == null)
                            {
                                MessageBox.Show("出大事了！");
                                e.Cancel = true;
                            }
                            model.nowCs++;
                            if (model.fromPage > model.totalPage)
                            {
                                model.fromPage = model.totalPage;
                            }
                            model.yeMa = model.fromPage - 1;
                            if (model.yeMa < 0)
                            {
                                model.yeMa = 0;
                            }
                            if (model.toPage == 0 || model.toPage > model.totalPage)
                            {
                                model.toPage = model.totalPage;
                            }
                        };
                        // Nothing happens after the preview renders, so extra copies are not
                        // queued.
                        printDocument.EndPrint += (obj, e) =>
                        {

                        };
                        // PrintPreviewDialog calls Print on the document itself, which runs
                        // BeginPrint and PrintPage for every page in range.
                        PrintPreviewDialog ppd = new PrintPreviewDialog
                        {
                            Document = printDocument,
                            TopLevel = true
                        };
                        ppd.Activate();
                        ppd.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the dialog, the scaling or ChargePrint's callers are shown to
                    // the user rather than logged; the EENCODE token gets the barcode data
                    // wording.
                    if (ex.Message.Contains("EENCODE"))
                    {
                        MessageBoxShow.ShowWarn("打印出错:条码数据异常请检查!\r\n"+ex.Message);
                    }else
                    {
                         MessageBoxShow.ShowWarn("打印出错" + ex.Message);
                    }
                   
                }
            }
        }


    }
}
