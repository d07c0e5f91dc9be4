/*
 * SqlSugar entity and transfer classes for the label and task databases. Properties marked
 * IsPrimaryKey are the keys SqlSugar uses for updates and deletes, and the database also generates
 * LempContectTable.Id. Several classes are empty subclasses that only give the same columns
 * another type name, which SqlSugar uses as the table name by default. Others add in-memory fields
 * such as a state, a detail list or the mapped label.
 */
using System.Collections.Generic;
using SqlSugar;

namespace CalvaRia.Model
{
    public class LempFenZuTable
    {
        /// <summary>
        /// Primary key. FrmTableEdit matches rows by this name, so renaming a group in the grid
        /// deletes the old row and inserts a new one.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string FenZu { get; set; }
        public int XuHao { get; set; }
    }

    public class LempContectTable
    {
        /// <summary>
        /// Identity key: the database assigns it on insert, so new rows carry 0 until they are
        /// reloaded.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string FenZu { get; set; }
        public string Jwh { get; set; }
        public int GatewayID { get; set; }
        /// <summary>
        /// Stored as text, but the mapping form requires it to parse as an integer.
        /// </summary>
        public string NodeAddr { get; set; }
        /// <summary>
        /// Holds an ELempType code. The mapping form picks it from a list of names numbered 0–9.
        /// </summary>
        public int LempType { get; set; }
        public string XiangDao { get; set; }
        public int ThirdAddr { get; set; }
        public int? Color { get; set; }
        public string Hang { get; set; }
        public string Lie { get; set; }
        public int Interval { get; set; }
    }

    /// <summary>
    /// Adds an int State to a mapped label.
    /// </summary>
    public class LempContectData : LempContectTable
    {
        public int State { get; set; }
    }

    public class RfidBindHumanTable
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string UID { get; set; }
        public string DzyName { get; set; }
    }

    public class JianHuoLanZiHao
    {
        public string createtime { get; set; }
        public string fhtbh { get; set; }
        public string zcwbh { get; set; }
        public int zt { get; set; }
        public string Job_No { get; set; }
        public string lzh { get; set; }
        public string is_qr { get; set; }
    }

    /// <summary>
    /// Same columns as JianHuoLanZiHao under the type name caldetia_wms_jhlzh.
    /// </summary>
    public class caldetia_wms_jhlzh : JianHuoLanZiHao { }

    public class BiaoQianHcHz
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int ID { get; set; }
        public string Job_No { get; set; }
        public string rwbs { get; set; }
        public string fhtbh { get; set; }
        public string bgyrq { get; set; }
        public string jhwctime { get; set; }
        public int jkbs { get; set; }
        public int tms { get; set; }
        public string up_bj { get; set; }
    }

    public class dzbq_hz : BiaoQianHcHz { }

    /// <summary>
    /// Adds in-memory task data to a header row: an EFzTState, a detail count and the detail rows.
    /// FrmNowTask displays these.
    /// </summary>
    public class FenZuTask : dzbq_hz
    {
        public EFzTState TaskState { get; set; }
        public int MxCount { get; set; }
        public List<JobMx> Details { get; set; }
    }

    public class BiaoQianHcMx
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int ID { get; set; }
        public string Job_No { get; set; }
        public string jwh { get; set; }
        public int shl { get; set; }
        public int sjshl { get; set; }
        public string shans { get; set; }
        public string spid { get; set; }
        public string dj_sn { get; set; }
        public string color { get; set; }
        public string djbh { get; set; }
        public string dw { get; set; }
        public string jhwctime { get; set; }
        public int jkbs { get; set; }
        public string lzh { get; set; }
        public string PickupName { get; set; }
        public string pihao { get; set; }
        public string shengccj { get; set; }
        public string spmch { get; set; }
        public string Shpgg { get; set; }
        public string yxqz { get; set; }
    }

    public class dzbq_mx : BiaoQianHcMx { }

    /// <summary>
    /// Adds a bool State and the LempContectTable that the detail row maps to.
    /// </summary>
    public class JobMx : dzbq_mx
    {
        public bool State { get; set; }
        public LempContectTable Lemp { get; set; }
    }

    public class TaskDataModel
    {
        public string Job_No { get; set; }
        public int ID { get; set; }
        public int jkbs { get; set; }
        public string Lzh { get; set; }
        public string Fenzu { get; set; }
        public List<dzbq_mx> dzbqMx { get; set; }
        public BiaoQianHcHz dzbqHz { get; set; }
    }

    public class LempLiangData
    {
        public int GatewayID { get; set; }
        public int NodeAddr { get; set; }
        public string CaseUnit { get; set; }
        public int PieceUnit { get; set; }
        public string Ldbs { get; set; }
        public short Interval { get; set; }
        public string DdxsqStr { get; set; }
        public string Information { get; set; }
        public bool IsFmq { get; set; }
        public int FmqState { get; set; }
        public string Dot { get; set; }
        public int ID { get; set; }
    }

    public class LempMieData
    {
        public int GatewayID { get; set; }
        public int NodeAddr { get; set; }
        public string Data { get; set; }
        public string UID { get; set; }
    }

    public class LanZiData
    {
        public string Lzh { get; set; }
        public string FenZu { get; set; }
    }

    public class DPSJob
    {
        public bool State { get; set; }
        public List<DPSJobState> Jobs { get; set; }
    }

    public class DPSJobState
    {
        public string FhtAddr { get; set; }
        public int State { get; set; }
    }

    public class DataModel
    {
        public string Data { get; set; }
    }

    public class ShowTask
    {
        public string FenZu { get; set; }
    }

    /// <summary>
    /// Pairs the label-database link with the task-database link. Each can be turned into a
    /// connection string by LinkModel.GetLinkStr.
    /// </summary>
    public class LempTaskLink
    {
        public DataBaseConnectionString.LinkModel LempLink { get; set; }
        public DataBaseConnectionString.LinkModel TaskLink { get; set; }
    }
}
