using System.IO;

namespace RegServerControl
{
    /// <summary>
    /// 机器编号: the Linux machine id
    /// </summary>
    public static class Computer
    {
        public static string CreateSysID()
        {
            const string path = "/etc/machine-id";
            return File.Exists(path) ? File.ReadAllText(path).Trim().ToUpper() : "";
        }
    }
}
