/*
 * Recomputes Out_days for each non-permanent module from its end date and the server date. It then
 * judges either the whole licence or the module whose Remark matches, and writes the verdict text
 * into Out_Msg. A module counts as valid only when its State is 已购买 and it is either permanent or
 * has days left.
 */
using System;
using System.Linq;

namespace RegServerControl
{
    /// <summary>
    /// 注册检查: recomputes each module's days left at info.In_serverDate
    /// </summary>
    public static class ClassCkReg
    {
        /// <summary>
        /// info is passed by ref but never reassigned; only its contents change.
        /// </summary>
        public static bool CheckReg(ref RegStrInfo info, string remark = null)
        {
            if (info?.DtRegInfo == null)
            {
                if (info != null) info.Out_Msg = "无注册信息";
                return false;
            }
            DateTime today;
            bool okToday = DateTime.TryParse(info.In_serverDate, out today);
            foreach (DataInfo d in info.DtRegInfo.Where(d => !d.Out_isRegForever))
            {
                DateTime end;
                // Days are whole-date differences. An end date three days after the server date
                // gives 3; the same day gives 0 and so counts as expired. An unparsable date on
                // either side also gives 0.
                d.Out_days = okToday && DateTime.TryParse(d.Out_endDate, out end) ? (end.Date - today.Date).Days : 0;
            }
            if (remark == null)
            {
                // Without a remark, a single valid module is enough for the whole check to pass.
                bool ok = info.DtRegInfo.Any(Valid);
                info.Out_Msg = ok ? "注册正常" : "未注册或注册已到期";
                return ok;
            }
            // Only the first module with the given Remark is judged.
            DataInfo row = info.DtRegInfo.FirstOrDefault(d => d.Remark == remark);
            if (row == null) info.Out_Msg = "该模块未注册";
            else if (row.State != "已购买") info.Out_Msg = "该模块未购买";
            else info.Out_Msg = Valid(row) ? "注册正常" : "注册已到期";
            return row != null && Valid(row);
        }

        static bool Valid(DataInfo d)
        {
            return d.State == "已购买" && (d.Out_isRegForever || d.Out_days > 0);
        }
    }
}
