// Stand-in for the maker's VeldaNix.LibCs Logger: one plain line per call on Console.Out, filtered by ConsoleLevel.
using System;

namespace VeldaNix.LibCs
{
    public static class Logger
    {
        public enum Level { None, Error, Warning, Info, Trace, Debug, All }

        public static Level ConsoleLevel { get; set; } = Level.Info;

        /// <summary>
        /// null or "" gives All; a level name (any case) or a digit 0..6 gives that level; anything else gives Debug.
        /// </summary>
        public static Level StringToLevel(string s)
        {
            if (string.IsNullOrEmpty(s))
                return Level.All;
            s = s.Trim();
            if (s.Length == 1 && s[0] >= '0' && s[0] <= '6')
                return (Level)(s[0] - '0');
            foreach (Level level in Enum.GetValues(typeof(Level)))
                if (string.Equals(level.ToString(), s, StringComparison.OrdinalIgnoreCase))
                    return level;
            return Level.Debug;
        }

        public static void Error(string fmt, params object[] args)
        {
            Write(Level.Error, fmt, args);
        }

        public static void Info(string fmt, params object[] args)
        {
            Write(Level.Info, fmt, args);
        }

        public static void Trace(string fmt, params object[] args)
        {
            Write(Level.Trace, fmt, args);
        }

        public static void Debug(string fmt, params object[] args)
        {
            Write(Level.Debug, fmt, args);
        }

        private static void Write(Level level, string fmt, object[] args)
        {
            if (level > ConsoleLevel)
                return;
            string line = (args != null && args.Length > 0) ? string.Format(fmt, args) : fmt;
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
