using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LEDControlDao
{
    /// <summary>
    /// INI配置文件读写 (managed, UTF-8; section and key names compared case-insensitively)
    /// </summary>
    public class IniReadorWrite
    {
        private static readonly object fileLock = new object();
        private readonly string path;

        public IniReadorWrite(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// 读取键值; missing file, section or key gives defaultValue
        /// </summary>
        public string ReadValue(string section, string key, string defaultValue)
        {
            lock (fileLock)
            {
                if (!File.Exists(path)) return defaultValue;
                List<string> lines = new List<string>(File.ReadAllLines(path, Encoding.UTF8));
                int i = FindKey(lines, section, key, out _);
                return i < 0 ? defaultValue : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// 写入键值; creates the file and section when missing, replaces an existing key in place
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            lock (fileLock)
            {
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
                int sectionEnd;
                int i = FindKey(lines, section, key, out sectionEnd);
                string line = key + "=" + value;
                if (i >= 0) lines[i] = line;
                else if (sectionEnd >= 0) lines.Insert(sectionEnd, line);
                else { lines.Add("[" + section + "]"); lines.Add(line); }
                File.WriteAllLines(path, lines, new UTF8Encoding(false));
            }
        }

        // Index of the key's line, or -1; sectionEnd = index after the section's last non-blank line, or -1 without the section.
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("[") && t.EndsWith("]"))
                {
                    if (inSection) break;
                    inSection = string.Equals(t.Substring(1, t.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) sectionEnd = i + 1;
                    continue;
                }
                if (!inSection || t.Length == 0 || t.StartsWith(";")) continue;
                sectionEnd = i + 1;
                int eq = t.IndexOf('=');
                if (eq > 0 && string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
