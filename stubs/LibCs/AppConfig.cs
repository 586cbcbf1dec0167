// Stand-in for the maker's VeldaNix.LibCs AppConfig: name=value lines in settings.ini under the user's application data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace VeldaNix.LibCs
{
    public static class AppConfig
    {
        internal static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.Name); }
        }

        private static string SettingsFile
        {
            get { return Path.Combine(Folder, "settings.ini"); }
        }

        public static bool ReadBoolean(string name, bool def)
        {
            string value = ReadSettingString(name, null);
            if (value == null)
                return def;
            value = value.Trim();
            if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
                return false;
            return def;
        }

        public static void WriteBoolean(string name, bool v)
        {
            WriteSettingString(name, v ? "true" : "false");
        }

        /// <summary>
        /// The file is read on every call, since another process may have written it.
        /// </summary>
        public static string ReadSettingString(string name, string def)
        {
            List<string> lines = ReadLines();
            int i = Find(lines, name);
            return (i >= 0) ? lines[i].Substring(lines[i].IndexOf('=') + 1) : def;
        }

        public static void WriteSettingString(string name, string v)
        {
            List<string> lines = ReadLines();
            string entry = name + "=" + (v ?? "");
            int i = Find(lines, name);
            if (i >= 0)
                lines[i] = entry;
            else
                lines.Add(entry);

            Directory.CreateDirectory(Folder);
            File.WriteAllLines(SettingsFile, lines);
        }

        private static List<string> ReadLines()
        {
            return File.Exists(SettingsFile) ? new List<string>(File.ReadAllLines(SettingsFile)) : new List<string>();
        }

        /// <summary>
        /// The index of the line that sets name, -1 when none does.
        /// </summary>
        private static int Find(List<string> lines, string name)
        {
            return lines.FindIndex(line =>
            {
                int eq = line.IndexOf('=');
                return eq > 0 && line.Substring(0, eq).Trim() == name;
            });
        }
    }
}
