/*
 * Runs the program as a separate process through a new FuuProcess in each test and checks its
 * console text and, where asked, its exit code. SaveProject writes projects as XML files that -l
 * lists and -o loads; the other tests pass product, method, device and firmware directly with -p,
 * -m, -d and -f. The assembly attribute below makes all test classes in this assembly run one at a
 * time.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fuu.Tests
{
    /// <summary>
    /// The command line: usage, versions, projects, ad-hoc flashing and their error paths.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Writes Fuu/projects/&lt;name&gt;.xml in the test folder as one project element whose
        /// attributes are pasted in as given, so callers quote the values themselves; DeviceTests
        /// reuses it for its Telnet project.
        /// </summary>
        public static string SaveProject(FuuProcess fuu, string name, string attributes)
        {
            Directory.CreateDirectory(Path.Combine(fuu.Folder, "Fuu", "projects"));
            return fuu.File(Path.Combine("Fuu", "projects", name + ".xml"), "<project " + attributes + "/>");
        }

        [Fact]
        public void HelpPrintsBannerAndUsage()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                int exitCode;
                string output = fuu.Run(out exitCode, null, "-h");
                // The last row of the ASCII-art banner; -h must print it along with the usage text
                // and still exit with 0.
                Assert.Contains("|__|  |_____|_____|", output);
                Assert.Contains("USAGE:", output);
                Assert.Contains("Done", output);
                Assert.Equal(0, exitCode);
            }
        }

        [Fact]
        public void VersionsListManagedAndNativeLibraries()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string output = fuu.Run("-V", "-q");
                Assert.Contains("VeldaNix.Flashers.Fuu", output);
                foreach (string dll in new[] { "rl78flash", "rl78ubl", "rx62nubl", "rx651subl", "dfu-programmer", "bgmgbl" })
                    Assert.Matches(dll + @"\.dll\s+" + dll + @"\.dll stand-in", output);
                // libusb0 must show a four-part numeric version, unlike the native libraries
                // above, whose row repeats the file name.
                Assert.Matches(@"libusb0\.dll\s+\d+\.\d+\.\d+\.\d+", output);
            }
        }

        [Fact]
        public void SavedProjectIsListedAndFlashed()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string firmware = fuu.File("fw.hex", "0123456789");
                // options="slow" comes back as the baud rate, so for rl78ubl the project's options
                // field carries the speed.
                SaveProject(fuu, "slowreader", "product=\"reader-rl78\" method=\"rl78ubl\" device=\"COM7\" options=\"slow\" firmware=\"" + firmware + "\"");

                Assert.Contains("slowreader", fuu.Run("-l"));

                string output = fuu.Run("-o", "slowreader");
                Assert.Contains("Port: COM7", output);
                Assert.Contains("Baud rate: slow", output);
                Assert.Contains("100%", output);
                Assert.Contains("The product has been successfully flashed.", output);
            }
        }

        /// <summary>
        /// Only product, method and firmware are given, so each expected line is a setting the
        /// program fills in for that method, such as port COM1 for bgmgbl_serial.
        /// </summary>
        [Theory]
        [InlineData("rl78ubl", "Baud rate: fast")]
        [InlineData("rl78flash", "Erase data flash: no")]
        [InlineData("bgmgbl_serial", "Port: COM1")]
        public void AdHocFlashUsesTheProductsMethod(string method, string expected)
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string firmware = fuu.File("fw.hex", "0123456789");
                string output = fuu.Run("-p", "reader-rl78", "-m", method, "-f", firmware);
                Assert.Contains(expected, output);
                Assert.Contains("The product has been successfully flashed.", output);
            }
        }

        [Fact]
        public void AdHocOptionsReplaceTheCatalogsCpuAndDevice()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string firmware = fuu.File("fw.mot", "S00600004844521B");
                // -k and -d replace the catalog's CPU and port, while the baud rate of 38400 still
                // comes from the rfid-scanner entry.
                string output = fuu.Run("-p", "rfid-scanner", "-k", "R5F5651E", "-d", "COM9", "-f", firmware);
                Assert.Contains("CPU: R5F5651E", output);
                Assert.Contains("Port: COM9", output);
                Assert.Contains("Baud rate: 38400", output);
                Assert.Contains("The product has been successfully flashed.", output);
            }
        }

        [Fact]
        public void NetworkModuleIsFlashedAtItsAddress()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string firmware = fuu.File("fw.mot", "S00600004844521B");
                // For net-module the -d value is an IP address and is reported as Address rather
                // than Port.
                string output = fuu.Run("-p", "net-module", "-d", "127.0.0.1", "-f", firmware);
                Assert.Contains("Address: 127.0.0.1", output);
                Assert.Contains("The product has been successfully flashed.", output);
            }
        }

        /// <summary>
        /// fw.hex is never created, yet the cases that name it expect their own message rather than
        /// File not found; the last case pairs the USB reader with rl78ubl, which the program
        /// refuses.
        /// </summary>
        [Theory]
        [InlineData("The specified project is not available.", "-o", "nosuch")]
        [InlineData("Please correct the parameters and retry.", "-o", "nodevice")]
        [InlineData("File not found.", "-p", "reader-rl78", "-f", "missing.hex")]
        [InlineData("PRODUCT must be specified (-p parameter)", "-f", "fw.hex")]
        [InlineData("FIRMWARE FILE must be specified (-f parameter)", "-p", "reader-rl78")]
        [InlineData("Failed to create a configuration from the specified parameters.", "-p", "nosuch", "-f", "fw.hex")]
        [InlineData("Failed to create a configuration from the specified parameters.", "-p", "reader-usb", "-m", "rl78ubl", "-f", "fw.hex")]
        public void ErrorsAreReported(string error, params string[] args)
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                // Saved in every case; without a device attribute, -o nodevice ends in the
                // parameter error.
                SaveProject(fuu, "nodevice", "product=\"reader-rl78\" method=\"rl78flash\" firmware=\"fw.hex\"");
                int exitCode;
                string output = fuu.Run(out exitCode, error, args);
                Assert.Contains(error, output);
                Assert.DoesNotContain("successfully flashed", output);
            }
        }

        [Fact]
        public void UnknownOptionIsRefused()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                int exitCode;
                // -z is not one of the program's options, so Getopt returns '?' and the output
                // must show "Ooops ?" as well as the error.
                string output = fuu.Run(out exitCode, "Invalid argument(s) on the command line.", "-z");
                Assert.Contains("Ooops ?", output);
                Assert.Contains("Invalid argument(s) on the command line.", output);
            }
        }

        [Fact]
        public void OptionsAreParsedAsGetoptDoes()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string error = "The specified project is not available.";
                int exitCode;
                // Getopt splits the bundle -cqe into three short options, takes S-1-5-21 as the
                // next argument of -i, and cuts --verbose=trace and --project=nosuch at '='; the
                // project error shows that the last one acted like -o nosuch.
                string output = fuu.Run(out exitCode, error, "-cqe", "-i", "S-1-5-21", "--verbose=trace", "--project=nosuch");
                Assert.Contains("Running as S-1-5-21", output);
                Assert.Contains("Elevation required...", output);
                Assert.DoesNotContain("|__|", output);
                Assert.Contains(error, output);
            }
        }
    }
}
