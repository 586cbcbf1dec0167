/*
 * Runs the program, as CommandLineTests does, against devices listed through FuuProcess.Bench, a
 * local Telnet server script, and dialog answers set with FuuProcess.Answer. Each case checks the
 * console text, and where a device writes a file (the image the Telnet server stores, the D600's
 * SPI image) it also compares those bytes with what was sent. The Telnet test also calls
 * FuuLib_BGMGBL_Telnet directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using VeldaNix.Flashers.Fuu;
using Xunit;

namespace Fuu.Tests
{
    /// <summary>
    /// Flash methods that find or talk to a device: the DFU preparation on the bench, the BGM over
    /// Telnet, and the single instance.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Bench entries read kind | name | id; with -a -v the program takes the first of several
        /// (Pcsc then Scanner gives "Many devices"), while without them the same pair is refused.
        /// </summary>
        const string Pcsc = "pcsc | VeldaNix Prox 0 | 1A2B3C4D";
        const string Scanner = "scanner | VeldaNix RFID Scanner | 55AA0001";

        [Theory]
        [InlineData("Trying to put this reader in DFU mode", Pcsc)]
        [InlineData("DFU device found!", Scanner)]
        [InlineData("DFU device(s) found: 1", "dfu | Atmel DFU | 00000001")]
        [InlineData("Many devices - taking the first", Pcsc, Scanner)]
        public void AtmelDfuReachesADfuDevice(string expected, params string[] bench)
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                fuu.Bench(bench);
                string firmware = fuu.File("fw.hex", ":00000001FF");
                string output = fuu.Run("-a", "-v", "-p", "reader-usb", "-f", firmware);
                Assert.Contains(expected, output);
                Assert.Contains("Target: at90usb1287", output);
                Assert.Contains("Options: --suppress-bootloader-mem", output);
                Assert.Contains("The product has been successfully flashed.", output);
            }
        }

        [Theory]
        [InlineData("No compatible product found.")]
        [InlineData("More than 1 device - Can't proceed", Pcsc, Scanner)]
        public void AtmelDfuRefusesWhenNotSingle(string expected, params string[] bench)
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                fuu.Bench(bench);
                string firmware = fuu.File("fw.hex", ":00000001FF");
                int exitCode;
                // Without -a -v the two-entry bench is refused, and an empty bench finds nothing;
                // both cases end in the general failure message.
                string output = fuu.Run(out exitCode, "Unable to Flash a product.", "-p", "reader-usb", "-f", firmware);
                Assert.Contains(expected, output);
                Assert.Contains("Unable to Flash a product.", output);
            }
        }

        [Fact]
        public void BgmIsFlashedOverTelnet()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                // Seed 7 makes the 1000-byte image the same on every run, and it is later compared
                // byte for byte with what the server stores.
                byte[] image = new byte[1000];
                new Random(7).NextBytes(image);
                string firmware = Path.Combine(fuu.Folder, "fw.gbl");
                File.WriteAllBytes(firmware, image);
                string received = Path.Combine(fuu.Folder, "received.gbl");

                // The server gets the password and the file to store into, quoted for paths with
                // spaces; the finally block kills it, so a failed assert does not leave it
                // running.
                using (Process server = FuuProcess.Server("bgm_telnet.py", "secret \"" + received + "\"", "listening"))
                {
                    try
                    {
                        int exitCode;
                        // No password is passed, so authentication fails and nothing is stored.
                        string output = fuu.Run(out exitCode, "Failed to Flash the product.", "-p", "net-module", "-m", "bgmgbl_telnet", "-d", "127.0.0.1", "-f", firmware);
                        Assert.Contains("Error: Can't cauthenticate", output);
                        Assert.False(File.Exists(received));

                        // Called directly with a firmware path that does not exist, Flash must
                        // return false and store nothing either.
                        FuuLib missing = new FuuLib_BGMGBL_Telnet("127.0.0.1", "secret", Path.Combine(fuu.Folder, "missing.gbl"));
                        missing.SetCallbacks(line => { }, line => { }, percent => { });
                        Assert.False(missing.Flash());
                        Assert.False(File.Exists(received));

                        // .invalid is a reserved top-level domain, so the name cannot resolve and
                        // the connection step fails.
                        output = fuu.Run(out exitCode, "Failed to Flash the product.", "-p", "net-module", "-m", "bgmgbl_telnet", "-d", "nosuch.invalid", "-f", firmware);
                        Assert.Contains("Error: Can't open the communication port", output);

                        // The project's options field carries the password; with it the transfer
                        // completes and the stored file equals the image.
                        CommandLineTests.SaveProject(fuu, "module", "product=\"net-module\" method=\"bgmgbl_telnet\" device=\"127.0.0.1\" options=\"secret\" firmware=\"" + firmware + "\"");
                        output = fuu.Run("-o", "module");
                        Assert.Contains("Resetting the device...", output);
                        Assert.Contains("The product has been successfully flashed.", output);
                        Assert.Equal(image, File.ReadAllBytes(received));
                    }
                    finally
                    {
                        server.Kill();
                    }
                }
            }
        }

        [Fact]
        public void D600IsFlashedOverBle()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string spi = Path.Combine(fuu.Folder, "spi.bin");
                // A ble entry has a fourth field, the file holding the device's SPI flash, which
                // is read back below.
                fuu.Bench("ble | D600 Socket | 00:11:22:33:44:55 | " + spi);
                string firmware = Path.Combine(fuu.Folder, "combined.bin");
                CombinedFile.Write(firmware, 3, 2);

                // The device choice dialog is answered with Return; an answer is set again before
                // each of the four runs.
                FuuProcess.Answer("Select a Bluetooth device", "Return");
                string output = fuu.Run("-p", "ble-socket", "-f", firmware);
                Assert.Contains("Flashing the BGM part of the D600...", output);
                Assert.Contains("Flashing the RL78 part of the D600...", output);
                Assert.Contains("The product has been successfully flashed.", output);
                byte[] flash = File.ReadAllBytes(spi);
                // Only page 0 of each part is checked: 0x10000 + i must hold 0x78 + i, and 0x40000
                // + i must hold 0x6B + i.
                for (int i = 0; i < 256; i++)
                {
                    Assert.Equal((byte)(0x78 + i), flash[0x10000 + i]);
                    Assert.Equal((byte)(0x6B + i), flash[0x40000 + i]);
                }

                FuuProcess.Answer("Select a Bluetooth device", "Return");
                // Flashing the same file again onto the image just written leaves nothing to do.
                Assert.Contains("(nothing to do, nothing done!)", fuu.Run("-p", "ble-socket", "-f", firmware));

                FuuProcess.Answer("Select a Bluetooth device", "Return");
                int exitCode;
                // This text is shorter than the 66-byte header that CombinedFile writes, hence the
                // too-short error.
                output = fuu.Run(out exitCode, "Failed to Flash the product.", "-p", "ble-socket", "-f", fuu.File("short.bin", "not a combined file"));
                Assert.Contains("The file is invalid: Error, combined file's (header) is too short", output);

                // Escape cancels the choice, so the run fails before any connection is opened.
                FuuProcess.Answer("Select a Bluetooth device", "Escape");
                output = fuu.Run(out exitCode, "Unable to Flash a product.", "-p", "ble-socket", "-f", firmware);
                Assert.Contains("Unable to Flash a product.", output);
                Assert.DoesNotContain("Opening a connection", output);
            }
        }

        [Fact]
        public void SecondInstanceIsRefused()
        {
            using (FuuProcess fuu = new FuuProcess())
            using (Process first = fuu.Start("-q"))
            {
                try
                {
                    string pidFile = Path.Combine(fuu.Folder, "Fuu", "instance.pid");
                    for (int i = 0; i < 100 && !File.Exists(pidFile); i++)
                        Thread.Sleep(100);

                    int exitCode;
                    string output = fuu.Run(out exitCode, "Only one instance", "-o", "any");
                    Assert.Contains("Only one instance of this program could be launched", output);
                }
                finally
                {
                    first.Kill();
                }
            }
        }
    }
}
