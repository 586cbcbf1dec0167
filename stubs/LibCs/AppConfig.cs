// Stand-in for the maker's VeldaNix.LibCs AppConfig: name=value lines in settings.ini under the user's application data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace VeldaNix.LibCs
{
    public static class AppConfig
    {
        public static string Folder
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
            if (!File.Exists(SettingsFile))
                return def;
            foreach (string line in File.ReadAllLines(SettingsFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim() == name)
                    return line.Substring(eq + 1);
            }
            return def;
        }

        public static void WriteSettingString(string name, string v)
        {
            List<string> lines = new List<string>();
            if (File.Exists(SettingsFile))
                lines.AddRange(File.ReadAllLines(SettingsFile));

            string entry = name + "=" + (v ?? "");
            bool found = false;
            for (int i = 0; i < lines.Count; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && lines[i].Substring(0, eq).Trim() == name)
                {
                    lines[i] = entry;
                    found = true;
                    break;
                }
            }
            if (!found)
                lines.Add(entry);

            Directory.CreateDirectory(Folder);
            File.WriteAllLines(SettingsFile, lines);
        }
    }
}
