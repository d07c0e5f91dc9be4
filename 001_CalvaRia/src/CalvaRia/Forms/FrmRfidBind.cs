/*
 * Edits the bindings between card and picker, keyed by UID, and refuses to save any row whose card
 * number is blank.
 */
using CalvaRia.Model;

namespace CalvaRia
{
    /// <summary>
    /// 职员维护：RFID 卡号(UID)与拣货员(DzyName)。
    /// </summary>
    public class FrmRfidBind : FrmTableEdit<RfidBindHumanTable>
    {
        public FrmRfidBind() : base("职员维护", d => d.UID)
        {
        }

        protected override string Check(RfidBindHumanTable row)
        {
            return string.IsNullOrWhiteSpace(row.UID) ? "卡号不能为空" : null;
        }
    }
}
