// Stand-in for FastReport report printing (FastReport is not served here). It keeps what the
// print engine hands it and, on Print, only says that report printing is not available.
using MessageBoxShowSpace;

namespace FastReportImport
{
    public class ReportPrint
    {
        private readonly string fangAnId;
        private string printName;

        public bool isShowDialog { get; set; }

        public ReportPrint(string fangAnId)
        {
            this.fangAnId = fangAnId;
        }

        public void SetPrintName(string name)
        {
            printName = name;
        }

        public void Print(string djbh)
        {
            MessageBoxShow.ShowWarn("FastReport 报表打印不可用");
        }
    }
}
