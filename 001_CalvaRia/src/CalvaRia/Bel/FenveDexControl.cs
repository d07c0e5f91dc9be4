/*
 * Talks to pick-to-light gateways through the FenveDexGlobalFun native wrapper. It opens a gateway
 * connection and reads each pending 32-byte reply, decoding it into a gateway id, node address,
 * text and command type. It also lights or clears a node's display. The static GlobalFun instance
 * is shared by every method. Stop walks the gateway ids kept in LightTaskHelper.GatewayState.
 * ShowData_One writes into the shared LightDataRecord.GateLempData dictionary, keyed by gateway id
 * text followed by node address text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using ObviVel;
using CalvaRia.Model;

namespace CalvaRia.Bel
{
    public class FenveDexControl
    {
        /// <summary>
        /// Static, so the static OpenAPI and the instance methods all drive the same wrapper
        /// object.
        /// </summary>
        private static FenveDexGlobalFun GlobalFun = new FenveDexGlobalFun();

        public static int OpenAPI(int ID, string IP, int Port)
        {
            // The raw start code is remapped: 7 becomes 99, then 0 becomes 7, and any other value
            // passes through unchanged. The order matters, because a raw 0 would otherwise end up
            // as 99.
            int result = GlobalFun.PickUp_Start(IntPtr.Zero, ID, IP, Port);
            if (result == 7) result = 99;
            if (result == 0) result = 7;

            return result;
        }

        //设置模式，模式为模式2后运行这个方法，默认为模式1
        public void setEventWay()
        {
            // Any exception from the native calls is swallowed, so the caller gets no sign of
            // failure.
            try
            {
                FenveDexGlobalFun.SetEventWay(false);   //模式1：false,模式2：true
                bool bIsEventWay = FenveDexGlobalFun.GetEventWay();
            }
            catch (Exception)
            {
            }
        }

        //停止
        public void Stop()
        {
            // Each known gateway gets PickUp_Init followed by PickUp_End.
            foreach (int GatewayID in LightTaskHelper.GatewayState.Keys)
            {
                GlobalFun.PickUp_Init(GatewayID);
                GlobalFun.PickUp_End(GatewayID);
            }
        }

        //接收数据
        public int NewRcvMsg(ref int gatewayID, ref int nodeAddr, ref string data, ref string UID,ref string cmdType)
        {
            // Returns 0 when there is no reply or the type is ignored, 1 for a request or scanner
            // event, and 9 for a special event. The ref arguments keep the caller's values unless
            // a case writes them.
            var num = 0;
            Byte[] Return_Buff = new Byte[32];
            string bs = "";
            string ldbs = "";
            IntPtr pReturnMsg = FenveDexGlobalFun.GetReturnContent();

            if (pReturnMsg != IntPtr.Zero)
            {
                // Exactly 32 bytes are copied from the native pointer, and byte 0 selects the
                // reply type.
                Marshal.Copy(pReturnMsg, Return_Buff, 0, Return_Buff.Length);
                switch (Return_Buff[0])       //返回方法返回类型
                {
                    case (byte)'O':
                        break;
                    case (byte)'c':      //特用事件
                        GetTYString(Return_Buff, ref gatewayID, ref nodeAddr, ref bs);
                        // bs starts as "" and is only set when byte 6 is a digit, so a non-digit
                        // byte 6 also yields 9.
                        if (bs != "1")
                        {
                            cmdType = "cs";
                            
                            num = 9;
                        }
                        break;
                    case (byte)'d':		//请求事件
                        GetString(Return_Buff, 0, Return_Buff.Length, ref gatewayID, ref nodeAddr, ref bs, ref ldbs);
                        // For example, bs "AB" with ldbs "3" gives "AB00003".
                        data = bs + ldbs.PadLeft(5, '0');
                        cmdType = "right";
                        num = 1;
                        break;
                    case (byte)'t':
                    case (byte)'u':		//扫描枪事件
                        GetSMQString(Return_Buff, 0, Return_Buff.Length,ref gatewayID, ref nodeAddr, ref data);
                        // Scanner node addresses are shifted by 190, so address 5 is reported as
                        // 195.
                        nodeAddr = nodeAddr + 190;
                        cmdType = "right";
                        num = 1;
                        
                        break;
                    default:
                        break;
                }
            }
            return num;
        }

        //10进制转16进制
        public static string Bytes2StringSpace(byte[] arrByte, int offset, int len)
        {
            // Each byte becomes two lowercase hex digits plus a space, so {10, 255} gives "0a ff
            // ".
            StringBuilder sb = new StringBuilder();
            for (int i = offset; i < len + offset; i++)
            {
                Byte c = arrByte[i];
                sb.Append(c > 0xF ? Convert.ToString(c, 16) : ("0" + Convert.ToString(c, 16)));
                sb.Append(" ");
            }
            return sb.ToString();
        }

        //解码返回数据
        private void GetString(Byte[] arrByte, int offset, int len, ref int bh, ref int addr, ref string data, ref string Ldbs)
        {
            // Bytes 1 to 4 hold the node address as ASCII decimal, so "0012" gives 12; non-digit
            // bytes make int.Parse throw.
            addr = int.Parse(Encoding.ASCII.GetString(new Byte[] { arrByte[1], arrByte[2], arrByte[3], arrByte[4] }));
            StringBuilder sb = new StringBuilder();
            bool start = false;
            bool Size = false;
            // Each 0x1F toggles capture. Bytes between an opening and closing 0x1F become the
            // text, and the first byte after the closing 0x1F sets bh to its numeric value. For
            // example, 0x1F 'A' 'B' 0x1F 0x03 gives "AB" and bh 3.
            for (int i = offset; i < len + offset; i++)
            {
                Byte c = arrByte[i];
                if (c == (byte)0x1f)
                {
                    start = !start;
                    if (!start)
                        Size = true;
                }
                else
                {
                    if (start)
                    {
                        sb.Append((char)arrByte[i]);
                    }
                    if (Size)
                    {
                        bh =int.Parse(arrByte[i].ToString());
                        Size = false;
                    }
                }
            }
            data = sb.ToString();
           // Bytes 7 to 10 are read as characters and trimmed to give the second part of the code.
           StringBuilder strldbs=  new StringBuilder(4);
         strldbs.Append((char)arrByte[7]);
         strldbs.Append((char)arrByte[8]);
         strldbs.Append((char)arrByte[9]);
         strldbs.Append((char)arrByte[10]);
         Ldbs = strldbs.ToString().Trim();
        }
        //解码返回数据
        private void GetSMQString(Byte[] arrByte, int offset, int len, ref int bh, ref int addr, ref string data)
        {
            addr = int.Parse(Encoding.ASCII.GetString(new Byte[] { arrByte[1], arrByte[2], arrByte[3], arrByte[4] }));
            StringBuilder sb = new StringBuilder();
            bool Size = false;
            bool Size255 = false;
            // A comma (0x2C) starts capture, and every later byte except commas and 0xFF is
            // appended, zero bytes included. 0xFF stops capture, and the next byte's value becomes
            // bh. For example, ',' 'X' 'Y' 0xFF 0x02 gives "XY" and bh 2.
            for (int i = offset; i < len + offset; i++)
            {
                Byte c = arrByte[i];

                if (c == (byte)0x2C)
                {
                    Size = true;
                }
                else if (c == (byte)0xFF)
                {
                    Size = false;
                    Size255 = true;
                }
                else
                {
                    if (Size255)
                    {
                        bh = int.Parse(arrByte[i].ToString());
                        Size255 = false;
                    }
                    if (Size)
                    {
                        sb.Append((char)arrByte[i]);

                    }
                }
            }
            data = sb.ToString();
        }

        ////解码返回数据
        private void GetTYString(Byte[] arrByte, ref int bh, ref int addr, ref string bs)
        {
            addr = int.Parse(Encoding.ASCII.GetString(new Byte[] { arrByte[1], arrByte[2], arrByte[3], arrByte[4] }));
            // The range 47 to 58 exclusive is ASCII '0' to '9'. A non-digit byte leaves the ref
            // value untouched.
            if (arrByte[7] > 47 && arrByte[7] < 58)
                bh = int.Parse(((char)arrByte[7]).ToString());
            if (arrByte[6] > 47 && arrByte[6] < 58)
                bs = ((char)arrByte[6]).ToString();
        }

        //点亮D5的地址标签
        private void LedOn(int gatewayId,int nodeaddr, string flag, string data)
        {
            int modem_no = 0x01;
            int Lightup = 0x92;
            int Lightup_press = 0xc2;
            int count = 1;
            string strFlg = flag;
            // count is 1, so exactly one record is built, with addr equal to nodeaddr.
            p5_infor[] data_buff = new p5_infor[count];

            for (int i = 0; i < count; i++)
            {
                data_buff[i].addr = nodeaddr + i;
                data_buff[i].display_setting = Convert.ToByte(Lightup);
                data_buff[i].display_setting_Press = Convert.ToByte(Lightup_press);
                // len is the Encoding.Default byte count rather than the character count. Text
                // longer than 300 bytes makes Array.Copy throw.
                data_buff[i].len = System.Text.Encoding.Default.GetBytes(data).Length;
                data_buff[i].modem_no = Convert.ToByte(modem_no);
                data_buff[i].flag = new Byte[4];
                // Only the first four characters of flag are used, each cast to a byte. A shorter
                // flag leaves the remaining bytes zero.
                for (int ii = 0; ii < strFlg.Length; ii++)
                {
                    if (ii < 4)
                    {
                        data_buff[i].flag[ii] = (byte)strFlg[ii];
                    }
                }
                data_buff[i].msg = new Byte[300];
                Byte[] tmp = System.Text.Encoding.Default.GetBytes(data);
                Array.Copy(tmp, data_buff[i].msg, data_buff[i].len);
            }
            GlobalFun.PickUp_P5(gatewayId,data_buff, Convert.ToByte(count));
        }

        //熄灯
        private void LedOff(int gatewayId,int nodeaddr)
        {
            // The off command sends this fixed comma string through PickUp_P3 rather than the P5
            // call used for lighting.
            string data = ",,,,,,,";
            int Lightup = 0x80;
            int count = 1;
            p3_infor[] data_buff = new p3_infor[count];
            for (int i = 0; i < count; i++)
            {
                data_buff[i].addr = nodeaddr + i;
                data_buff[i].display_setting = Convert.ToByte(Lightup);
                data_buff[i].len = System.Text.Encoding.Default.GetBytes(data).Length;
                data_buff[i].modem_no = Convert.ToByte(1);
                data_buff[i].msg = new Byte[300];
                Byte[] tmp = System.Text.Encoding.Default.GetBytes(data);
                Array.Copy(tmp, data_buff[i].msg, data_buff[i].len);
            }
            GlobalFun.PickUp_P3(gatewayId, data_buff, Convert.ToByte(count));
        }
        //亮灯及熄灯
        public void ShowData_One(int Gwid,int iNodeAddr, string Ldbs, short iStrInterval, string data)
        {
            
                try
                {
                    // -3 means switch the display off; any other value lights it with the given
                    // text.
                    if (iStrInterval == -3)
                    {
                        LedOff(Gwid,iNodeAddr);
                    }
                    else
                    {
                        LedOn(Gwid,iNodeAddr, Ldbs, data);
                    }
                    // The key is the two ids joined as text, so gateway 2 and node 15 give "215".
                    // A missing key makes the indexer throw after the LED command has already been
                    // sent.
                    LightDataRecord.GateLempData[Gwid.ToString()+iNodeAddr.ToString()].Data = Ldbs + "00000";
                }
                catch (Exception ex)
                {
                    // Failures are not rethrown; they are queued as type 2 tip messages.
                    QueTips.Tips.Enqueue(new QueueModel { Type = 2, Msg = "FenveDexControl亮灯异常：" + ex.Message });
                }
        }
    public void ShowLangDeng(int Gwid,int iNodeAddr, short iStrInterval)
        {
            // -3 selects mode 0 and any other value selects mode 3.
            int modeNo = iStrInterval == -3 ? 0 : 3;
            FenveDexGlobalFun.PickupSysnew_T(Gwid, iNodeAddr, modeNo);
        }
      }

    internal class LightDataRecord
    {
        public LightDataRecord()
        {
        }
        /// <summary>
        /// Concurrent dictionary shared across callers, whose entries ShowData_One updates but
        /// never adds.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, DataModel> GateLempData = new System.Collections.Concurrent.ConcurrentDictionary<string, DataModel>();
    }


}
