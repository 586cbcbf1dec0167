/*
 * Starts the flasher, either flashing one product unattended from the command line or opening the
 * interactive flashing window. Main first reads the arguments through ParseArgs, which only
 * records choices in the static fields and opens the console for options that print. Main then
 * works through those fields in a fixed order: info-only options, elevation, the single-instance
 * check, building a FlasherProject, and finally either driving a ProjectFlasher without a form or
 * running FlashForm. Every failure jumps to the FIN label, which reports the error and sets exit
 * code 1. Success reaches DONE and sets exit code 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Fuu.Classes;
using Fuu.Forms;
using VeldaNix.LibCs;
using VeldaNix.LibCs.Windows;
using VeldaNix.LibCs.Windows.Forms;
using VeldaNix.LibCs.Windows.WMI;
using VeldaNix.PCSC;
using VeldaNix.Bluetooth;
using VeldaNix.Flashers.Fuu;
using VeldaNix.Bluetooth.BLE;

namespace Fuu
{
    /// <summary>
    /// Application entry-point
    /// </summary>
    sealed class Program
    {
        /// <summary>
        /// Set only by ShowConsole. It decides whether the banner is printed and whether FIN writes
        /// errors to the console or to the Logger, and it is passed on to FlashForm.
        /// </summary>
        private static bool isConsoleVisible = false;
        /// <summary>
        /// Set by -h, -V and -l. Main tests them in this order and stops after the first one that
        /// is set, so "-h -l" prints usage only.
        /// </summary>
        private static bool isShowUsage = false;
        private static bool isShowVersions = false;
        private static bool isShowProjects = false;
        /// <summary>
        /// Set by -e. Main also elevates when the "AlwaysRunElevelated" config value is true, so
        /// either source is enough.
        /// </summary>
        private static bool elevate = false;
        /// <summary>
        /// Both this flag and showSplash are cleared together by -q; the banner is also shown only
        /// when the console is visible.
        /// </summary>
        private static bool showBanner = true;
        private static bool showSplash = true;
        /// <summary>
        /// Set by -a. It turns the unattended device selection from "must be single" into "take the
        /// first".
        /// </summary>
        private static bool flashAnyDeviceName = false;
        /// <summary>
        /// -b overwrites this; because int.TryParse writes 0 to its out argument on failure, a
        /// non-numeric value such as "fast" leaves 0, not 38400.
        /// </summary>
        private static int baudrate = 38400;

        /// <summary>
        /// projectName comes from -o or from a lone non-option argument and takes precedence; the
        /// other five feed the ad-hoc project built in Main.
        /// </summary>
        private static string projectName = null, projectFamily = null, projectMethod = null, projectCpu = null, projectFirmware = null, projectDevice = null;

        #region Application entry point

        /// <summary>
        /// Main runs as a single pass of checks, each either continuing or jumping to FIN with an
        /// error message. The STA attribute is required by the WinForms dialogs and message boxes
        /// shown along the way.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string error = null;

            // A single argument without a leading dash is taken as a saved project name, so "fuu
            // MyProject" skips ParseArgs entirely and behaves like "fuu -o MyProject".
            if ((args.Length == 1) && (!args[0].StartsWith("-")))
            {
                ShowConsole();
                projectName = args[0].Trim();
            }
            else if (!ParseArgs(args))
            {
                error = "Invalid argument(s) on the command line.";
                goto FIN;
            }

            // The banner comes after parsing because only parsing can make the console visible or
            // suppress the banner with -q.
            if (isConsoleVisible && showBanner) Banner();

            // The info-only options exit through DONE before elevation and the single-instance
            // check, so they work even while another instance is running.
            if (isShowUsage)
            {
                ShowUsage();
                goto DONE;
            }

            if (isShowVersions)
            {
                ShowVersions();
                goto DONE;
            }

            if (isShowProjects)
            {
                ShowProjects();
                goto DONE;
            }

            // RunAsSID is set by -i in ParseArgs; here it is only logged.
            if (AppUtils.RunAsSID != null)
            {
                Logger.Trace("Running as " + AppUtils.RunAsSID);
            }

            if (elevate || AppConfig.ReadBoolean("AlwaysRunElevelated", false))
            {
                Logger.Trace("Elevation required...");
                // When RunElevated returns false, the run stops with exit code 1 and the
                // privileges message.
                if (!Uac.RunElevated(args, true, true))
                {
                    error = "This program requires administrative priviledges";
                    goto FIN;
                }
            }

            // The check is repeated after 100 ms. Only when it fails twice is the earlier instance
            // brought forward and this run ended with an error.
            if (!AppUtils.IsSingleInstance())
            {
                Logger.Trace("Another instance seems to be running?");
                System.Threading.Thread.Sleep(100);
                if (!AppUtils.IsSingleInstance())
                {
                    AppUtils.RestorePreviousInstance();
                    error = "Only one instance of this program could be launched";
                    goto FIN;
                }
            }

            FlasherProject project = null;
            // A named project wins: when one is given, any -p, -m, -k, -f or -d values are
            // ignored.
            if (projectName != null)
            {
                Logger.Trace("Loading project {0}", projectName);
                project = FlasherProject.Load(projectName);
                if (project == null)
                {
                    Logger.Trace("Failed");
                    error = "The specified project is not available.";
                    goto FIN;
                }
            }
            else if ((projectFamily != null) || (projectCpu != null) || (projectFirmware != null) || (projectDevice != null))
            {
                // The user has used ad-hoc parameters

                Logger.Trace("Creating ad-hoc project");

                // Of the ad-hoc parameters, product (-p) and firmware (-f) are mandatory, while
                // method (-m) and CPU (-k) may stay null and are passed to FlasherConfig.Create as
                // such.
                if (projectFamily == null)
                {
                    error = "PRODUCT must be specified (-p parameter)";
                    goto FIN;
                }
                Logger.Trace("product={0}", projectFamily);

                if (projectFirmware == null)
                {
                    error = "FIRMWARE FILE must be specified (-f parameter)";
                    goto FIN;
                }
                Logger.Trace("firmware file={0}", projectFirmware);

                Logger.Debug("Creating configuration");

                FlasherConfig config = FlasherConfig.Create(projectFamily, projectMethod, projectCpu, null);
                if (config == null)
                {
                    Logger.Trace("Failed to create the configuration");
                    error = "Failed to create a configuration from the specified parameters.";
                    goto FIN;
                }

                // Without -d, the device comes from the configuration's own default.
                if (projectDevice == null)
                    projectDevice = config.DefaultDevice;

                Logger.Debug("Creating project");

                project = FlasherProject.Create(config, projectFirmware, projectDevice, null);
                if (project == null)
                {
                    Logger.Trace("Failed to create a project from the configuration");
                    error = "Failed to create a project using the specified parameters.";
                    goto FIN;
                }
            }

            // Both checks apply to loaded and ad-hoc projects alike, and they run before any
            // hardware is touched.
            if ((project != null) && (!project.Valid()))
            {
                Logger.Trace("The provided parameters are not valid with this configuration");
                error = "Please correct the parameters and retry.";
                goto FIN;
            }

            if ((project != null) && (!File.Exists(project.Firmware)))
            {
                Logger.Trace("The firmware file {0} does not exist", project.Firmware);
                error = "File not found.";
                goto FIN;
            }

            if (project != null)
            {
                // Unattended mode with a project as target
                ProjectFlasher.FlasherSelectDeviceMode flasherMode;
                // The mode only affects methods that need a device to be chosen; in both
                // unattended modes, several candidate devices are never offered to the user in a
                // dialog.
                if (flashAnyDeviceName)
                {
                    flasherMode = ProjectFlasher.FlasherSelectDeviceMode.UnattendedTakeFirst;
                }
                else
                {
                    flasherMode = ProjectFlasher.FlasherSelectDeviceMode.UnattendedMustBeSingle;
                }

                Logger.Debug("Creating flasher object");

                // With no form, ProjectFlasher sends its progress text to the Logger and skips the
                // message boxes it guards with a form check.
                ProjectFlasher projectFlasher = new ProjectFlasher(null);

                Logger.Trace("Loading flasher library");

                // CreateFlasher returns null for an unsupported method, a failed DFU preparation
                // or a cancelled BLE selection; all of these end here with the same error.
                FuuLib lib = projectFlasher.CreateFlasher(project, flasherMode);
                if (lib == null)
                {
                    Logger.Trace("Failed");
                    error = "Unable to Flash a product.";
                    goto FIN;
                }

                // The native libraries and the flashers call these while Flash runs: they are
                // kept alive until it returns.
                FuuLib.CBInformation cbInformation = line => Logger.Info(line.TrimEnd());
                FuuLib.CBVerbose cbVerbose = line => Logger.Info(line.TrimEnd());
                // Progress is logged as a plain number followed by a percent sign, so 42 appears
                // as "42%".
                FuuLib.CBProgress cbProgress = percent => Logger.Info(percent + "%");
                lib.SetCallbacks(cbInformation, cbVerbose, cbProgress);

                Logger.Trace("Flashing...");
                bool flashed = lib.Flash();
                // These calls come after Flash, so the delegates stay reachable for the whole
                // native call and not only until SetCallbacks returns.
                GC.KeepAlive(cbInformation);
                GC.KeepAlive(cbVerbose);
                GC.KeepAlive(cbProgress);
                if (!flashed)
                {
                    Logger.Trace("Failed");
                    error = "Failed to Flash the product.";
                    goto FIN;
                }

                Logger.Info("The product has been successfully flashed.");
            }
            else
            {
                // Interactive mode with UI

                Logger.Trace("Opening UI");

                // Both WinForms settings must be applied before the first window is created, which
                // is why they come directly before Application.Run.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // project is always null in this branch, so the form opens without a preselected
                // project and gets the raw arguments instead.
                Application.Run(new FlashForm(args, showSplash, project, isConsoleVisible));

                Logger.Info("UI has exited.");
            }

            // Successful flashing, a closed UI and the info-only options all end here.
            DONE:
            Console.WriteLine("Done");

            Environment.ExitCode = 0;
            return;

            // Every jump here has set error, so a message is always reported and the exit code is
            // 1.
            FIN:

            if (error != null)
            {
                if (isConsoleVisible)
                {
                    Console.WriteLine(error);
                }
                else
                {
                    Logger.Error(error);
                }
                // The message box appears even in console mode, so an unattended run that fails
                // waits for it to be dismissed.
                MessageBox.Show(error, AppInfo.Name);
            }

            Environment.ExitCode = 1;
        }

        /// <summary>
        /// The flag guards the call so the console is shown at most once, however many options ask
        /// for it.
        /// </summary>
        public static void ShowConsole()
        {
            if (!isConsoleVisible)
            {
                SystemConsole.Show();
            }
            isConsoleVisible = true;
        }
        #endregion

        #region Command-line parsing

        /// <summary>
        /// Walks the arguments with Getopt and records each option in the static fields, opening
        /// the console for those whose results are printed. It returns false on the first option it
        /// does not handle; the options are checked together later, in Main.
        /// </summary>
        public static bool ParseArgs(string[] args)
        {
            int c;

            // The option codes are char values stored as int so that they can be compared directly
            // with the int returned by getopt() in the switch.
            const int OPT_VERSION     = 'V';
            const int OPT_CONSOLE     = 'c';
            const int OPT_VERBOSE     = 'v';
            const int OPT_SPLASH      = 'q';
            const int OPT_ELEVATE     = 'e';
            const int OPT_ANY         = 'a';
            const int OPT_HELP        = 'h';
            const int OPT_LIST        = 'l';
            const int OPT_PROJECT     = 'o';
            const int OPT_PRODUCT     = 'p';
            const int OPT_METHOD      = 'm';
            const int OPT_CPU         = 'k';
            const int OPT_FIRMWARE    = 'f';
            const int OPT_DEVICE      = 'd';
            const int OPT_BAUDRATE    = 'b';
            const int OPT_CHANGE_USER = 'i';

            List<LongOpt> opts = new List<LongOpt>();

            opts.Add(new LongOpt("version",      Argument.No,       null, OPT_VERSION));
            opts.Add(new LongOpt("console",      Argument.No,       null, OPT_CONSOLE));
            opts.Add(new LongOpt("verbose",      Argument.Optional, null, OPT_VERBOSE));
            opts.Add(new LongOpt("no-splash",    Argument.No,       null, OPT_SPLASH));
            opts.Add(new LongOpt("run-elevated", Argument.No,       null, OPT_ELEVATE));
            opts.Add(new LongOpt("any",          Argument.No,       null, OPT_ANY));
            opts.Add(new LongOpt("help",         Argument.No,       null, OPT_HELP));
            opts.Add(new LongOpt("list",         Argument.No,       null, OPT_LIST));
            opts.Add(new LongOpt("project",      Argument.Required, null, OPT_PROJECT));
            opts.Add(new LongOpt("product",      Argument.Required, null, OPT_PRODUCT));
            opts.Add(new LongOpt("method",       Argument.Required, null, OPT_METHOD));
            opts.Add(new LongOpt("cpu",          Argument.Required, null, OPT_CPU));
            opts.Add(new LongOpt("file",         Argument.Required, null, OPT_FIRMWARE));
            opts.Add(new LongOpt("device",       Argument.Required, null, OPT_DEVICE));
            opts.Add(new LongOpt("baudrate",     Argument.Required, null, OPT_BAUDRATE));
            opts.Add(new LongOpt("sid",          Argument.Required, null, OPT_CHANGE_USER));
            // In the short-option string, one colon marks a required argument and two mark an
            // optional one, so "-v" may carry a level while "-p" needs a value; each long option
            // maps onto the same code.
            Getopt g = new Getopt("fuu", args, "Vcv::qeahlo:p:m:k:f:d:b:i:", opts.ToArray());
            g.Opterr = true;

            while ((c = g.getopt()) != -1)
            {
                // Optarg is only meaningful for options that take an argument; for a flag such as
                // -c it is ignored.
                string arg = g.Optarg;

                switch (c)
                {
                    case OPT_VERSION:
                        ShowConsole();
                        isShowVersions = true;
                        break;

                    case OPT_HELP:
                        ShowConsole();
                        isShowUsage = true;
                        break;

                    // -a, -b, -i, -e and -q change settings without opening the console, so they
                    // alone keep a GUI run windowless.
                    case OPT_ANY:
                        flashAnyDeviceName = true;
                        break;

                    case OPT_LIST:
                        ShowConsole();
                        isShowProjects = true;
                        break;

                    case OPT_PROJECT:
                        ShowConsole();
                        projectName = arg;
                        break;

                    case OPT_PRODUCT:
                        ShowConsole();
                        projectFamily = arg;
                        break;

                    case OPT_METHOD:
                        ShowConsole();
                        projectMethod = arg;
                        break;

                    case OPT_CPU:
                        ShowConsole();
                        projectCpu = arg;
                        break;

                    case OPT_FIRMWARE:
                        ShowConsole();
                        projectFirmware = arg;
                        break;

                    case OPT_DEVICE:
                        ShowConsole();
                        projectDevice = arg;
                        break;

                    case OPT_BAUDRATE:
                        // The return value is not checked; see the baudrate field for what a bad
                        // value leaves behind.
                        int.TryParse(arg, out baudrate);
                        break;

                    case OPT_CHANGE_USER:
                        AppUtils.RunAsSID = arg;
                        break;

                    case OPT_CONSOLE:
                        ShowConsole();
                        break;

                    case OPT_ELEVATE:
                        elevate = true;
                        break;

                    // Verbose output needs the console, and it also routes the PC/SC layer's
                    // messages to the Logger. The optional level text is converted by
                    // Logger.StringToLevel.
                    case OPT_VERBOSE:
                        ShowConsole();
                        SCARD.UseLogger = true;
                        Logger.ConsoleLevel = Logger.StringToLevel(arg);
                        break;

                    case OPT_SPLASH:
                        showBanner = false;
                        showSplash = false;
                        break;

                    // Any code not handled above, such as the '?' getopt returns for an unknown
                    // option, stops parsing; Main then reports the invalid-argument error.
                    default:
                        ShowConsole();
                        Console.WriteLine("Ooops {0}", (char)c);
                        return false;
                }
            }

            // Reaching the end of the arguments without an unhandled option counts as success,
            // including when there are no arguments at all.
            return true;
        }

        /// <summary>
        /// Show command-line syntax
        /// </summary>
        public static void ShowUsage()
        {
            Console.WriteLine("USAGE:");
            Console.WriteLine();

            Console.WriteLine("Flash from the command line:");
            Console.WriteLine(AppInfo.Name + " -p <PRODUCT> -f <FIRMWARE FILE> [-m <METHOD>] [-k <CPU>] [-d <DEVICE>]");
            Console.WriteLine();

            Console.WriteLine("Flash from the command line, using a saved project");
            Console.WriteLine(AppInfo.Name + " -o <PROJECT NAME>");
            Console.WriteLine();

            Console.WriteLine("(use " + AppInfo.Name + " -l to list the projects)");
            Console.WriteLine();

            Console.WriteLine("OPTIONS:");
            Console.WriteLine("  -c   Keep the console open");
            Console.WriteLine("  -e   Run elevated");
            Console.WriteLine("  -q   Suppress splash screen & banner");
            Console.WriteLine("  -v   Verbose output");
            Console.WriteLine();
        }

        private static void ShowVersions()
        {
            // The name is left-aligned in a 44-character column so that the versions line up after
            // a tab.
            string fmt = "\t{0,-44} {1}";

            Console.WriteLine("Version of .NET managed libraries:");
            foreach (AppInfo.AssemblyInfo assembly in AppInfo.GetAssembliesInfo(true))
                Console.WriteLine(fmt, assembly.BaseName, assembly.Version);
            Console.WriteLine();

            Console.WriteLine("Version of native (win32) libraries:");

            // Each native library is asked for its version through its own wrapper; the names
            // printed on the left are fixed text.
            Console.WriteLine(fmt, "rl78flash.dll", FuuLib_RL78.GetVersion());
            Console.WriteLine(fmt, "rl78ubl.dll", FuuLib_RL78UBL.GetVersion());
	    Console.WriteLine(fmt, "rx62nubl.dll", FuuLib_RX62NUBL.GetVersion());
	    Console.WriteLine(fmt, "rx651subl.dll", FuuLib_RX651SUBL.GetVersion());
            Console.WriteLine(fmt, "dfu-programmer.dll", FuuLib_AtmelDFU.GetVersion());
            Console.WriteLine(fmt, "libusb0.dll", FuuLib_AtmelDFU.GetLibUsb0Version());
            Console.WriteLine(fmt, "bgmgbl.dll", FuuLib_BGMGBL_Serial.GetVersion());

            Console.WriteLine();
        }

        /// <summary>
        /// Show application's banner
        /// </summary>
        public static void Banner()
        {
            Console.WriteLine(@" _____ _____ _____ ");
            Console.WriteLine(@"|   __|  |  |  |  |");
            Console.WriteLine(@"|   __|  |  |  |  |");
            Console.WriteLine(@"|__|  |_____|_____|");
            Console.WriteLine();
        }
        #endregion

        /// <summary>
        /// Prints one line per saved project, in the order FlasherProject.List returns them; Main
        /// calls this for -l.
        /// </summary>
        public static void ShowProjects()
        {
            foreach (string s in FlasherProject.List())
            {
                Console.WriteLine(s);
            }
        }
    }
}
