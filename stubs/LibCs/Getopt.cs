// Stand-in for the maker's VeldaNix.LibCs Getopt/LongOpt: GNU getopt_long rules (bundling, optional and required arguments, permutation).
using System;
using System.Collections.Generic;
using System.Text;

namespace VeldaNix.LibCs
{
    public enum Argument { No, Required, Optional }

    public class LongOpt
    {
        internal readonly string Name;
        internal readonly Argument HasArg;
        internal readonly int Val;

        /// <summary>
        /// The program passes no flag: getopt returns val.
        /// </summary>
        public LongOpt(string name, Argument hasArg, StringBuilder flag, int val)
        {
            // This stub ignores flag; GNU getopt_long, given a non-null flag, stores val in it and
            // returns 0 instead of val.
            Name = name;
            HasArg = hasArg;
            Val = val;
        }
    }

    public class Getopt
    {
        private readonly string progname;
        private readonly string[] argv;
        private readonly string optstring;
        private readonly LongOpt[] longopts;
        private int optind;
        /// <summary>
        /// Rest of a bundle of short options ("-cq" leaves "q" after 'c').
        /// </summary>
        private string nextchar = "";
        private bool done;

        public Getopt(string progname, string[] argv, string optstring, LongOpt[] longopts)
        {
            this.progname = progname;
            this.argv = argv ?? new string[0];
            this.optstring = optstring ?? "";
            this.longopts = longopts ?? new LongOpt[0];
            Opterr = true;
        }

        public bool Opterr { get; set; }

        public string Optarg { get; private set; }

        /// <summary>
        /// Next option character (or the LongOpt's val), '?' on error, -1 once the options are exhausted. Non-option
        /// arguments are skipped over; "--" ends the options.
        /// </summary>
        public int getopt()
        {
            Optarg = null;

            if (nextchar.Length == 0)
            {
                while (true)
                {
                    if (done || optind >= argv.Length)
                        return -1;
                    string arg = argv[optind];
                    if (arg == "--")
                    {
                        optind++;
                        done = true;
                        return -1;
                    }
                    // This stub drops a non-option argument and moves past it, whereas GNU
                    // getopt_long by default permutes such arguments behind the options so the
                    // program can still read them once -1 comes back.
                    if (arg.Length < 2 || arg[0] != '-')
                    {
                        optind++;
                        continue;
                    }
                    optind++;
                    if (arg.StartsWith("--"))
                        return LongOption(arg.Substring(2));
                    nextchar = arg.Substring(1);
                    break;
                }
            }

            char c = nextchar[0];
            nextchar = nextchar.Substring(1);
            int idx = optstring.IndexOf(c);
            if (idx < 0 || c == ':')
            {
                Complain("invalid option -- '" + c + "'");
                return '?';
            }

            bool takesArg = idx + 1 < optstring.Length && optstring[idx + 1] == ':';
            bool optional = takesArg && idx + 2 < optstring.Length && optstring[idx + 2] == ':';
            if (optional)
            {
                if (nextchar.Length > 0)
                    Optarg = nextchar;
                nextchar = "";
            }
            else if (takesArg)
            {
                if (nextchar.Length > 0)
                {
                    Optarg = nextchar;
                }
                else if (optind < argv.Length)
                {
                    Optarg = argv[optind++];
                }
                else
                {
                    // This stub returns '?' here in every case, while GNU getopt returns ':' and
                    // prints nothing when optstring begins with ':'.
                    Complain("option requires an argument -- '" + c + "'");
                    return '?';
                }
                nextchar = "";
            }
            return c;
        }

        private int LongOption(string body)
        {
            string name = body;
            string value = null;
            int eq = body.IndexOf('=');
            if (eq >= 0)
            {
                name = body.Substring(0, eq);
                value = body.Substring(eq + 1);
            }

            LongOpt found = null;
            List<LongOpt> candidates = new List<LongOpt>();
            foreach (LongOpt opt in longopts)
            {
                if (opt.Name == name)
                {
                    found = opt;
                    break;
                }
                if (opt.Name.StartsWith(name))
                    candidates.Add(opt);
            }

            if (found == null)
            {
                if (candidates.Count == 0 || name.Length == 0)
                {
                    Complain("unrecognized option '--" + name + "'");
                    return '?';
                }
                found = candidates[0];
                foreach (LongOpt other in candidates)
                {
                    if (other.HasArg != found.HasArg || other.Val != found.Val)
                    {
                        StringBuilder msg = new StringBuilder("option '--" + name + "' is ambiguous; possibilities:");
                        foreach (LongOpt opt in candidates)
                            msg.Append(" '--" + opt.Name + "'");
                        Complain(msg.ToString());
                        return '?';
                    }
                }
            }

            switch (found.HasArg)
            {
                case Argument.No:
                    if (value != null)
                    {
                        Complain("option '--" + found.Name + "' doesn't allow an argument");
                        return '?';
                    }
                    break;

                case Argument.Required:
                    if (value == null)
                    {
                        if (optind >= argv.Length)
                        {
                            Complain("option '--" + found.Name + "' requires an argument");
                            return '?';
                        }
                        value = argv[optind++];
                    }
                    Optarg = value;
                    break;

                case Argument.Optional:
                    Optarg = value;
                    break;
            }

            return found.Val;
        }

        private void Complain(string message)
        {
            if (Opterr)
                Console.Error.WriteLine(progname + ": " + message);
        }
    }
}
