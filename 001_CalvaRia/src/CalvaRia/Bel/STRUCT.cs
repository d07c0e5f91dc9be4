/*
 * Declares a scan-source enum and byte-packed structs laid out for interop marshaling. Every
 * struct uses sequential layout with Pack = 1, so its fields sit back to back with no padding.
 * Each msg buffer marshals inline as a fixed 300-byte array. Reordering or retyping a field shifts
 * the byte offsets that a native counterpart sees.
 */
using System.Runtime.InteropServices;

namespace CalvaRia.Bel
{
    public enum EBqCj//扫码的工厂枚举
    {
        ShangShang = 0,
        /// <summary>
        /// FenveDex takes the next value, 1.
        /// </summary>
        FenveDex
    }
}
#region 结构体声明
namespace ObviVel
{
    /// <summary>
    /// Packed size is 4 + four single bytes + 300 + 4 = 312 bytes, with len at offset 308.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct A1_infor
    {
        public int addr;
        public byte modem_no;
        public byte HUD_Color;
        public byte Bk_Color;
        public byte Text_Color;
        /// <summary>
        /// The array is copied inline, so msg always takes 300 bytes of the struct, however many
        /// bytes len reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
        public int len;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IP_INFOR
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
        public int len;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NewDTData
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint Addr;
        [MarshalAs(UnmanagedType.U1)]
        public byte modem_no;
        [MarshalAs(UnmanagedType.U1)]
        public byte LEDSet;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
        [MarshalAs(UnmanagedType.U4)]
        public uint len;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NumCMD_infor
    {
        public int addr;
        public byte modem_no;
        public byte display_setting;
        public byte display_setting_Press;
        public byte NumCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TEST
    {
        public int iNum;
        public byte chNum;
        public byte chNum2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
        public int len;
    }

    /// <summary>
    /// Has no array, so it packs to 16 bytes: addr, four single bytes, then two ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct displaypic_infor
    {
        public int addr;///地址号
        public byte cleanPic;///清图片
        public byte picIndex;///图片索引
        public byte x_Pixel;///第几帧图片
        public byte y_Pixel;///总帧数
        public int x_line;//图长
        public int y_line;//图宽
    }

    /// <summary>
    /// With Pack = 1, data_len sits unaligned at offset 5 and msg starts at offset 7, for 307 bytes
    /// in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct extSend_infor
    {
        public int addr;
        public byte com_no;
        public short data_len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300, ArraySubType = UnmanagedType.U1)]
        public byte[] msg;
    }
}
#endregion
