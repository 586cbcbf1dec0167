// Stand-in for the attached hardware: reads the bench file named by FUU_BENCH (see the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VeldaNix.LibCs;

namespace VeldaNix.Stubs.Devices
{
    /// <summary>
    /// The bench file lists one device per line: kind | name | serial or address [| more fields].
    /// It is read again each time it is asked, so devices can be plugged and unplugged by editing it.
    /// </summary>
    internal static class Bench
    {
        // serial numbers of the devices that were asked to restart in DFU mode
        private static readonly HashSet<string> switched = new HashSet<string>();

        private static string BenchFile
        {
            get { return Environment.GetEnvironmentVariable("FUU_BENCH"); }
        }

        /// <summary>
        /// The lines of the given kind, as their trimmed fields (kind first);
        /// attachedOnly leaves out the devices switched to DFU mode.
        /// </summary>
        public static List<string[]> Lines(string kind, bool attachedOnly)
        {
            return Lines().Where(l => l[0] == kind
                                   && (!attachedOnly || !IsSwitched(l[2]))).ToList();
        }

        /// <summary>
        /// Every device line; a '#' starts a comment, lines with less than 3 fields are ignored.
        /// </summary>
        public static List<string[]> Lines()
        {
            List<string[]> lines = new List<string[]>();
            string file = BenchFile;

            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return lines;
            }

            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }

                string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
                if (fields.Length >= 3)
                {
                    lines.Add(fields);
                }
            }

            return lines;
        }

        public static bool IsSwitched(string serial)
        {
            lock (switched)
            {
                return switched.Contains(serial);
            }
        }

        public static void SwitchToDfu(string serial)
        {
            Logger.Debug("Bench: device {0} restarts in DFU mode", serial);
            lock (switched)
            {
                switched.Add(serial);
            }
        }

        /// <summary>
        /// A file named in the bench, relative to the folder of the bench file.
        /// </summary>
        public static string FilePath(string path)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(BenchFile)), path);
        }
    }
}
