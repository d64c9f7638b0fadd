// STAND-IN: Ini.IniFile, the wrapper of the Windows profile API (GetPrivateProfileString and
// WritePrivateProfileString in kernel32), which is not here (shared/DESIGN.md, section 6). A managed
// replacement with the same calls: a missing file, section or key reads as ""; a write creates the
// file, the section and the key and keeps the rest of the file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ini
{
    public class IniFile
    {
        private readonly string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        private static bool IsSection(string sLine, string sSection)
        {
            string s = sLine.Trim();
            return s.StartsWith("[") && s.EndsWith("]")
                && string.Equals(s.Substring(1, s.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string sLine, string sKey)
        {
            int iEq = sLine.IndexOf('=');
            return iEq > 0 && string.Equals(sLine.Substring(0, iEq).Trim(), sKey, StringComparison.OrdinalIgnoreCase);
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int iSection = lines.FindIndex(l => IsSection(l, Section));
            if (iSection < 0)
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            else
            {
                int i = iSection + 1;
                while (i < lines.Count && !lines[i].Trim().StartsWith("[") && !IsKey(lines[i], Key)) i++;
                if (i < lines.Count && IsKey(lines[i], Key))
                {
                    lines[i] = Key + "=" + Value;
                }
                else
                {
                    // after the section's last non-blank line
                    while (i > iSection + 1 && lines[i - 1].Trim() == "") i--;
                    lines.Insert(i, Key + "=" + Value);
                }
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path)) return "";
            bool bIn = false;
            foreach (string sLine in File.ReadAllLines(path))
            {
                if (sLine.Trim().StartsWith("["))
                {
                    bIn = IsSection(sLine, Section);
                }
                else if (bIn && IsKey(sLine, Key))
                {
                    return sLine.Substring(sLine.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }
    }
}
