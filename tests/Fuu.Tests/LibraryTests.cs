/*
 * Calls the flashing library inside the test process, with no window, and reads the results
 * through its callbacks and return values. Environment variables set here apply to this process.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Fuu.Classes;
using VeldaNix.Bluetooth;
using VeldaNix.Bluetooth.BLE;
using VeldaNix.Flashers.Fuu;
using VeldaNix.Flashers.Fuu.SocketD600;
using Xunit;

namespace Fuu.Tests
{
    /// <summary>
    /// Calls that the command line doesn't make: a resetting RL78, a cancelled D600 flash, whole D600
    /// headers compared, a product made from parameters and a catalog's firmware checked.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void ResettingDeviceGetsABreakOf50()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string firmware = fuu.File("fw.hex", "0123456789");
                StringBuilder lines = new StringBuilder();
                // Kept in locals so that GC.KeepAlive further down holds them reachable for as
                // long as the library may still call them.
                FuuLib.CBVerbose verbose = line => lines.AppendLine(line);
                FuuLib.CBProgress progress = percent => { };

                FuuLib_RL78UBL lib = new FuuLib_RL78UBL("R5F104_J", "COM1", firmware, true);
                lib.SetCallbacks(line => { }, verbose, progress);
                Assert.True(lib.Flash());
                Assert.Contains("Break: 0 ms", lines.ToString());

                lines.Clear();
                // The same object flashed again after DeviceIsResetting reports a 50 ms break
                // instead of 0.
                lib.DeviceIsResetting();
                Assert.True(lib.Flash());
                Assert.Contains("Break: 50 ms", lines.ToString());
                GC.KeepAlive(verbose);
                GC.KeepAlive(progress);
            }
        }

        [Fact]
        public void D600FlashCanBeCancelled()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                // The library runs in this process, so FUU_BENCH is set here and not through
                // FuuProcess.Start. It is cleared again at the end.
                Environment.SetEnvironmentVariable("FUU_BENCH", fuu.Bench("ble | D600 Socket | 00:11:22:33:44:55 | spi.bin | 20"));
                string firmware = Path.Combine(fuu.Folder, "combined.bin");
                CombinedFile.Write(firmware, 40, 0);
                StringBuilder lines = new StringBuilder();

                FuuLib lib = new FuuLib_SocketD600(WindowsAdapter.Instance, new BluetoothAddress("00:11:22:33:44:55"), firmware);
                lib.SetCallbacks(line => { lock (lines) lines.AppendLine(line); }, line => { }, percent => { });
                // Starts true, so the Assert.False below proves that Flash itself returned false.
                bool flashed = true;
                Thread flash = new Thread(() => flashed = lib.Flash());
                flash.Start();
                // Half a second lets the flash start before Cancel is called from the test thread.
                Thread.Sleep(500);
                Assert.True(lib.Cancel());
                // Bounds the wait for the flash thread to ten seconds.
                Assert.True(flash.Join(10000));

                Assert.False(flashed);
                Assert.Contains("Flash cancelled by the user!", lines.ToString());
                Environment.SetEnvironmentVariable("FUU_BENCH", null);
            }
        }

        [Fact]
        public void WholeD600HeadersAreCompared()
        {
            byte[] other = new byte[66];
            // The two buffers differ only in their last byte (index 65), so WHOLE has to compare
            // up to the end.
            other[65] = 1;
            FLASH_HEADER header = new FLASH_HEADER(new byte[66]);
            Assert.True(header.IsEqualTo(new FLASH_HEADER(new byte[66]), FLASH_HEADER.HeaderPart.WHOLE));
            Assert.False(header.IsEqualTo(new FLASH_HEADER(other), FLASH_HEADER.HeaderPart.WHOLE));
        }

        [Fact]
        public void ProductFromParametersOffersItsFlasher()
        {
            FlasherConfig config = FlasherConfig.Create("reader-rl78", "rl78flash", null, Path.Combine(FuuProcess.Root, "bin", "products.xml"));
            Product product = Product.CreateFromParameters("reader-rl78", "Card reader", config);
            Assert.True(product.SelectFlasherConfig(0));
            // Assert.Same checks that the active flasher is the given instance itself.
            Assert.Same(config, product.activeProductFlasher);
        }

        [Theory]
        [InlineData("group=\"nosuch\" id=\"x\" type=\"hex\"")]
        [InlineData("group=\"springprox\" id=\"x\" type=\"nosuch\"")]
        public void FirmwareOfUnknownGroupOrTypeIsRefused(string attributes)
        {
            XmlDocument product = new XmlDocument();
            product.LoadXml("<product id=\"x\"><firmware " + attributes + "/></product>");
            // Assert.Throws requires the exact type Exception, not a subclass, for both an unknown
            // group and an unknown type.
            Assert.Throws<Exception>(() => Firmware.CreateFromNode(product.DocumentElement));
        }
    }
}
