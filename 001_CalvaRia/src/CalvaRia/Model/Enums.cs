/*
 * Numeric codes for gateway state, send result, label type and task state. EFzTState gives several
 * names to each value, so converting a value to text returns only one of them.
 */
namespace CalvaRia.Model
{
    public enum EGWState { Connected = 7 }

    public enum EJkbs { SendSuccessAndSubmitSuccess = 2 }

    public enum ELempType
    {
        DiErShinPLemp = 0, DDXSQ = 1, LangDengLemp = 3, DiYiShinPLemp = 4, DiSanShinPLemp = 5,
        PLemp = 6, Rulemp = 7, OrderPLemp = 8, RulempAndPLemp = 9
    }

    /// <summary>任务状态：各文件用不同名称表示同一状态，故为别名</summary>
    public enum EFzTState
    {
        操作中 = 0, DisTributeToBw = 0,
        OrderAllot = 1, wcs_send_ing = 1, WaitForStart = 1, wcs_delete_add_gd = 1,
        JPSActived = 2, 已配货 = 2,
        GetActive = 3, 已拣货 = 3, wcs_sending_no_over = 3,
        OutLightActived = 4, 已取消 = 4,
        OutLight = 5, 已取消已处理 = 5,
        Unactived = 6, over = 6, ManualFinish = 6
    }
}
