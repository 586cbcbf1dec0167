// Stand-in for the maker's VeldaNix.LibCs.Windows Uac and Forms.SystemConsole: no UAC nor console window to open under Mono.
using System.IO;

namespace VeldaNix.LibCs.Windows
{
    public static class Uac
    {
        /// <summary>
        /// Nothing can be elevated here: true when the process already runs as root (effective uid 0), false otherwise.
        /// </summary>
        public static bool RunElevated(string[] args, bool a, bool b)
        {
            foreach (string line in File.ReadAllLines("/proc/self/status"))
            {
                if (!line.StartsWith("Uid:"))
                    continue;
                string[] ids = line.Substring(4).Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                return ids.Length > 1 && ids[1] == "0";
            }
            return false;
        }
    }
}

namespace VeldaNix.LibCs.Windows.Forms
{
    public static class SystemConsole
    {
        /// <summary>
        /// Mono's process already has its console.
        /// </summary>
        public static void Show()
        {
        }
    }
}
