/*
 * Defines byte-packed structures laid out for marshalling to and from unmanaged memory. Each
 * starts with a 4-byte address and carries a fixed 300-byte message buffer. Pack = 1 removes
 * padding, so field offsets follow declaration order exactly.
 */
using System;
using System.Runtime.InteropServices;
namespace ObviVel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct m2_infor
    {
        public Int32 addr;
        public Byte modem_no;
        public Byte led_setting;
        /// <summary>
        /// Marshalled as a fixed 300 bytes at offset 6 (4 + 1 + 1), which puts len at offset 306
        /// and makes the struct 310 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public Byte[] msg;
        public Int32 len;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct p3_infor
    {
        public Int32 addr;
        public Byte modem_no;
        public Byte display_setting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public Byte[] msg;
        public Int32 len;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct p4_infor
    {
        public Int32 addr;
        public Byte modem_no;
        public Byte display_setting;
        public Byte display_setting_Press;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public Byte[] msg;
        public Int32 len;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct p5_infor
    {
        public Int32 addr;
        public Byte modem_no;
        public Byte display_setting;
        public Byte display_setting_Press;
        /// <summary>
        /// The 4-byte flag array sits after three single bytes at offset 7, shifting msg to offset
        /// 11.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] flag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public Byte[] msg;
        public Int32 len;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct s_infor
    {
        /// <summary>
        /// Length and command come before the buffer here, so msg begins at offset 9 (4 + 4 + 1).
        /// </summary>
        public Int32 iAddr;
        public Int32 iLen;
        public Byte bCmd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public Byte[] msg;
    }
}
