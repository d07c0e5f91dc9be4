/*
 * Opens a library session and a set of gateways, then sends display, LED, buzzer, DIO and reset
 * commands to tags addressed by gateway id and node address. It also reads tag messages back and
 * turns them into text plus a short code. The bAPIOpen flag is the only state shared between
 * calls: Dap_Open opens the session through APIOpen before any gateway, and Dap_Close clears it
 * through APIClose. GetGWStatus waits for a gateway to report status 7 before work starts. Most
 * methods catch exceptions and push a warning onto QueTips.Tips instead of throwing, so callers
 * learn of failures mainly from that queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CalvaRia.Bel;

namespace CalvaRia
{
    /// <summary>
    /// Apart from bAPIOpen the class keeps no state, and every command goes straight to the Dapapi
    /// calls. Throughout the class, a node address of 0 is widened to the pair +252 and -252.
    /// </summary>
    public class LEDControl
    {
        /// <summary>
        /// PC軟體是否已經open終端連接
        /// </summary>
        public bool bAPIOpen = false;

        /// <summary>
        /// These subcommand codes are matched against the value returned by the receive calls in
        /// NewRcvMsg and Tag_RcvErrorDate.
        /// </summary>
        private const int SUMCMD_CONFIRM_BUTTON = 6;   //Confirm按鈕被按壓
        private const int SUBCMD_SHORTAGE_BUTTON = 7;  //Shortage按鈕被按壓
        private const int SUBCMD_DIAGRESULT = 9;          //Tag設備自我診斷結果返回
        /// <summary>
        /// Besides being a subcommand code, 10 is the exclusive upper bound for iLEDColor in every
        /// show method, so only colors 0 to 9 ever reach AB_LED_Status.
        /// </summary>
        private const int SUBCMD_COMU_ERROR = 10;         //Communication fail(time out)
        private const int SUBCMD_UNEXECUTED = 12;         //Unexecuted command
        private const int SUBCMD_KEY_JAM = 13;              //Keypad jam
        private const int SUBCMD_CYCLEEDIT_CONFIRM = 36;    //Confirm cycle edit
        private const int SUBCMD_STOCKMODE_RFCONFIRM = 37;    //Stak mode Confirm button pressed
        private const int SUBCMD_DIRECIVED = 60;                 //Directed
        private const int SUBCMD_NO_LIGHT_PUSH = 100;        //NoLight Push / Tag Busy / Other
        /// <summary>
        /// This constant is used mostly as a tag address. Whenever a caller passes node address 0,
        /// commands are sent to both 252 and -252, which the comment in Tag_Clear calls a
        /// broadcast. NewRcvMsg also maps subcommand 252 to "td".
        /// </summary>
        private const int SUBCMD_PRODUCT_FUNCTIONSETTING_INFO = 252;


        #region 【PC的API】
        /// <summary>
        /// PC軟體啟動初始化（open終端連接）
        /// </summary>
        /// <returns>成功：1，失敗：-1</returns>
        private int APIOpen()
        {
            int iRet = 1;
            // The session is opened at most once per instance. A second call returns 0 without
            // touching the library.
            if (!bAPIOpen)
            {
                try
                {
                    iRet = AblePick.Dapapi.AB_API_Open();
                    // A negative result leaves bAPIOpen false, so the next call tries to open
                    // again.
                    if (iRet < 0)
                    {
                        //書庫文件加載失敗
                        return -1;
                    }
                    bAPIOpen = true;
                    return 1;
                }
                catch (Exception ex)
                {
                    // The exception is rethrown with a prefix; Dap_Open catches it and turns it
                    // into -10.
                    throw new Exception("APIOpen:" + ex.Message, ex);
                }

            }
            return 0;
        }

        /// <summary>
        /// PC軟體關閉終端連接
        /// </summary>
        /// <returns>成功：1，失敗：-1</returns>
        private int APIClose()
        {
            int iRet;
            try
            {
                // Closing is skipped when nothing was opened, returning 0 instead of 1; Dap_Close
                // ignores that difference.
                if (bAPIOpen)
                {
                    AblePick.Dapapi.AB_API_Close();
                    // The flag is cleared only after the close call returns, so a close that
                    // throws leaves it true and a later call will try again.
                    bAPIOpen = false;
                    iRet = 1;
                }
                else
                {
                    iRet = 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("APIClose:" + ex.Message, ex);
            }

            return iRet;
        }

        /// <summary>
        /// Opens the session, then every gateway in the list. A failed gateway does not stop the
        /// loop, and the result stays -2 even when later gateways succeed. The method returns -1 if
        /// the session could not be opened and -10 on any exception, with no warning queued, unlike
        /// the single-gateway overload. Otherwise it returns 1; an empty list just opens the
        /// session.
        /// </summary>
        public int Dap_Open(List<int> gwids)
        {
            int ret = 1;
            try
            {
                // Only a negative result stops here; 0, returned when the session is already open,
                // is accepted.
                if (APIOpen() < 0)   //啟動初始化
                {
                    ret = -1;
                    return ret;
                }

                foreach (int gwid in gwids)
                {
                    if (AblePick.Dapapi.AB_GW_Open(gwid) < 0)  //串口打開
                    {
                        ret = -2;
                        continue;
                    }
                } 
            }
            catch (Exception)
            {
                ret = -10;
            }
            return ret;
        }

        /// <summary>
        /// Single-gateway variant with the same codes (1, -1, -2, -10), except that an exception is
        /// also queued as a warning.
        /// </summary>
        public int Dap_Open(int gwid)
        {
            int ret = 1;
            try
            {
                if (APIOpen() < 0)   //啟動初始化
                {
                    ret = -1;
                    return ret;
                }

                if (AblePick.Dapapi.AB_GW_Open(gwid) < 0)  //串口打開
                {
                    ret = -2;
                    
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel() { Type = (int)MessageType.warning, Msg = ex.Message });
                ret = -10;
            }
            return ret;
        }

        /// <summary>
        /// Returns 1 whether or not the session was open, and -1 only if the close call throws, in
        /// which case the message is queued. No per-gateway close is issued here.
        /// </summary>
        public int Dap_Close()
        {
            int ret;
            try
            {
                APIClose();
                ret = 1;
            }
            catch (Exception exp)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "关闭连接发生异常：" + exp.Message });
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Discards pending tag messages by receiving until the call returns 0 or less; every value
        /// read is thrown away. An exception stops the draining and is queued as a warning.
        /// </summary>
        public void ClearGWQuene()
        {
            try{
                // One 200-byte buffer is reused for every message read during the drain.
                byte[] UID = new byte[200];
                int iTagNode = 0;
                int iBufID = 0;
                short SubCmd = -1;
                short MsgType = 0;
                short RcvUIDDatSize = 0;

                while (AblePick.Dapapi.AB_Tag_RcvMsg(ref iBufID, ref iTagNode, ref SubCmd, ref MsgType, UID, ref RcvUIDDatSize) > 0)
                { }

            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "ClearGWQuene清理队列信息发生异常：" + ex.Message });
            }

        }

        /// <summary>
        /// 查詢網關池狀態
        /// </summary>
        /// <param name="gwids"></param>
        public void GetGWStatus(List<int> gwids)
        {
            // Status 7 is the only value treated as connected, since the warning below fires for
            // anything else. A gateway not yet at 7 is polled in a tight loop for up to 3000 ms of
            // Environment.TickCount. Gateways are checked one after another, so three unready
            // gateways can hold the call for about 9 seconds.
            bool iq = true;
            int st;
            int bt;
            foreach (int gwid in gwids)
            {
                st = AblePick.Dapapi.AB_GW_Status(gwid);
                if (st != 7)
                {
                    iq = true;
                    bt = Environment.TickCount;
                    while (iq)
                    {
                        st = AblePick.Dapapi.AB_GW_Status(gwid);
                        if (st == 7)
                            iq = false;
                        else if ((Environment.TickCount - bt) > 3000)
                        {
                            iq = false;
                        }
                    }
                }
                // Only the failure case acts: it queues the gateway id and the last status seen,
                // and nothing is returned to the caller.
                if (st == 7)
                {

                }
                else
                {
                    QueTips.Tips.Enqueue(new QueueModel() { Type = (int)MessageType.warning, Msg = "Gateway ID:" + gwid.ToString() + " failed to connected, status return :" + st.ToString() });
                }
            }
        }

        /// <summary>
        /// Same 3000 ms wait for one gateway as the list version, but returns the last status read
        /// instead of queuing a warning. Callers compare the result with 7 themselves.
        /// </summary>
        public int GetGWStatus(int Gwid)
        {
            bool iq = true;
            int st = AblePick.Dapapi.AB_GW_Status(Gwid);
            if (st != 7)
            {
                iq = true;
                int bt = Environment.TickCount;
                while (iq)
                {
                    st = AblePick.Dapapi.AB_GW_Status(Gwid);
                    if (st == 7)
                        iq = false;
                    else if ((Environment.TickCount - bt) > 3000)
                    {
                        iq = false;
                    }
                }
            }
            return st;
        }

        /// <summary>
        /// 单个标签清空命令
        /// </summary>
        /// <param name="Gwid"></param>
        /// <param name="tagAddr"></param>
        public void Tag_Clear(int Gwid, short tagAddr)
        {
            // Nothing is sent unless the gateway is at status 7. Address 0 clears both +252 and
            // -252, and any other address clears only that tag. Each clear sends zero number, LED
            // and buzzer values and an empty string, and clears the AHA display and buzzer. Unlike
            // the list overload, it sends no DIO reset.
            try
            {
                if (AblePick.Dapapi.AB_GW_Status(Gwid) == 7)
                {
                    if (tagAddr == 0)
                    {
                        //標籤廣播關閉所有燈
                        AblePick.Dapapi.AB_LB_DspNum(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0, 0, -3);
                        AblePick.Dapapi.AB_LB_DspNum(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0, 0, -3);
                        AblePick.Dapapi.AB_LED_Dsp(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0, 0);
                        AblePick.Dapapi.AB_LED_Dsp(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0, 0);

                        //--Buzzer
                        AblePick.Dapapi.AB_BUZ_On(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0);
                        AblePick.Dapapi.AB_BUZ_On(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0);

                        AblePick.Dapapi.AB_LB_DspStr(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), "", 0, -3);
                        AblePick.Dapapi.AB_LB_DspStr(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, "", 0, -3);

                        AblePick.Dapapi.AB_AHA_ClrDsp(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO));
                        AblePick.Dapapi.AB_AHA_ClrDsp(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO);

                        AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0);
                        AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0);
                    }
                    else
                    {
                        //--標籤數據
                        AblePick.Dapapi.AB_LB_DspNum(Gwid, tagAddr, 0, 0, -3);

                        //--L1~L12
                        AblePick.Dapapi.AB_LED_Dsp(Gwid, tagAddr, 0, 0);

                        //--Buzzer
                        AblePick.Dapapi.AB_BUZ_On(Gwid, tagAddr, 0);

                        AblePick.Dapapi.AB_LB_DspStr(Gwid, tagAddr, "", 0, -3);

                        AblePick.Dapapi.AB_AHA_ClrDsp(Gwid, tagAddr);

                        AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, tagAddr, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_Clear:" + ex.Message });
            }
        }

        /// <summary>
        /// 多个标签清空命令
        /// </summary>
        /// <param name="GWID"></param>
        public void Tag_Clear(List<int> GWID)
        {
            // Clears every gateway at status 7, always through the ±252 pair, and also resets the
            // DIO outputs. Other gateways are skipped without a warning. There is no catch here,
            // so a throwing call stops the loop and reaches the caller.
            for (int i = 0; i < GWID.Count; i++)    //标签复位广播命令，关闭数据显示和灯光显示、蜂鸣器、小窗口、小灯
            {
                if (AblePick.Dapapi.AB_GW_Status(GWID[i]) == 7)
                {
                    //--標籤數據
                    AblePick.Dapapi.AB_LB_DspNum(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0, 0, -3);
                    AblePick.Dapapi.AB_LB_DspNum(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0, 0, -3);

                    //--L1~L12
                    AblePick.Dapapi.AB_LED_Dsp(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0, 0);
                    AblePick.Dapapi.AB_LED_Dsp(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0, 0);

                    AblePick.Dapapi.AB_LB_DspStr(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), "", 0, -3);
                    AblePick.Dapapi.AB_LB_DspStr(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, "", 0, -3);

                    //--Buzzer
                    AblePick.Dapapi.AB_BUZ_On(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0);
                    AblePick.Dapapi.AB_BUZ_On(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0);

                    AblePick.Dapapi.AB_AHA_ClrDsp(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO));
                    AblePick.Dapapi.AB_AHA_ClrDsp(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO);

                    AblePick.Dapapi.AB_AHA_BUZ_On(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0);
                    AblePick.Dapapi.AB_AHA_BUZ_On(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0);

                    AblePick.Dapapi.AB_DIO_SetDO(GWID[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), 0, 0);
                    AblePick.Dapapi.AB_DIO_SetDO(GWID[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, 0, 0);
                }
            }
        }

        /// <summary>
        /// Any positive address resets that single tag, while 0 and negative addresses both reset
        /// the +252/-252 pair. Unlike Tag_Clear, it does not check the gateway status first.
        /// </summary>
        public void Tag_Reset(int Gwid, short tagAddr)
        {
            try
            {
                if (tagAddr > 0)
                {
                    AblePick.Dapapi.AB_TAG_Reset(Gwid, tagAddr);
                }
                else
                {
                    AblePick.Dapapi.AB_TAG_Reset(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO);
                    AblePick.Dapapi.AB_TAG_Reset(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO));
                }

            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_Reset:" + ex.Message });
            }

        }

        /// <summary>
        /// Address 0 is sent to the +252/-252 pair; every other value, negative ones included, is
        /// passed through unchanged.
        /// </summary>
        public void Tag_GetAddr(int Gwid, short tagAddr)
        {
            try
            {
                if (tagAddr == 0)
                {
                    AblePick.Dapapi.AB_LB_DspAddr(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO));
                    AblePick.Dapapi.AB_LB_DspAddr(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO);
                }
                else
                {
                    AblePick.Dapapi.AB_LB_DspAddr(Gwid, tagAddr);
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_GetAddr:" + ex.Message });
            }
        }

        /// <summary>
        /// 單個標簽顯示數據亮燈亮色閃爍函數
        /// </summary>
        /// <param name="Gwid">網關ID</param>
        /// <param name="iNodeAddr">節點ID</param>
        /// <param name="CaseUnit">仓位号</param>
        /// <param name="sShowData">数据内容</param>
        /// <param name="Ldbs">数据类型庫位移庫入庫出庫</param>
        /// <param name="dot">需要顯示功能字符數值“0”表示數值顯示不帶小數點“6”表示最后兩位整數顯示小數點第一位</param>
        /// <param name="iStrInterval">標簽閃爍次數（1-30為閃爍次數，0表示點亮之后始終點亮沒有閃爍，-1表示閃爍由硬件設置決定）</param>
        /// <param name="iLEDColor">燈光是否閃爍（0-7為燈光顏色，12永久紅色，13永法绿色，14永久黃色，15永久白色）</param>
        public void Tag_ShowData_One(int Gwid, int iNodeAddr, string CaseUnit, int sShowData, string Ldbs, short iStrInterval = 0, byte iLEDColor = 1, string dot = "0")
        {
            try
            {
                // The decimal-point mask comes from GetDotNum; "0", empty or null gives 0.
                byte dotNum = GetDotNum(dot);

                // Two blink values are derived here. iStrInterval itself goes to the string call
                // unchanged, while iStrInterval2 goes to the LED call. For -3 the LED value is 0,
                // 0 becomes 1, and any other value is kept, so 5 stays 5.
                int iStrInterval1;
                if (iStrInterval == -3)
                    iStrInterval1 = 0;
                else
                    iStrInterval1 = iStrInterval == 0 ? 1 : iStrInterval;
                byte iStrInterval2 = (byte)iStrInterval1;

                string str;
                // Builds the display text from the type letter; the examples use CaseUnit "12" and
                // a count of 5. "C" gives "C12  5", "F" gives "F12-05" and "H" gives "H12---".
                // "N", "M" and "W" ignore CaseUnit, so a count of 42 gives "N   42". "P" ignores
                // the count. Any other letter simply joins all three parts, e.g. "X" gives "X125".
                switch (Ldbs)
                {
                    case "P":
                        str = Ldbs + CaseUnit;
                        break;
                    case "C":
                        str = Ldbs + CaseUnit + sShowData.ToString().PadLeft(3, ' '); //put count into str
                        break;
                    case "H":
                        str = Ldbs + CaseUnit + "---";
                        break;
                    case "F":
                        str = Ldbs + CaseUnit + "-" + sShowData.ToString().PadLeft(2, '0');
                        break;
                    case "N":
                        str = Ldbs + sShowData.ToString().PadLeft(5, ' ');
                        break;
                    case "M":
                        str = Ldbs + sShowData.ToString().PadLeft(5, ' ');
                        break;
                    case "W":
                        str = Ldbs + sShowData.ToString().PadLeft(5, ' ');
                        break;
                    default:
                        str = Ldbs + CaseUnit + sShowData.ToString();
                        break;
                }

                // Short texts are right-aligned in six characters, so "P3" becomes "    P3".
                // Longer texts are sent as they are, without trimming. Six is the length the
                // formats above produce for a two-character bin number.
                if (str.Length < 6)
                {
                    str = str.PadLeft(6, ' ');
                }

                // A non-zero address records the text, then sends text and LED to that tag alone.
                // A zero address sends to both +252 and -252 and skips the record.
                if (iNodeAddr != 0)
                {
                    // The record key is the gateway id and node address joined as text, so gateway
                    // 1 and node 23 give "123". The record is updated before the tag command, so
                    // it changes even if the send then throws.
                    LightDataRecord.GateLempData[Gwid.ToString() + iNodeAddr.ToString()].Data = str;

                    AblePick.Dapapi.AB_LB_DspStr(Gwid, iNodeAddr, str, dotNum, iStrInterval);
                    // A byte is never negative, so this admits colors 0 to 9. Values of 10 and
                    // above leave the LED untouched while the text is still shown.
                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, iNodeAddr, iLEDColor, iStrInterval2);
                    }

                }
                else
                {
                    AblePick.Dapapi.AB_LB_DspStr(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, str, dotNum, iStrInterval);
                    AblePick.Dapapi.AB_LB_DspStr(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), str, dotNum, iStrInterval);

                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, iLEDColor, iStrInterval2);
                        AblePick.Dapapi.AB_LED_Status(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), iLEDColor, iStrInterval2);
                    }
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "LEDControl亮灯异常：" + ex.Message });
            }
        }

        /// <summary>
        /// 二窗标签亮灯（0-99）
        /// </summary>
        /// <param name="Gwid"></param>
        /// <param name="iNodeAddr"></param>
        /// <param name="CaseUnit"></param>
        /// <param name="sShowData"></param>
        /// <param name="iStrInterval"></param>
        /// <param name="iLEDColor"></param>
        public void Tag_ShowData_Two(int Gwid, int iNodeAddr, string CaseUnit, int sShowData, string dot, short iStrInterval, byte iLEDColor)
        {
            try
            {
                byte dotNum = GetDotNum(dot);

                // The bin number must be all digits because it is parsed to int for the two-window
                // call. Non-digit text is reported and nothing is sent. An empty CaseUnit passes
                // IsNumber, since there are no characters to fail, but int.Parse then throws and
                // the catch queues it as a warning.
                if (!IsNumber(CaseUnit))
                {
                    QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = string.Format("二窗标签发送信号失败：仓位号的内容必须是数字{0}, {1}, {2}, {3}", Gwid, iNodeAddr, CaseUnit, sShowData) });
                    return;
                }

                // The LED blink is 0 for -3 and 1 for every other value, unlike Tag_ShowData_One,
                // which keeps other values such as 5.
                byte iStrInterval2 = (byte)(iStrInterval == -3 ? 0 : 1);
                
                if (iNodeAddr != 0)
                {
                    AblePick.Dapapi.AB_2W_LB_DspNum(Gwid, iNodeAddr, int.Parse(CaseUnit), sShowData, dotNum, iStrInterval);
                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, iNodeAddr, iLEDColor, iStrInterval2);
                    }
                }
                else
                {
                    // For address 0 the same two-window text goes to +252 and -252, with CaseUnit
                    // parsed again for each call.
                    AblePick.Dapapi.AB_2W_LB_DspNum(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, int.Parse(CaseUnit), sShowData, dotNum, iStrInterval);
                    AblePick.Dapapi.AB_2W_LB_DspNum(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), int.Parse(CaseUnit), sShowData, dotNum, iStrInterval);

                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, iLEDColor, iStrInterval2);
                        AblePick.Dapapi.AB_LED_Status(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), iLEDColor, iStrInterval2);
                    }
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "LEDControl亮灯异常：" + ex.Message });
            }
        }

        /// <summary>
        /// 三窗标签亮灯（0-999）
        /// </summary>
        /// <param name="Gwid"></param>
        /// <param name="iNodeAddr"></param>
        /// <param name="CaseUnit"></param>
        /// <param name="sShowData"></param>
        /// <param name="iStrInterval"></param>
        /// <param name="iLEDColor"></param>
        public void Tag_ShowData_Three(int Gwid, int iNodeAddr, string CaseUnit, int sShowData, string dot, short iStrInterval, byte iLEDColor)
        {
            try
            {
                string H;
                string L;

                byte dotNum = GetDotNum(dot);

                // The bin number is reduced to exactly two characters and split into high and low
                // digit strings. "7" becomes "07" (H "0", L "7"), "123" is cut to "12" (H "1", L
                // "2"), and "" becomes "00". Non-digit characters are not rejected here, unlike
                // Tag_ShowData_Two.
                string caseun = CaseUnit.ToString();
                if (caseun.Length > 2)
                {
                    caseun = caseun.Substring(0, 2);
                }
                else
                {
                    caseun = caseun.PadLeft(2, '0');
                }

                H = caseun.Substring(0, 1);
                L = caseun.Substring(1, 1);

                byte iStrInterval2 = (byte)(iStrInterval == -3 ? 0 : 1);

                if (iNodeAddr != 0)
                {
                    AblePick.Dapapi.AB_3W_LB_DspNum(Gwid, iNodeAddr, H, L, sShowData, dotNum, iStrInterval);
                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, iNodeAddr, iLEDColor, iStrInterval2);
                    }
                }
                else
                {
                    AblePick.Dapapi.AB_3W_LB_DspNum(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, H, L, sShowData, dotNum, iStrInterval);
                    AblePick.Dapapi.AB_3W_LB_DspNum(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), H, L, sShowData, dotNum, iStrInterval);

                    if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR)
                    {
                        AblePick.Dapapi.AB_LED_Status(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, iLEDColor, iStrInterval2);
                        AblePick.Dapapi.AB_LED_Status(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), iLEDColor, iStrInterval2);
                    }

                }

            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "LEDControl亮灯异常：" + ex.Message });
            }

        }

        /// <summary>
        /// Shows a plain number with the mask from GetDotNum, passing iStrInterval unchanged.
        /// Address 0 goes to -252 and then +252.
        /// </summary>
        public void AB_LB_DspNum(int Gwid, int iNodeAddr, int sShowData, string iDigitPoint, short iStrInterval, byte iLEDColor, byte iLEDInterval = 0)
        {
            try
            {
                byte iDigitPoint1 = GetDotNum(iDigitPoint);

                if (iNodeAddr != 0)
                {
                    AblePick.Dapapi.AB_LB_DspNum(Gwid, iNodeAddr, sShowData, iDigitPoint1, iStrInterval);
                }
                else
                {
                    AblePick.Dapapi.AB_LB_DspNum(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), sShowData, iDigitPoint1, iStrInterval);
                    AblePick.Dapapi.AB_LB_DspNum(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, sShowData, iDigitPoint1, iStrInterval);

                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_ShowData:" + ex.Message });
            }

        }

        /// <summary>
        /// Sets a DIO channel after reducing iStrInterval to 0 for -3 and 1 for anything else.
        /// Address 0 goes to the ±252 pair.
        /// </summary>
        public void AB_DIO_SetDO(int Gwid, int iNodeAddr, int channel, short iStrInterval)
        {
            try
            {
                if (iNodeAddr != 0)
                {
                    byte iStrInterval2 = (byte)(iStrInterval == -3 ? 0 : 1);

                    AblePick.Dapapi.AB_DIO_SetDO(Gwid, iNodeAddr, channel, iStrInterval2);
                }
                else
                {
                    byte iStrInterval2 = (byte)(iStrInterval == -3 ? 0 : 1);

                    AblePick.Dapapi.AB_DIO_SetDO(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), channel, iStrInterval2);
                    AblePick.Dapapi.AB_DIO_SetDO(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, channel, iStrInterval2);

                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_ShowData:" + ex.Message });
            }

        }

        /// <summary>
        /// Address 0 is refused with a warning, so every command below targets a single display.
        /// With isfmx true, only the buzzer call is made, with fmxState. Otherwise the display is
        /// cleared first, then the text is written unless iStrInterval is -3 or the text is empty.
        /// The LED is set for colors 0 to 9 whenever the text is non-empty, so -3 with text clears
        /// the display yet still sets the LED with blink 0.
        /// </summary>
        public void AB_AHA_DspStr(int Gwid, int iNodeAddr, string sShowData, bool isfmx, short fmxState, byte iLEDColor, short iStrInterval)
        {
            try
            {
                byte iStrInterval2 = (byte)(iStrInterval == -3 ? 0 : 1);

                if (iNodeAddr == 0)
                {
                    QueTips.Tips.Enqueue(new QueueModel() { Type = (int)MessageType.warning, Msg = "订单显示器的地址不能为0" });
                }
                else
                {
                    if (isfmx == true)
                    {
                        if (iNodeAddr != 0)
                            AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, iNodeAddr, fmxState);
                        else
                        {
                            AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, fmxState);
                            AblePick.Dapapi.AB_AHA_BUZ_On(Gwid, -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), fmxState);
                        }
                    }
                    else
                    {
                        AblePick.Dapapi.AB_AHA_ClrDsp(Gwid, iNodeAddr);
                        if (iStrInterval != -3 && sShowData != "")
                            AblePick.Dapapi.AB_AHA_DspStr(Gwid, iNodeAddr, sShowData, 1, 1);
                        if (iLEDColor >= 0 && iLEDColor < SUBCMD_COMU_ERROR && sShowData != "")
                        {
                            AblePick.Dapapi.AB_LED_Status(Gwid, iNodeAddr, iLEDColor, iStrInterval2);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_ShowData:" + ex.Message });
            }

        }

        /// <summary>
        /// 设置要显示出来的灯光信息
        /// </summary>
        /// <param name="sShowdata"></param>
        /// <returns></returns>
        private string DisposedLedStr(string sShowdata)
        {
            // Forces the text to exactly three characters. "ABCD" is cut to "ABC", "7" is padded
            // on the left to "  7", and three characters pass through unchanged. A null argument
            // throws here.
            int strlength = sShowdata.Length;
            string str = "";
            if (strlength > 3)
            {
                str = sShowdata.Substring(0, 3);
            }
            else if (strlength < 3)
            {
                str = sShowdata.PadLeft(3);
            }
            else
            {
                str = sShowdata;
            }
            return str;
        }

        /// <summary>
        /// 獲取功能字符數值
        /// </summary>
        /// <param name="iDigitPoint"></param>
        /// <returns></returns>
        private byte GetDotNum(string iDigitPoint)
        {
            try
            {
                // Returns a decimal-point mask. Null, blank and "0" give 0. A single digit is used
                // as its own value, so "3" gives 3 and "9" gives 9. A comma list sums the bit
                // values from GetDot, so "3,1" gives 4 + 1 = 5 and "1,2,6" gives 35. Anything else
                // gives 0, including "12" or a list that starts with a comma such as ",3", and so
                // does any parse failure caught below.
                byte sum = 0;
                if (string.IsNullOrWhiteSpace(iDigitPoint))
                    iDigitPoint = "0";

                if (iDigitPoint != "0")
                {
                    if (iDigitPoint.Length == 1 && IsNumber(iDigitPoint))
                    {
                        sum = Byte.Parse(iDigitPoint);
                    }
                    else if (iDigitPoint.IndexOf(",") > 0)
                    {
                        string[] dots = iDigitPoint.Split(',');
                        foreach (string dot in dots)
                        {
                            // Each list entry is added once per occurrence, so "6,6" gives 64;
                            // entries that GetDot does not know add 0.
                            sum += GetDot(dot);
                        }
                    }
                    else//錯誤的設置
                    {
                        sum = 0;
                    }
                }

                return sum;

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps position n from 1 to 6 to the bit value 2^(n-1): "1" gives 1, "3" gives 4 and "6"
        /// gives 32. Matching is exact, so " 3" from a list written as "1, 3" gives 0.
        /// </summary>
        private byte GetDot(string str)
        {
            switch (str)
            {
                case "1":
                    return 1;
                case "2":
                    return 2;
                case "3":
                    return 4;
                case "4":
                    return 8;
                case "5":
                    return 16;
                case "6":
                    return 32;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True when every character is a decimal digit per Char.IsDigit, and also true for an
        /// empty string because the loop never runs. A null value throws.
        /// </summary>
        private bool IsNumber(string value)
        {
            bool b = true;
            for (int i = 0; i < value.Length; i++)
            {
                if (!Char.IsDigit(value, i))
                {
                    b = false;
                    return b;
                }
            }
            return b;
        }

        /// <summary>
        /// 接收標簽返回的數據
        /// </summary>
        /// <param name="Gwid"></param>
        /// <param name="iNodeAddr"></param>
        /// <param name="rData"></param>
        /// <returns></returns>
        public int Tag_RcvDate(ref int Gwid, ref int iNodeAddr, ref string rData)
        {
            try
            {
                // The subcommand is preset to 6 and its returned value is not passed back. The
                // overload with Subcmd exposes it.
                short iSubCmd = 6;
                short iMsgType = 0;
                // iDatLen goes in as the 200-byte buffer size and comes back as the received
                // length, which bounds the decoding below.
                short iDatLen = 200;
                byte[] mData = new byte[200];
                int iRet = AblePick.Dapapi.AB_Tag_RcvMsg(ref Gwid, ref iNodeAddr, ref iSubCmd, ref iMsgType, mData, ref iDatLen);
                // Only a positive result yields data. Zero and negative results both return 0 and
                // leave rData unchanged.
                if (iRet > 0)
                {
                    // The sign of the node address is dropped, so -23 is reported as 23.
                    iNodeAddr = Math.Abs(iNodeAddr);
                    // ASCII decoding turns any byte above 127 into "?". NUL padding and
                    // backslashes are then removed, so "A\0\0" becomes "A".
                    rData = System.Text.Encoding.ASCII.GetString(mData, 0, iDatLen);
                    rData = rData.Replace("\0", "");
                    rData = rData.Replace("\\", "");//去掉0x5c（\）
                    return iRet;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_RcvDate:" + ex.Message });
                return 0;
            }
        }

        /// <summary>
        /// 接收標簽返回的數據
        /// </summary>
        /// <param name="Gwid"></param>
        /// <param name="iNodeAddr"></param>
        /// <param name="rData"></param>
        /// <returns></returns>
        public int Tag_RcvDate(ref int Gwid, ref int iNodeAddr, ref string rData, ref short Subcmd)
        {
            try
            {
                // Same as the overload above, except that the caller's Subcmd is passed in and
                // receives the message's subcommand.
                short iMsgType = 0;
                short iDatLen = 200;
                byte[] mData = new byte[200];
                int iRet = AblePick.Dapapi.AB_Tag_RcvMsg(ref Gwid, ref iNodeAddr, ref Subcmd, ref iMsgType, mData, ref iDatLen);
                if (iRet > 0)
                {
                    iNodeAddr = Math.Abs(iNodeAddr);
                    rData = System.Text.Encoding.ASCII.GetString(mData, 0, iDatLen);
                    rData = rData.Replace("\0", "");
                    rData = rData.Replace("\\", "");//去掉0x5c（\）
                    return iRet;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_RcvDate:" + ex.Message });
                return 0;
            }
        }

        /// <summary>
        /// Unlike the two Tag_RcvDate overloads, any non-zero result, negative ones included, is
        /// decoded and returned as is, and the message type comes back through msgType. For
        /// subcommand 100 the same buffer goes to AB_GW_RcvButton and its result is appended, so
        /// empty data with a result of 3 gives "cnt=3".
        /// </summary>
        public int Tag_RcvErrorDate(ref int Gwid, ref int iNodeAddr, ref string rData, ref short Subcmd, ref short msgType)
        {
            try
            {
                short iDatLen = 200;
                byte[] mData = new byte[200];
                int iRet = AblePick.Dapapi.AB_Tag_RcvMsg(ref Gwid, ref iNodeAddr, ref Subcmd, ref msgType, mData, ref iDatLen);
                if (iRet != 0)
                {
                    iNodeAddr = Math.Abs(iNodeAddr);
                    rData = System.Text.Encoding.ASCII.GetString(mData, 0, iDatLen);
                    rData = rData.Replace("\0", "");
                    rData = rData.Replace("\\", "");

                    if (Subcmd == SUBCMD_NO_LIGHT_PUSH)
                    {
                        // isize starts at the received length, not at the buffer size.
                        int isize = iDatLen;
                        int cnt = AblePick.Dapapi.AB_GW_RcvButton(mData, ref isize);
                        rData += "cnt=" + cnt.ToString();
                    }

                    return iRet;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.warning, Msg = "Tag_RcvDate:" + ex.Message });
                return 0;
            }
        }


        /// <summary>
        /// 取得設備診斷信息
        /// </summary>
        /// <param name="Gwid"></param>
        /// <returns></returns>
        public int Tag_GW_TagDiag(ref int Gwid, out string rData)
        {
            // Requests diagnostics from the gateway with argument 2, then reads one gateway
            // message into a 2000-byte buffer. The method returns the request's result, not the
            // read's.
            int a = AblePick.Dapapi.AB_GW_TagDiag(Gwid, 2);
            short iBuffID = -1;
            short iMsgType = -1;
            short iBuffSize = 2000;
            byte[] Buf = new byte[2000];

            int b = AblePick.Dapapi.AB_GW_RcvMsg(Gwid, Buf);

            rData = "";
            // All 2000 bytes are written as decimal numbers with no separator, trailing zeros
            // included, so bytes 1, 23, 0 give "1230". The result is always at least 2000
            // characters long.
            foreach (byte i in Buf)
            {
                rData += int.Parse(i.ToString());
            }
            return a;
        }

        //Updated 20160901
        public int NewRcvMsg(ref int Gwid, ref int iNodeAddr, ref string rData, ref string UID, ref string cmdType)
        {
            string sData;
            string sTextUID;

            // The UID buffer holds 20 bytes, but only the first 10 are converted below.
            byte maxLen = 20;
            byte[] dataUID = new byte[maxLen];
            var maxLen1 = 200;
            byte[] dataD = new byte[maxLen1];

            short iSubCmd = -1;

            int iBuffID = 0;
            short iMsgType1 = 0;
            int iDatLen = 200;  //rcvdataLen
            int iRet;
            int cnt1 = 0;

            string sTxt = "";
            sData = "";
            int i = AblePick.Dapapi.AB_GW_Status(0);
            // iDatLen goes in as the data buffer size and comes back as the received length that
            // Bin2Str uses.
            iRet = AblePick.Dapapi.AB_Tag_RcvUIDMsg(ref Gwid, ref iNodeAddr, ref iSubCmd, ref iMsgType1, ref iBuffID, ref cnt1, dataD, dataUID, ref iDatLen);
            if (iRet > 0)
            {
                sData = Bin2Str(dataD, 0, iDatLen);
                sTextUID = Bin2Str(dataUID, 0, 10);
                
                rData = sData;
                UID = sTextUID;

                iNodeAddr = Math.Abs(iNodeAddr);

                sTxt = "GW_ID:" + Gwid.ToString() + ",Tag_Node:" + iNodeAddr.ToString() + ",SubCmd:" + iSubCmd.ToString() + " MsgType:" + iMsgType1.ToString() + " Buffer ID:" + iBuffID.ToString() + ",RcvUID:" + sTextUID + ",Arrow_index:" + cnt1.ToString() + ",Data:" + sData;

                // Codes set here: 6 gives "right", 10 "cs", 12 "wzx" and 13 "kj". 60 gives "gs"
                // only when the third data character is "1". 37 with type 1 gives "kp" and with
                // type 2 "right". 100 with type 0 gives "kp" and with type 1 "fm". 252 gives "td".
                // Each case also appends its own log text.
                switch (iSubCmd)
                {
                    case SUMCMD_CONFIRM_BUTTON:  //Confirm 按鈕被按壓
                        cmdType = "right";
                        sTxt += "Message:Confirmation key is pressed";
                        break;
                    case SUBCMD_SHORTAGE_BUTTON: //Shortage按鈕被按下
                        sTxt += "Message:Shortage key is pressed";
                         break;
                    case SUBCMD_COMU_ERROR:  //Communication fail(time out)
                        cmdType = "cs";
                        sTxt += "Message:Communication fail(Time out)";
                        break;
                    case SUBCMD_UNEXECUTED:  //Unexecuted command
                        cmdType = "wzx";
                        sTxt += "Message:Un-executed command";
                        break;
                    case SUBCMD_KEY_JAM:  //Keypad jam 
                        cmdType = "kj";
                        sTxt += "Message:Confirmation key fault(Key jam)";
                        break;
                    case SUBCMD_DIRECIVED:  //Directed
                        int iCode = 0;
                        string sCode = "";
                        // The data must be at least three characters long; otherwise Substring
                        // throws straight out of this method.
                        sCode = sData.Substring(2, 1);
                        if (sCode == "1")
                        {
                            cmdType = "gs";
                        }
                        break;

                    case SUBCMD_STOCKMODE_RFCONFIRM:  //Stak mode not light的按鈕被按下
                        switch (iMsgType1)
                        {
                            case 1:  //Stack mode的Confirm按鈕被按下
                                sTxt += "RF CAPS no light confirm button pressed";
                                cmdType = "kp";
                                break;
                            case 2:  //Stack mode的Confirm按鈕被按下
                                sTxt += "RF CAPS confirm button pressed";
                                cmdType = "right";
                                break;
                            case 3:  //Stack mode的Shortage按鈕被按下
                                sTxt += "RF CAPS shortage button pressed";
                                break;
                            case 4:  //Stack mode的Cycle Edit開啟
                                sTxt += "RF CAPS cycle edit enabled";
                                break;
                        }
                        break;

                    case SUBCMD_NO_LIGHT_PUSH: //某標籤電子標簽提醒匹配框為紅色（沒亮燈）的按鍵被按壓
                        switch (iMsgType1)
                        {
                            case 0:  //未亮燈鍵按下
                                // Reads the button sequence code from the same data buffer. Codes
                                // 1 to 12 are described and other values are logged as unknown;
                                // cmdType is "kp" in every case.
                                int kp = AblePick.Dapapi.AB_GW_RcvButton(dataD, ref iDatLen);
                                cmdType = "kp";
                                switch (kp)
                                {
                                    case 1:
                                        sTxt += "Only CONFIRM button)";
                                        break;
                                    case 2:
                                        sTxt += "Only UP button)";
                                        break;
                                    case 3:
                                        sTxt += "Only DOWN button)";
                                        break;
                                    case 4:
                                        sTxt += "First UP, then CONFIRM)";
                                        break;
                                    case 5:
                                        sTxt += "First DOWN , then CONFIRM)";
                                        break;
                                    case 6:
                                        sTxt += "First UP and DOWN , then CONFIRM)";
                                        break;
                                    case 7:
                                        sTxt += "First DOWN , then UP)";
                                        break;
                                    case 8:
                                        sTxt += "First CONFIRM , then UP)";
                                        break;
                                    case 9:
                                        sTxt += "First DOWN and CONFIRM , then UP)";
                                        break;
                                    case 10:
                                        sTxt += "First UP , then DOWN)";
                                        break;
                                    case 11:
                                        sTxt += "First CONFIRM , then DOWN)";
                                        break;
                                    case 12:
                                        sTxt += "First UP and CONFIRM , then DOWN)";
                                        break;
                                    default:
                                        sTxt += "UnKnow)";
                                        break;
                                }
                                break;

                            case 1:  //Tag busy
                                cmdType = "fm";
                                // For a busy tag, the key code read from the data is only logged.
                                int s1 = AblePick.Dapapi.AB_GW_RcvButton(dataD, ref iDatLen);
                                sTxt += "Message:Tag busy. KeyType:" + s1.ToString();
                                break;

                            case 2:  //First記錄已消失
                                sTxt += "Message:First record disappear";
                                break;

                            case 3:  //Last記錄已confirm
                                sTxt += "Message:506-3W-123 Last Record Confirmed";
                                break;

                            case 4:  // [Function button
                                // Function keys are reported 1-based, so a first data byte of 0 is
                                // logged as button 1.
                                int fkey = dataD[0] + 1;
                                sTxt += "Function button is pushed:" + fkey.ToString();
                                break;
                        }
                        break;

                    case SUBCMD_DIAGRESULT:  //test result returned by Tag
                        sTxt += "DiagResult";  //2017.12.22
                        break;

                    case SUBCMD_PRODUCT_FUNCTIONSETTING_INFO:  //ACK
                        cmdType = "td";
                        break;
                }

                // Every received message is logged as info, including ones that no case matched.
                QueTips.Tips.Enqueue(new QueueModel { Type = (int)MessageType.info, Msg = "Tag_RcvDate:" + sTxt + "\r\n" });
                return 1;

            }
            return 0;
        }

        /// <summary>
        /// Converts cnt bytes to characters one for one, with Convert.ToChar keeping the byte value
        /// as the code point. Zero bytes are skipped rather than ending the string, so 0x41, 0,
        /// 0x42 gives "AB". Both calls pass start 0, so the zero test and the appended byte look at
        /// the same position.
        /// </summary>
        private string Bin2Str(byte[] bufbin, int start, int cnt)
        {
            string str = string.Empty;
            for (int i = 0; i < cnt; i++)
            {
                if (bufbin[i] == 0)
                {
                    str = (str ?? "");
                }
                else
                {
                    str += Convert.ToChar(bufbin[start + i]);
                }
            }
            return str;
        }

        #endregion

        /// <summary>
        /// Sends the on value to the +252/-252 pair on every gateway in the array, with the last
        /// argument fixed at 1. There is no status check or catch, so an exception stops the loop.
        /// </summary>
        public void AB_TAG_RFID(int[] Gwids, byte on)
        {
            for (int i = 0; i < Gwids.Length; i++)
            {
                AblePick.Dapapi.AB_TAG_RFID(Gwids[i], SUBCMD_PRODUCT_FUNCTIONSETTING_INFO, on, 1);
                AblePick.Dapapi.AB_TAG_RFID(Gwids[i], -(SUBCMD_PRODUCT_FUNCTIONSETTING_INFO), on, 1);
            }
        }
    }

}
