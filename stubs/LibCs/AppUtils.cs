// Stand-in for the maker's VeldaNix.LibCs AppUtils: single-instance check through a pid file, installation-folder test.
using System;
using System.Diagnostics;
using System.IO;

namespace VeldaNix.LibCs
{
    public static class AppUtils
    {
        public static string RunAsSID { get; set; }

        private static string PidFile
        {
            get { return Path.Combine(AppConfig.Folder, "instance.pid"); }
        }

        /// <summary>
        /// True when instance.pid is absent, holds our own pid or a pid that is not alive; our pid is then written to it.
        /// </summary>
        public static bool IsSingleInstance()
        {
            int ours = Process.GetCurrentProcess().Id;
            int other;
            if (File.Exists(PidFile) && int.TryParse(File.ReadAllText(PidFile).Trim(), out other) && other != ours && IsAlive(other))
                return false;

            Directory.CreateDirectory(AppConfig.Folder);
            File.WriteAllText(PidFile, ours.ToString());
            return true;
        }

        /// <summary>
        /// There is no window manager to bring the other instance forward.
        /// </summary>
        public static void RestorePreviousInstance()
        {
            Logger.Trace("No previous instance window to restore");
        }

        public static bool isRunningFromInstallationFolder(string folderName)
        {
            string[] parts = AppDomain.CurrentDomain.BaseDirectory.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            return Array.IndexOf(parts, folderName) >= 0;
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                Process p = Process.GetProcessById(pid);
                return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
