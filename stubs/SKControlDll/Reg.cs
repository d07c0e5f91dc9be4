// Stand-in for the registration DLL SKControlDll (not available). It always refuses: no licence is
// ever accepted, so the program's own licence check stays in force.
namespace SKControlDll
{
    public class regStrInfo
    {
        public string in_chanph, in_mid, in_dwmch, out_Msg, out_endDate;
        public bool out_isRegForever;
        public int out_days;
    }

    public static class Reg
    {
        public static bool CheckReg(ref regStrInfo info)
        {
            info.out_isRegForever = false;
            info.out_days = 0;
            info.out_endDate = "";
            info.out_Msg = "未找到注册信息（" + info.in_mid + " " + info.in_chanph + "），软件未注册";
            return false;
        }
    }
}
