using System;

namespace WMS.Class
{
    public static class TryCatch
    {
        /// <summary>Runs a; any exception is only logged (no box).</summary>
        public static void ToDo(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorMsg("TryCatch", ex);
            }
        }
    }
}
