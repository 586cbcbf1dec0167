/*
 * Helpers for the forms: an error goes both to the log and to a message box, paths are built under
 * the program folder or the per-user application data folder, folders are tested for writing, and
 * paths are opened with their associated program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using VeldaNix.LibCs;

namespace Fuu.Classes
{
    /// <summary>
    /// Helpers shared by the forms: error reporting, the program's and the user's folders.
    /// </summary>
    public static class FuuUtils
    {
        public static void ShowError(string text, string caption, MessageBoxIcon icon)
        {
            Logger.Error(text);
            MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
        }

        public static string GetProgramFolder(string sub)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sub);
        }

        public static string GetUserFolder(string sub)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.Name, sub);
        }

        /// <summary>
        /// True when the nearest existing folder of the path accepts a new entry.
        /// </summary>
        public static bool CanCreateDirectory(string path)
        {
            // Climbs to the nearest existing ancestor, and GetDirectoryName gives null past the
            // root. For C:\a\b\c where only C:\a exists, the test runs in C:\a.
            string folder = Path.GetFullPath(path);
            while (folder != null && !Directory.Exists(folder))
                folder = Path.GetDirectoryName(folder);

            return folder != null && CanWriteInDirectory(folder);
        }

        public static bool CanWriteInDirectory(string path)
        {
            // The two methods can't loop, because CanCreateDirectory passes back only a folder
            // that exists.
            if (!Directory.Exists(path))
                return CanCreateDirectory(path);

            // A random name avoids an existing file, and any failure to write or delete counts as
            // not writable.
            string probe = Path.Combine(path, Path.GetRandomFileName());
            try
            {
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void OpenUrl(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception e)
            {
                Logger.Error("Can't open " + path + ": " + e.Message);
            }
        }
    }
}
