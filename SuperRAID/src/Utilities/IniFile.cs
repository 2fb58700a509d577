using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SuperRAID.Utilities
{
    /// <summary>
    /// Reads and writes a "[Section]" / "key=value" file such as SuperRAID.cfg and Sync.cfg.
    /// Section and key names match without regard to case. A missing file, section or key gives
    /// the default, and WriteValue creates whatever is missing.
    /// </summary>
    public class IniFile
    {
        private string _Filename;

        public IniFile(string filename)
        {
            _Filename = filename;
        }

        public string GetString(string sectionName, string keyName, string defaultValue)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, FindSection(lines, sectionName), keyName);
            if (index == -1)
                return defaultValue;
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// A value that is not a whole number gives the default.
        /// </summary>
        public int GetInt32(string sectionName, string keyName, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(sectionName, keyName, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public short GetInt16(string sectionName, string keyName, short defaultValue)
        {
            short value;
            return short.TryParse(GetString(sectionName, keyName, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public double GetDouble(string sectionName, string keyName, double defaultValue)
        {
            double value;
            return double.TryParse(GetString(sectionName, keyName, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Numbers are written with the invariant culture, so GetDouble reads them back anywhere.
        /// </summary>
        public void WriteValue(string sectionName, string keyName, object value)
        {
            List<string> lines = ReadLines();
            string line = string.Format(CultureInfo.InvariantCulture, "{0}={1}", keyName, value);
            int section = FindSection(lines, sectionName);
            int index = FindKey(lines, section, keyName);
            if (index != -1)
            {
                lines[index] = line;
            }
            else if (section != -1)
            {
                // After the section's last key, so blank lines between sections stay in place.
                int end = section + 1;
                while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                    end++;
                while (end > section + 1 && lines[end - 1].Trim() == "")
                    end--;
                lines.Insert(end, line);
            }
            else
            {
                lines.Add(string.Format("[{0}]", sectionName));
                lines.Add(line);
            }
            WriteLines(lines);
        }

        public void DeleteSection(string sectionName)
        {
            List<string> lines = ReadLines();
            int section = FindSection(lines, sectionName);
            if (section == -1)
                return;
            int end = section + 1;
            while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                end++;
            lines.RemoveRange(section, end - section);
            WriteLines(lines);
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(_Filename))
                return new List<string>();
            return new List<string>(File.ReadAllLines(_Filename));
        }

        private void WriteLines(List<string> lines)
        {
            File.WriteAllLines(_Filename, lines);
        }

        private static int FindSection(List<string> lines, string sectionName)
        {
            string header = string.Format("[{0}]", sectionName);
            return lines.FindIndex(line => string.Equals(line.Trim(), header, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the line of the key within the section that starts at the given line, or -1.
        /// </summary>
        private static int FindKey(List<string> lines, int section, string keyName)
        {
            if (section == -1)
                return -1;
            for (int i = section + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals != -1 && string.Equals(lines[i].Substring(0, equals).Trim(), keyName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
