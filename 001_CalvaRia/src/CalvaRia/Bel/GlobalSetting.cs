/*
 * Holds the selected label manufacturer globally and defines message severity levels.
 */
namespace CalvaRia.Bel
{
    /// <summary>电子标签厂家（GlobalSetting 文件）</summary>
    public static class GlobalSetting
    {
        public static EBqCj cj;
    }
}

namespace CalvaRia
{
    public enum MessageType { info = 0, warning = 2 }
}
