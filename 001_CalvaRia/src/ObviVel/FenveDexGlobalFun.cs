/*
 * Wraps the native functions of GenitopElecDll.DLL, all imported with the cdecl calling
 * convention, in instance methods that pass a controller number and command arguments straight
 * through to the matching native call. The class keeps no fields of its own, so each wrapper
 * depends only on its arguments and on the library. The wrappers differ mainly in how a managed
 * exception from the call is handled. Start-up and shut-down rethrow it, and the extended send
 * throws a new exception carrying only the message. The P3, P4, P5 and NumCMD wrappers enqueue a
 * Type 2 tip on CalvaRia.QueTips.Tips, and the rest write the message to the console and return
 * normally. Helper methods build integer LED values by setting and clearing colour, mode and clear
 * bits, without calling the library.
 */
using System;
using System.Runtime.InteropServices;
using CalvaRia;

namespace ObviVel
{
    /// <summary>
    /// Instance methods share nothing between calls, so one object can serve several controllers by
    /// passing different iCtrl values.
    /// </summary>
    public class FenveDexGlobalFun
    {
        #region 芯片文件引用

        /// <summary>
        /// No CharSet is given on these imports, so string parameters such as strIP here and
        /// strValue in PickupSysnew_G use the default ANSI marshalling and reach the library as
        /// null-terminated strings in the system code page.
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PickupSys_StartUp(IntPtr hWnd, int iCtrl, string strIP, int iPort);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_Is(int iCtrl, int Addr);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSys_ShutDown(int iCtrl);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_Initializaton(int iCtrl);

        /// <summary>
        /// 光电拣货系统 定制清灯命令 Z1
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_Z1(int iCtrl, int iAddr);

        /// <summary>
        /// 光电拣货系统 11位显示控制及条码扫描器配置 P3
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_P3(int iCtrl, p3_infor[] p3, byte iCount);

        /// <summary>
        /// 光电拣货系统 11位显示控制及条码扫描器配置 P4
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_P4(int iCtrl, p4_infor[] p4, byte iCount);

        /// <summary>
        /// 光电拣货系统 11位显示控制及条码扫描器配置 P5
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_P5(int iCtrl, p5_infor[] p5, byte iCount);

        /// <summary>
        /// Unlike the PickupSysnew array calls, which take their entry count as a byte, this one
        /// takes an int count.
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TestDllStu(TEST[] pt, int iCount);

        /// <summary>
        /// 光电拣货系统 仅仅亮灯命令（不显示后续等信息）T
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_T(int iCtrl, int iAddr, int iLedValue);

        /// <summary>
        /// 光电拣货系统 按条码识别对应数列位置仅仅亮灯命令（不显示后续等信息）G
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_G(int iCtrl, int iAddr, string strValue);

        /// <summary>
        /// 光电拣货系统 11位显示控制及条码扫描器配置 A1
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_A1(int iCtrl, A1_infor[] A1, byte iCount);

        /// <summary>
        /// IP地址 MAC地址设置
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_IPSetting(int iCtrl, IP_INFOR[] ip);

        /// <summary>
        /// 光电拣货系统 定制数字显示命令 S
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_S(int iCtrl, s_infor[] sr);

        /// <summary>
        /// 设置传出数据传出方式
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEventWay(bool bEventWay);

        /// <summary>
        /// 获得事件返回结果收发方式
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetEventWay();

        /// <summary>
        /// The result is a raw native pointer with no length or ownership information in the
        /// signature, so managed code must copy the data out itself before using it.
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetReturnContent();

        /// <summary>
        /// 根据返回结果数据返回长度
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetReturnContentLen(byte[] Content);

        /// <summary>
        /// 配置标签载波芯片通讯参数
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IoTagConfig(byte iCtrl, short tag_id, byte com_no, byte[] reserve, byte data, byte check, byte stop, byte baudrate);

        /// <summary>
        /// 透传数据发送
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IoTagTransport(byte iCtrl, short tag_id, byte com_no, byte[] datas, short data_len);

        /// <summary>
        /// 显示图片
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PickupSysnew_DisplayPic(byte iCtrl, displaypic_infor[] pic_infs, byte iCount);

        /// <summary>
        /// The count is a byte, so one call can describe at most 255 entries of the array.
        /// </summary>
        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PickupSysnew_NumCMD(int iCtrl, NumCMD_infor[] pN, byte bCount);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PickupSysnew_extSend(int iCtrl, extSend_infor[] struct_datas, byte bCount);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_Manage(int iCtrl);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_GetVerf(int iCtrl, int address, byte ledst);

        [DllImport("GenitopElecDll.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PickupSysnew_M2(int iCtrl, m2_infor[] m2, byte iCount);
        #endregion
        #region 参数
        /// <summary>
        /// 蓝色LED点亮
        /// </summary>
        private const int LED_Blue_On = 0x01;
        /// <summary>
        /// 绿色LED点亮
        /// </summary>
        private const int LED_Green_On = 0x02;
        /// <summary>
        /// 红色LED点亮
        /// </summary>
        private const int LED_Red_On = 0x04;
        /// <summary>
        /// 清零位点亮
        /// </summary>
        private const int LED_Clear_bit = 0x40;
        /// <summary>
        /// 灭灯
        /// </summary>
        private const int LED_Mode_Off = 0x00;
        /// <summary>
        /// 闪烁
        /// </summary>
        private const int LED_Mode_Blinking = 0x08;

        /// <summary>
        /// 常亮
        /// </summary>
        private const int LED_mode_On = 0x10;
        /// <summary>
        /// 清除亮灯状态
        /// </summary>
        private const int LED_mode_clear = ~0x18;

        /// <summary>
        /// T 红色灯状态
        /// </summary>
        private const int T_RED = 0x01;
        /// <summary>
        /// T绿色灯状态
        /// </summary>
        private const int T_GREEN = 0x02;
        #endregion
        /// <summary>
        /// Returns the native start-up result as is; no check is made on it here, so the caller
        /// must interpret the value.
        /// </summary>
        public int PickUp_Start(IntPtr hWnd, int iCtrl, string strIP, int iPort)
        {
            int iRetValue = 0;
            try
            {
                iRetValue = PickupSys_StartUp(hWnd, iCtrl, strIP, iPort);
            }
            catch (Exception ex)
            {
                // Any exception from the native call reaches the caller, unlike most wrappers
                // below, which swallow it.
                throw ex;
            }
            return iRetValue;
        }

        /// <summary>
        /// Shuts down the controller identified by iCtrl, letting any exception from the native
        /// call propagate.
        /// </summary>
        public void PickUp_End(int iCtrl)
        {
            try
            {
                PickupSys_ShutDown(iCtrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// A failure is only written to the console, so the caller gets no sign that initialisation
        /// failed.
        /// </summary>
        public void PickUp_Init(int iCtrl)
        {
            try
            {
                PickupSysnew_Initializaton(iCtrl);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Same console-only handling as PickUp_Init: a failed Z1 call returns normally.
        /// </summary>
        public void PickUp_Z1(int iCtrl, int iAddr)
        {
            try
            {
                PickupSysnew_Z1(iCtrl, iAddr);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 单个显示初始化
        /// </summary>
        public void PickUp_Is(int iCtrl, int Addr)
        {
            // Failures here are also only written to the console.
            try
            {
                PickupSysnew_Is(iCtrl, Addr);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 11位led（无条码扫描器）
        /// </summary>
        /// <param name="iCtrl">控制器编号</param>
        /// <param name="p3">结构体信息</param>
        /// <param name="iCount">显示器编号</param>
        public void PickUp_P3(int iCtrl, p3_infor[] p3, byte iCount)
        {
            try
            {
                PickupSysnew_P3(iCtrl, p3, iCount);
            }
            catch (Exception ex)
            {
                // The failure is recorded by adding a Type 2 QueueModel to the shared static queue
                // CalvaRia.QueTips.Tips instead of throwing, so the caller continues as if the
                // command had been sent.
                CalvaRia.QueTips.Tips.Enqueue(new CalvaRia.QueueModel { Type = 2, Msg = "FenveDexGlobalFun亮灯异常：" + ex.Message });
            }
        }


        /// <summary>
        /// 11位led（有条码扫描器）
        /// </summary>
        /// <param name="iCtrl">控制器编号</param>
        /// <param name="p4">结构体信息</param>
        /// <param name="iCount">显示器编号</param>
        public void PickUp_P4(int iCtrl, p4_infor[] p4, byte iCount)
        {
            try
            {
                // The array and its count go to the library separately; nothing here checks that
                // iCount matches p4.Length.
                PickupSysnew_P4(iCtrl, p4, iCount);
            }
            catch (Exception ex)
            {
                CalvaRia.QueTips.Tips.Enqueue(new CalvaRia.QueueModel { Type = 2, Msg = "FenveDexGlobalFun亮灯异常：" + ex.Message });
            }
        }


        /// <summary>
        /// Follows the same pattern as PickUp_P3 and PickUp_P4 for p5_infor entries, with failures
        /// queued as Type 2 tips.
        /// </summary>
        public void PickUp_P5(int iCtrl, p5_infor[] p5, byte iCount)
        {
            try
            {
                PickupSysnew_P5(iCtrl, p5, iCount);
            }
            catch (Exception ex)
            {
                CalvaRia.QueTips.Tips.Enqueue(new CalvaRia.QueueModel { Type = 2, Msg = "FenveDexGlobalFun亮灯异常：" + ex.Message });
            }
        }

        public void PickUp_NumCMD(int m_iCtrlNum, NumCMD_infor[] pNum, int bCount)
        {
            try
            {
                // bCount is narrowed from int to byte; in the default unchecked context a count of
                // 300 becomes 44 and 256 becomes 0, so only 0 to 255 reach the library intact.
                PickupSysnew_NumCMD(m_iCtrlNum, pNum, (byte)bCount);
            }
            catch (Exception ex)
            {
                CalvaRia.QueTips.Tips.Enqueue(new CalvaRia.QueueModel { Type = 2, Msg = "FenveDexGlobalFun亮灯异常：" + ex.Message });
            }

        }

        /// <summary>
        /// 11位led扩展指令（可以指示出一块区域）
        /// </summary>
        /// <param name="m_iCtrlNum">控制器编号</param>
        /// <param name="struct_datas">结构体信息</param>
        /// <param name="bCount">显示器编号</param>
        public void PickUp_P3ExtSend(int m_iCtrlNum, extSend_infor[] struct_datas, int bCount)
        {
            try
            {
                // The same int-to-byte narrowing as in PickUp_NumCMD applies to bCount here.
                PickupSysnew_extSend(m_iCtrlNum, struct_datas, (byte)bCount);
            }
            catch (Exception ex)
            {
                // The new Exception carries only the message text, so callers cannot catch the
                // original exception type and find no inner exception.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 光电拣货系统 仅仅亮灯命令（不显示后续等信息）T
        /// </summary>
        public void PickUp_T(int iCtrl, int iAddr, int iLedValue)
        {
            try
            {
                // iLedValue is passed through unchanged; GetLedTCmd below builds an int from red
                // and green flags.
                PickupSysnew_T(iCtrl, iAddr, iLedValue);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        public void PickUp_G(int iCtrl, int iAddr, string strValue)
        {
            try
            {
                // strValue is marshalled as an ANSI string; failures are only written to the
                // console.
                PickupSysnew_G(iCtrl, iAddr, strValue);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 11位led扩展指令（可以指示出一块区域）
        /// </summary>
        public void PickUp_A1(int iCtrl, A1_infor[] A1, byte iCount)
        {
            try
            {
                // The array and its byte count go to the library as given, with console-only error
                // handling.
                PickupSysnew_A1(iCtrl, A1, iCount);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 设置IP和MAC
        /// </summary>
        public void PickUp_IPSet(int iCtrl, IP_INFOR[] ip)
        {
            try
            {
                // Only the controller number and the IP_INFOR array are passed; no count travels
                // with the array.
                PickupSysnew_IPSetting(iCtrl, ip);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 根据原LED值和动作方式值，组合新的亮灯方式
        /// </summary>
        /// <param name="clrSet">原LED值</param>
        /// <param name="strLedModel">动作方式值</param>
        /// <returns>返回新的LED方式值</returns>
        public int GetLedStatus(int clrSet, string strLedModel, bool bRed, bool bGreen, bool bBlue)
        {
            // Each mode branch clears the mode bits first, so "led off" leaves neither blinking
            // nor on set. Any other string leaves the mode bits untouched, and a null strLedModel
            // throws before any colour bit is set.
            if (strLedModel.Equals("led off"))
            {
                // Bit layout used by these helpers: 0x01 blue, 0x02 green, 0x04 red, 0x08
                // blinking, 0x10 on, 0x40 clear. LED_mode_clear is ~0x18, so the AND removes both
                // mode bits and keeps every other bit.
                clrSet &= LED_mode_clear;
                // LED_Mode_Off is 0x00, so this OR adds nothing; "off" is expressed purely by both
                // mode bits being clear after the previous line.
                clrSet |= LED_Mode_Off;
            }
            else if (strLedModel.Equals("led blinking"))
            {
                clrSet &= LED_mode_clear;
                // Clearing first matters: without it, an earlier "led on" value 0x10 would end up
                // as 0x18, with both mode bits set.
                clrSet |= LED_Mode_Blinking;
            }
            else if (strLedModel.Equals("led on"))
            {
                clrSet &= LED_mode_clear;
                clrSet |= LED_mode_On;
            }

            // Each colour bit is forced to match its flag on every call, whatever clrSet held.
            // Example: clrSet 0x13 with "led blinking", red true, green and blue false gives 0x13
            // & ~0x18 = 0x03, then 0x0B, then 0x0F, then 0x0D, and finally 0x0C.
            if (bRed)
                clrSet |= LED_Red_On;
            else
                clrSet &= ~LED_Red_On;

            if (bGreen)
                clrSet |= LED_Green_On;
            else
                clrSet &= ~LED_Green_On;

            if (bBlue)
                clrSet |= LED_Blue_On;
            else
                clrSet &= ~LED_Blue_On;

            // Bits outside the mode and colour masks, such as the clear bit 0x40, pass through
            // unchanged, so GetLedStatus and GetLedStatusClear can be applied in either order.
            return clrSet;
        }


        /// <summary>
        /// Sets or clears only bit 0x40 and leaves the colour and mode bits alone; for example 0x0C
        /// with bClear true gives 0x4C, and 0x4C with bClear false gives 0x0C again.
        /// </summary>
        public int GetLedStatusClear(int clrSet, bool bClear)
        {
            if (bClear) clrSet |= LED_Clear_bit;
            else clrSet &= ~LED_Clear_bit;

            return clrSet;
        }

        /// <summary>
        /// 根据LEDT命令获取亮灯状态
        /// </summary>
        public int GetLedTCmd(bool bRed, bool bGreen)
        {
            // Starting from 0, the else branches never change anything, so the result is just red
            // 0x01 plus green 0x02: 0, 1, 2 or 3.
            int iValue = 0;
            if (bRed)
                iValue |= T_RED;
            else
                iValue &= ~T_RED;

            if (bGreen)
                iValue |= T_GREEN;
            else
                iValue &= ~T_GREEN;

            return iValue;
        }

        /// <summary>
        /// 定制数字显示命令（可以指示出一块区域）
        /// </summary>
        public void PickUp_S(int iCtrl, s_infor[] sr)
        {
            // As with the other console-logging wrappers, a failed S command returns normally to
            // the caller.
            try
            {
                PickupSysnew_S(iCtrl, sr);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
