/*
 * Drives LED pick-to-light tags through the native Dapapi calls for a single controller whose ID
 * comes from the constructor or from LedAPI.INI. Init loads the INI and resolves the ID. Dap_Open
 * then checks or builds the IPINDEX file, opens the API once (guarded by bAPIOpen) and opens the
 * controller, and Dap_Close releases the API. Display, clear, reset and receive calls all use the
 * shared Gwid and the ini reader, so they rely on a successful init and open. Address 0 (or
 * non-positive, depending on the method) sends each command to both 252 and -252 instead of one
 * tag.
 */
using System;
using System.Linq;
using AblePick;

namespace LEDControlDao
{
    /// <summary>
    /// LED控制器类
    /// </summary>
    public class LEDControl
    {
        /// <summary>
        /// 是否初始化状态
        /// </summary>
        public bool bAPIOpen;
        /// <summary>
        /// 配置文件读写对象
        /// </summary>
        IniReadorWrite ini = null;

        /// <summary>
        /// 控制器ID
        /// </summary>
        public int Gwid = -1;

        #region 常量

        /// <summary>
        /// 确认键
        /// </summary>
        private const int SUMCMD_CONFIRM_BUTTON = 6;
        /// <summary>
        /// 补货键
        /// </summary>
        private const int SUBCMD_SHORTAGE_BUTTON = 7;
        /// <summary>
        /// 诊断结果
        /// </summary>
        private const int SUBCMD_DIAGRESULT = 9;
        /// <summary>
        /// 通讯异常
        /// </summary>
        private const int SUBCMD_COMU_ERROR = 10;
        /// <summary>
        /// 任务作业中，请执行完毕后再进行操作
        /// </summary>
        private const int SUBCMD_UNEXECUTED = 12;
        /// <summary>
        /// 按键卡滞
        /// </summary>
        private const int SUBCMD_KEY_JAM = 13;

        /// <summary>
        /// 循环编辑确认
        /// </summary>
        private const int SUBCMD_CYCLEEDIT_CONFIRM = 36;
        /// <summary>
        /// 储位模式RF确认
        /// </summary>
        private const int SUBCMD_STOCKMODE_RFCONFIRM = 37;
        /// <summary>
        /// 显示内容、状态灯、蜂鸣器的强制设定
        /// </summary>
        private const int SUBCMD_DIRECIVED = 60;
        /// <summary>
        /// 无灯推
        /// </summary>
        private const int SUBCMD_NO_LIGHT_PUSH = 100;
        /// <summary>
        /// SUBCMD
        /// </summary>
        private const int SUBCMD_PRODUCT_FUNCTIONSETTING_INFO = 252;
        #endregion
       
        /// <summary>
        /// 初始化
        /// </summary>
        public LEDControl()
        {
            // Gwid is still -1 here, so Init takes the controller ID from the INI.
            LEDControl_Init();//初始化
        }
        /// <summary>
        /// 指定控制器ID生成对象
        /// </summary>
        /// <param name="_Gwid">控制器ID</param>
        public LEDControl(int _Gwid)
        {
            // Set before Init so that a non-negative ID given here wins and the INI ID is never
            // read.
            Gwid = _Gwid;
            LEDControl_Init();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public int LEDControl_Init()
        {
            try
            {
                // The INI path is built from the current working directory, not the executable's
                // folder, so starting the program from elsewhere reads a different file.
                ini = new IniReadorWrite(System.IO.Directory.GetCurrentDirectory() + "\\LedAPI.INI");
                // An ID given to the constructor is kept; otherwise a missing ID defaults to -1 and is
                // reported as a configuration error with return -1. A non-numeric ID throws, is shown
                // to the user and gives -2.
                if (Gwid < 0) Gwid = int.Parse(ini.ReadValue("控制器设置", "ID", "-1"));
                if (Gwid < 0)
                {
                    ShowMsgbox.Show("配置文件错误，控制器设置,请检查LEDAPI.INI");
                    return -1;
                }
                // Reached only when init succeeds; each successful init marks the API as not open,
                // so the next Dap_Open calls AB_API_Open again. A failed init returns before this
                // and leaves the flag as it was.
                bAPIOpen = false;
            }
            catch (System.Exception ex)
            {
                ShowMsgbox.Show(ex.Message);
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Opens the native API at most once. It returns 1 when it opens it now, 0 when it is
        /// already open and -1 when AB_API_Open returns a negative value. Exceptions come back
        /// wrapped with an "APIOpen:" prefix.
        /// </summary>
        private int APIOpen()
        {
            if (bAPIOpen == false)
            {
                try
                {
                    int ret = Dapapi.AB_API_Open();
                    if (ret < 0)
                    {
                        return -1;
                    }
                    bAPIOpen = true;
                    return 1;
                }
                catch (System.Exception e)
                {
                    throw (new System.Exception("APIOpen:" + e.Message, e));
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 after closing an open API and 0 when nothing was open. The flag is cleared
        /// only after AB_API_Close returns without throwing.
        /// </summary>
        private int APIClose()
        {
            int RetVal = 1;

            try
            {
                if (bAPIOpen)
                {
                    Dapapi.AB_API_Close();
                    bAPIOpen = false;
                    RetVal = 1;
                }
                else { RetVal = 0; }
            }
            catch (System.Exception e)
            {
                throw (new System.Exception("APIClose:" + e.Message, e));
            }
            return RetVal;
        }

        //检查IPINDEX 文件是否存在
        private bool CheckedFile(string filename)
        {
            // Ensures the IPINDEX file exists and that every line in it has a separator. Returns
            // false, after showing a message, on bad INI values, a bad line or any I/O error.
            try
            {
                 bool isreadini = ini.ReadValue("控制器设置","IPINDEX","0").Trim() == "1";
                // The file is rebuilt from the INI when it is missing or when the INI flag IPINDEX
                // is not "1". Setting the flag back to 0 therefore forces a rewrite on the next
                // open.
                if (System.IO.File.Exists(filename) == false || isreadini != true)
                {
                    string ID = ini.ReadValue("控制器设置", "ID", "").Trim();
                    string Port = ini.ReadValue("控制器设置", "Port", "").Trim();
                    string IP = ini.ReadValue("控制器设置", "IP", "").Trim();
                    // ID and Port must be non-empty and all digits; IP is only checked for being
                    // non-empty.
                    if (ID == "" || Port == "" || IP == "" || !IsNumber(ID) || !IsNumber(Port))
                    {
                        ShowMsgbox.Show("配置文件不正确，请检查！");
                        return false;
                    }
                    // The rebuilt file has one line, "ID Port IP", separated by single spaces.
                    string usestr = string.Format("{0} {1} {2}", ID, Port, IP);
                    System.IO.File.WriteAllText(filename, usestr);
                    // The flag is written only after the file has been written, so a failed write
                    // leaves the flag unset and the rebuild is tried again next time.
                    ini.WriteValue("控制器设置", "IPINDEX", "1");
                }
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
                {
                    string inputline;
                    while ((inputline = sr.ReadLine()) != null)
                    {
                        int i = inputline.IndexOf(" ");	//指定列有效长度
                        int j = inputline.IndexOf('\t');	//Tab的ascii码

                        // Whichever separator is missing or at position 0 takes the other one's
                        // index. Example: "1\tx" gives i=-1 and j=1, so i becomes 1 and len=1,
                        // which passes. " x" gives i=0 and j=-1, so both become -1 and the line is
                        // rejected.
                        if (i <= 0) i = j;
                        if (j <= 0) j = i;

                        int len = Math.Min(i, j);
                        if (len <= 0)
                        {
                            ShowMsgbox.Show("IPINDEX格式错误!");
                            return false;
                        }

                    }
                    // An empty file contains no lines to reject and is accepted.
                    return true;
                }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show("CheckedFile:读取文件IPINDEX失败!" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 打开LEd(前置条件:控制器和中控处于连接状态)
        /// </summary>
        /// <returns></returns>
        public int Dap_Open()
        {
            // Steps run in a fixed order: the IPINDEX check, API open, ID check, then controller
            // open. Return values are -1 for the first three failures, -2 when the controller
            // fails to open, -10 for an exception and 1 on success.
            try
            {
                if (!CheckedFile("IPINDEX")) //加载文件
                {
                    return -1;
                }
                if (APIOpen() < 0)
                {
                    // This overload also logs the message, because its last argument is true.
                    ShowMsgbox.Show("初始化API失败!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, true);
                    return -1;
                }
                if (Gwid < 0)
                {
                    ShowMsgbox.Show("配置文件错误，控制器设置,请检查LEDAPI.INI");
                    return -1;
                }
                if (Dapapi.AB_GW_Open(Gwid) < 0)
                {
                    ShowMsgbox.Show("控制器'" + Gwid + "'打开失败!");
                    return -2;
                }
                ShowMsgbox.WriteLog("控制器打开成功");
                return 1;
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show(e.Message);
                return -10;
            }
        }
        /// <summary>
        /// 关闭DLL
        /// </summary>
        /// <returns></returns>
        public int Dap_Close()
        {
            try
            {
                // The API-level close result is discarded; 1 means only that no exception was
                // thrown.
                APIClose();
                return 1;
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show(e.Message);
                return -1;
            }
        }
        /// <summary>
        /// 清除接收缓存
        /// </summary>
        public void ClearGWQuene()
        {
            try
            {
                byte[] rcv_buf = new byte[200];
                int rcv_len = 0;
                int rcv_gwId = 0;
                short rcv_tag = -1;
                short rcv_subCmd = 0;
                short rcv_len2 = 0;
                // Keeps pulling queued messages into the 200-byte buffer until AB_Tag_RcvMsg
                // returns 0 or less, discarding them all.
                while (Dapapi.AB_Tag_RcvMsg(ref rcv_gwId, ref rcv_len, ref rcv_tag, ref rcv_subCmd, rcv_buf, ref rcv_len2) > 0)
                { }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show(e.Message);
            }
        }
        #region 小灯
        /// <summary>
        /// 小灯灭
        /// </summary>
        /// <param name="tagAddr">小灯地址(为0时熄灭所有小灯)</param>
        public void Tag_Clear(short tagAddr)
        {
            try
            {
                // Nothing is sent unless AB_GW_Status reports 7 for this controller; otherwise the
                // call silently does nothing.
                if (Dapapi.AB_GW_Status(Gwid) == 7)
                {
                    // Only exactly 0 means all tags. A negative address falls into the else branch
                    // and is sent as a single address.
                    if (tagAddr == 0)
                    {
                        // Each clear command (number display, LED, buzzer, string display, AHA
                        // display and AHA buzzer) is sent to both -252 and 252.
                        Dapapi.AB_LB_DspNum(Gwid, -252, 0, 0, -3);
                        Dapapi.AB_LB_DspNum(Gwid, 252, 0, 0, -3);
                        Dapapi.AB_LED_Dsp(Gwid, -252, 0, 0);
                        Dapapi.AB_LED_Dsp(Gwid, 252, 0, 0);
                        Dapapi.AB_BUZ_On(Gwid, -252, 0);
                        Dapapi.AB_BUZ_On(Gwid, 252, 0);
                        Dapapi.AB_LB_DspStr(Gwid, -252, "", 0, -3);
                        Dapapi.AB_LB_DspStr(Gwid, 252, "", 0, -3);
                        Dapapi.AB_AHA_ClrDsp(Gwid, -252);
                        Dapapi.AB_AHA_ClrDsp(Gwid, 252);
                        Dapapi.AB_AHA_BUZ_On(Gwid, -252, 0);
                        Dapapi.AB_AHA_BUZ_On(Gwid, 252, 0);
                    }
                    else
                    {
                        Dapapi.AB_LB_DspNum(Gwid, tagAddr, 0, 0, -3);
                        Dapapi.AB_LED_Dsp(Gwid, tagAddr, 0, 0);
                        Dapapi.AB_BUZ_On(Gwid, tagAddr, 0);
                        Dapapi.AB_LB_DspStr(Gwid, tagAddr, "", 0, -3);
                        Dapapi.AB_AHA_ClrDsp(Gwid, tagAddr);
                        Dapapi.AB_AHA_BUZ_On(Gwid, tagAddr, 0);
                    }
                }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show("Tag_Clear:" + e.Message);
            }
        }

        /// <summary>
        /// 小灯复位
        /// </summary>
        /// <param name="tagAddr">小灯地址，为0时为广播</param>
        public void Tag_Reset(short tagAddr)
        {
            try
            {
                // Unlike Tag_Clear, any non-positive address (not just 0) resets both 252 and
                // -252.
                if (tagAddr > 0)
                {
                    Dapapi.AB_TAG_Reset(Gwid, tagAddr);
                }
                else
                {
                    Dapapi.AB_TAG_Reset(Gwid, 252);
                    Dapapi.AB_TAG_Reset(Gwid, -252);
                }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show("Tag_Reset:" + e.Message);
            }
        }

        /// <summary>
        /// 获取小灯地址
        /// </summary>
        /// <param name="tagAddr">小灯地址，为0时为请求所有小灯</param>
        public void Tag_GetAddr(short tagAddr)
        {
            try
            {
                if (tagAddr == 0)
                {
                    Dapapi.AB_LB_DspAddr(Gwid, -252);
                    Dapapi.AB_LB_DspAddr(Gwid, 252);
                }
                else
                {
                    Dapapi.AB_LB_DspAddr(Gwid, tagAddr);
                }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show("Tag_GetAddr:" + e.Message);
            }
        }

        /// <summary>
        /// 设置小灯显示
        /// </summary>
        /// <param name="iNodeAddr">小灯地址</param>
        /// <param name="sShowData">显示数据</param>
        public void Tag_SetStr(short iNodeAddr, string sShowData)
        {
            try
            {
                // Blink and colour settings are read from the INI on each call. A value that does
                // not parse as Int16 or byte throws here.
                Int16 iStrInterval = Int16.Parse(ini.ReadValue("控制器设置", "字符闪烁", "0"));		//字符闪烁

                byte iLEDColor = byte.Parse(ini.ReadValue("控制器设置","灯颜色","11"));		//灯颜色
                byte iLEDInterval = byte.Parse(ini.ReadValue("控制器设置", "灯闪烁", "1"));		//灯闪烁
                Tag_ShowData(iNodeAddr, sShowData, "0", iStrInterval, iLEDColor, iLEDInterval);
            }
            catch (System.Exception e)
            {
                // Errors are logged without a message box, then rethrown with a "Tag_SetStr:"
                // prefix to the caller.
                ShowMsgbox.WriteLog("Tag_SetStr:" + e.Message);
                throw (new System.Exception("Tag_SetStr:" + e.Message));
            }
        }

        /// <summary>
        /// 设置小灯显示
        /// </summary>
        /// <param name="iNodeAddr">小灯地址</param>
        /// <param name="sShowData">显示数据</param>
        /// <param name="iDigitPoint">小数点位置</param>
        public void Tag_SetStr(short iNodeAddr, string sShowData, string iDigitPoint)
        {
            // Passes colour 11, which Tag_ShowData's check below 10 rejects. This overload
            // therefore changes only the text and never the LED state.
            Tag_ShowData(iNodeAddr, sShowData, iDigitPoint, 1, 11, 1);
        }

        /// <summary>
        /// 设置小灯显示
        /// </summary>
        /// <param name="iNodeAddr">小灯地址</param>
        /// <param name="sShowData"></param>
        /// <param name="iDigitPoint"></param>
        /// <param name="iStrInterval"></param>
        /// <param name="iLEDColor"></param>
        /// <param name="iLEDInterval"></param>
        public void Tag_SetStr(short iNodeAddr, string sShowData, string iDigitPoint, Int16 iStrInterval, byte iLEDColor, byte iLEDInterval)
        {
            Tag_ShowData(iNodeAddr, sShowData, iDigitPoint,iStrInterval,iLEDColor,iLEDInterval);
        }
        public void Tag_test(short iNodeAddr, string sShowData,int iLEDInterval, byte iLEDColor)
        {
        }
       
        /// <summary>
        /// Converts the decimal-point spec into a bitmask, pads or cuts the text to six characters,
        /// and sends the string and then, if the colour is valid, the LED state. Addresses of 0 or
        /// less go to both 252 and -252.
        /// </summary>
        private void Tag_ShowData(short iNodeAddr, string sShowData, string iDigitPoint, Int16 iStrInterval, byte iLEDColor, byte iLEDInterval)
        {
            try
            {
                byte ddigit = GetDotNum(iDigitPoint);
                // A null string makes DisposedLedStr throw, and the exception is reported by the
                // catch below.
                sShowData = DisposedLedStr(sShowData);//友司LED屏整屏6位数限制
                if (iNodeAddr > 0)
                {
                    Dapapi.AB_LB_DspStr(Gwid, iNodeAddr, sShowData, ddigit, iStrInterval);
                    
                    // Only colours 0–9 set the LED; for example, the INI default of 11 leaves the
                    // light unchanged while the text updates.
                    if (iLEDColor>=0 && iLEDColor < 10)
                        Dapapi.AB_LED_Status(Gwid, iNodeAddr, iLEDColor, iLEDInterval);
                }
                else
                {
                    Dapapi.AB_LB_DspStr(Gwid, -252, sShowData, ddigit, iStrInterval);
                    Dapapi.AB_LB_DspStr(Gwid, 252, sShowData, ddigit, iStrInterval);
                    if (iLEDColor >= 0 && iLEDColor < 10)
                    {
                        Dapapi.AB_LED_Status(Gwid, -252, iLEDColor, iLEDInterval);
                        Dapapi.AB_LED_Status(Gwid, 252, iLEDColor, iLEDInterval);
                    }
                }
            }
            catch (System.Exception e)
            {
                ShowMsgbox.Show("Tag_ShowData:" + e.Message);
            }
        }
        #region sz06数据灯超过6位整体显示
        /// <summary>
        /// sz06数据灯超过6位整体显示
        /// </summary>
        /// <param name="sShowdata"></param>
        /// <returns></returns>
        private string DisposedLedStr(string sShowdata)
        {
            // The result is always six characters: "1234567" becomes "123456" and "12" becomes
            // four spaces followed by "12", which right-aligns short values.
            int str_len = sShowdata.Length;
            if (str_len>6)
            {
                sShowdata = sShowdata.Substring(0,6);
            }else if (str_len < 6)
            {
                sShowdata = sShowdata.PadLeft(6);
            }

            return sShowdata;
        }
        #endregion
      

        //小数点位置
        private byte GetDotNum(string iDigitPoint)
        {
            try
            {
                byte value = 0;

                // Example: "3" gives 3 directly; "1,3" gives GetDot("1")+GetDot("3") = 1+4 = 5;
                // "12", "a" or "" give 0; repeats add again, so "2,2" gives 4, the same as "3".
                if (iDigitPoint != "0")//0是不设置小数点
                {
                    string[] strs = iDigitPoint.Split(',');

                    if (iDigitPoint.Length == 1 && IsNumber(iDigitPoint))
                    {
                        //小数点的位置从右数
                        value = byte.Parse(iDigitPoint);
                    }
                    else
                    {
                        // The first comma must come after at least one character; a spec that
                        // starts with a comma yields 0.
                        if (iDigitPoint.IndexOf(",") > 0)
                        {
                            string[] strings = iDigitPoint.Split(',');

                            foreach (string str in strings)
                            {
                                value += GetDot(str);
                            }
                        }
                        else
                        {
                            value = 0;
                        }
                    }
                }
                return value;
            }
            catch
            {
                // Any parse failure, including a null spec, falls back to no decimal point.
                return 0;
            }
        }

        /// <summary>
        /// Maps position n (1–6) to bit 2^(n-1). Anything else, including padded text like " 2",
        /// contributes 0.
        /// </summary>
        private byte GetDot(string str)
        {
            //小数点的位置从左数
            if (str == "1")
                return 1;
            else if (str == "2")
                return 2;
            else if (str == "3")
                return 4;
            else if (str == "4")
                return 8;
            else if (str == "5")
                return 16;
            else if (str == "6")
                return 32;
            else
                return 0;
        }

        /// <summary>
        /// Returns true for an empty string because the loop never runs; callers either check for
        /// empty first or require a length of 1.
        /// </summary>
        private bool IsNumber(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsDigit(value, i))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="iNodeAddr">小灯地址</param>
        /// <param name="rData">小灯地址UID</param>
        /// <returns></returns>
        public int Tag_RcvDate(short iNodeAddr,ref  string rData)
        {
            // Tag_RcvDate discards the confirm-button flag.
            bool lampType = false;
            return NewRcvMsg(iNodeAddr, ref rData, ref lampType);
        }

        //1044代码解析部分
        private int NewRcvMsg(short iNodeAddr, ref string rData, ref bool lampType)
        {
            short rcv_subCmd, rcv_len2;
            int rcv_gwId, rcv_addr, rcv_len, rcv_type, rcv_extend2, rcv_extend3;
            Byte[] rcv_uid = new Byte[20];
            Byte[] rcv_buf = new Byte[200];

            //------------------parameter------------------
            rcv_gwId = Gwid;
            // The controller ID and address are in/out arguments that AB_Tag_RcvUIDMsg overwrites
            // with the sender of the received message.
            rcv_addr = iNodeAddr;
            rcv_subCmd = -1;
            rcv_len2 = 0;
            rcv_len = 200;
            rcv_extend2 = 0;
            rcv_extend3 = 0;
            int status = Dapapi.AB_GW_Status(0);
            rcv_type = Dapapi.AB_Tag_RcvUIDMsg(ref rcv_gwId, ref rcv_addr, ref rcv_subCmd, ref rcv_len2, ref rcv_extend2, ref rcv_extend3, rcv_buf, rcv_uid, ref rcv_len);
            if (rcv_type > 0)
            {
                // rData becomes the reporting tag's address with '-' and spaces removed, so an
                // address of -15 and one of 15 both give "15".
                rData = rcv_addr.ToString();
                rData = rData.Replace("-", "");
                rData = rData.Replace(" ", "");
                // True only when the message's sub-command equals SUMCMD_CONFIRM_BUTTON (6).
                lampType = (rcv_subCmd == SUMCMD_CONFIRM_BUTTON);
            }
            else
            {
                // When nothing is received, rData is left as the caller passed it, and 0 is
                // returned instead of 1.
                return 0;
            }

            return 1;
        }
        private string Bin2Str(Byte[] bufbin, int start, int cnt)
        {

            string str = string.Empty;

            // Reads cnt bytes from start and turns each non-zero byte into one character. Zero
            // bytes are skipped rather than ending the string.
            for (int i = 0; i < cnt; i++)
            {
                if (bufbin[start + i] == 0) str = str + "";
                else
                { str = str + Convert.ToChar(bufbin[start + i]).ToString(); }
            }
            return str;
        }
        #endregion
    }
}
