using LEDControlDao;

namespace WMS.Class
{
    /// <summary>Reads an INI file through the shared IniReadorWrite; "" for a missing file, section or key.</summary>
    public class Ini
    {
        private readonly string path;

        public Ini(string path)
        {
            this.path = path;
        }

        public string ReadValue(string section, string key)
        {
            return new IniReadorWrite(path).ReadValue(section, key, "");
        }
    }
}
