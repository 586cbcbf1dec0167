/*
 * Drives the Fuu main window and its dialogs through xdotool, with each test working in the user
 * folder of a FuuProcess. A Window starts the program with -q and one option, waits for the main
 * window, and collects its standard output in a buffer that the event thread and the test thread
 * share under a lock. Each test clicks a button, starts FuuProcess.Answer right after it so the
 * dialog that follows is answered in parallel, and then polls the collected output for the
 * expected messages. The order of click, Answer and WaitFor is what each test relies on.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Fuu.Tests
{
    /// <summary>
    /// The main window and its dialogs under Xvfb, driven with xdotool; -c echoes the log.
    /// </summary>
    public class GuiTests
    {
        /// <summary>
        /// Owns one running Fuu process; Dispose stops it through FuuProcess.Stop, which also waits
        /// for the X server to reset, so the next Window can open.
        /// </summary>
        private class Window : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Filled by the output event thread and read by the test thread, so every access goes
            /// through a lock.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();

            public Window(FuuProcess fuu, string option = "-c")
            {
                process = fuu.Start("-q", option);
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                // search --sync blocks until a window exists, and the ^ and $ anchors keep titles
                // that only contain "Fuu" from matching.
                Xdo("search --sync --name ^Fuu$");
                // The extra second passes between the window appearing and the first click sent to
                // it.
                Thread.Sleep(1000);
            }

            public string Output
            {
                // Returns a copy taken under the lock, so callers can search it while more lines
                // keep arriving.
                get { lock (output) return output.ToString(); }
            }

            public void WaitFor(string text)
            {
                // Polls every 100 ms, at most 300 times, so the wait lasts about 30 seconds. The
                // assert then fails with the whole output shown.
                for (int i = 0; i < 300 && !Output.Contains(text); i++)
                    Thread.Sleep(100);
                Assert.Contains(text, Output);
            }

            /// <summary>
            /// Clicks the main window at a place given from its bottom-right corner.
            /// </summary>
            public void Click(int fromRight, int fromBottom)
            {
                // getwindowgeometry prints "Geometry: WxH". For example, with 800x600, Click(179,
                // 28) moves to x = 621 and y = 572.
                Match size = Regex.Match(Xdo("search --name ^Fuu$ getwindowgeometry %1"), @"Geometry: (\d+)x(\d+)");
                int x = int.Parse(size.Groups[1].Value) - fromRight, y = int.Parse(size.Groups[2].Value) - fromBottom;
                // Because of --window %1, the coordinates are relative to the window that was
                // found, not to the screen.
                Xdo("search --name ^Fuu$ mousemove --window %1 " + x + " " + y + " click 1");
            }

            /// <summary>
            /// Clicks a window of that title at a place given from its top-left corner.
            /// </summary>
            public void ClickAt(string title, int x, int y)
            {
                // Waits for the dialog and then pauses one second before the second search moves
                // and clicks. The title is placed inside the ^…$ pattern as it stands.
                Xdo("search --sync --name \"^" + title + "$\"");
                Thread.Sleep(1000);
                Xdo("search --name \"^" + title + "$\" mousemove --window %1 " + x + " " + y + " click 1");
            }

            /// <summary>
            /// Depends on the fixed layout of the main window and the "New project" dialog. The
            /// click before typing gives the dialog the focus that xdotool type sends keys to.
            /// </summary>
            public void NewProject(string name)
            {
                Click(598, 104);
                ClickAt("New project", 368, 211);
                Xdo("type " + name);
                ClickAt("New project", 304, 328);
            }

            /// <summary>
            /// Flash and Cancel differ only in the place they click, measured from the bottom-right
            /// corner.
            /// </summary>
            public void Flash() { Click(179, 28); }

            public void Cancel() { Click(67, 28); }

            public void Dispose()
            {
                FuuProcess.Stop(process);
                process.Dispose();
            }
        }

        private static string Xdo(string args)
        {
            // Standard output is redirected so that the geometry text can be read back and parsed.
            ProcessStartInfo psi = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // A hung xdotool is killed after 30 seconds. Whatever it printed by then is still
                // returned, and that is empty when nothing was found.
                if (!p.WaitForExit(30000))
                    p.Kill();
                return p.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void ChosenProjectIsFlashed()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                CommandLineTests.SaveProject(fuu, "reader", "product=\"reader-rl78\" method=\"rl78ubl\" device=\"COM7\" firmware=\"" + fuu.File("fw.hex", "0123456789") + "\"");
                using (Window window = new Window(fuu))
                {
                    // The log echoed by -c is expected to name the COM7 device saved in the
                    // project.
                    window.Flash();
                    window.WaitFor("The product has been successfully flashed.");
                    Assert.Contains("Port: COM7", window.Output);
                }
            }
        }

        [Fact]
        public void D600IsFlashedThenNothingToDoThenCancelled()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string spi = Path.Combine(fuu.Folder, "spi.bin");
                // One BLE device is given on the bench, with its spi.bin in the test folder.
                fuu.Bench("ble | D600 Socket | 00:11:22:33:44:55 | " + spi + " | 10");
                string firmware = Path.Combine(fuu.Folder, "combined.bin");
                CombinedFile.Write(firmware, 60, 2);
                CommandLineTests.SaveProject(fuu, "socket", "product=\"ble-socket\" method=\"d600_winble\" firmware=\"" + firmware + "\"");
                using (Window window = new Window(fuu))
                {
                    window.Flash();
                    // Answer is started after the click, and its --sync search waits for the
                    // dialog, so the test goes straight on to WaitFor. Return picks the first
                    // device.
                    FuuProcess.Answer("Select a Bluetooth device", "Return");
                    window.WaitFor("The product has been successfully flashed.");

                    // A second flash with the same firmware on the same bench is expected to find
                    // nothing to do.
                    window.Flash();
                    FuuProcess.Answer("Select a Bluetooth device", "Return");
                    window.WaitFor("Nothing to do: the product is already up to date.");
                }

                // With spi.bin gone, the next flash is expected to do work again and to reach the
                // RL78 part.
                File.Delete(spi);
                using (Window window = new Window(fuu))
                {
                    window.Flash();
                    FuuProcess.Answer("Select a Bluetooth device", "Return");
                    window.WaitFor("Flashing the RL78 part of the D600...");
                    // Cancel is clicked only once the RL78 message shows, so it arrives while the
                    // flash is running.
                    window.Cancel();
                    window.WaitFor("Failed to flash the product.");
                    Assert.Contains("Flash cancelled by the user!", window.Output);
                }
            }
        }

        [Fact]
        public void WizardDownloadsTheFirmwareAndSavesTheProject()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                string served = Path.Combine(fuu.Folder, "served");
                Directory.CreateDirectory(Path.Combine(served, "reader-rl78"));
                File.WriteAllText(Path.Combine(served, "reader-rl78", "2.0.0.hex"), ":00000001FF");
                File.WriteAllText(Path.Combine(served, "reader-rl78", "2.1.0.hex"), ":0000000000FF");
                // Binding port 0 lets the system pick a free port, which is freed again so that
                // the server started later can listen on it.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Directory.CreateDirectory(Path.Combine(fuu.Folder, "Fuu"));
                // Written under XDG_CONFIG_HOME, which is the test folder, and pointing at the
                // port where nothing listens yet.
                fuu.File(Path.Combine("Fuu", "settings.ini"), "FirmwaresUrl=http://127.0.0.1:" + port + "/list?p=\n");

                Process server = null;
                try
                {
                    using (Window window = new Window(fuu))
                    {
                        window.NewProject("mine");
                        // the server is not up yet: the first try fails, the next one gets the list
                        window.WaitFor("Error while searching for a list of firmware's versions");
                        // Server returns only once the first line it prints contains "Serving", so
                        // the next request finds it listening.
                        server = FuuProcess.Server("firmware_server.py", "\"" + served + "\" --port " + port, "Serving");
                        FuuProcess.Answer("Error", "Return");
                        // Leaves three seconds, after the error is dismissed, for the next request
                        // to reach the server before the dialog is clicked.
                        Thread.Sleep(3000);
                        window.ClickAt("New project", 416, 328);
                        window.WaitFor("The project mine has been created.");
                    }
                    // Both 2.0.0 and 2.1.0 are served. Only 2.1.0's content is expected, saved
                    // under its own name.
                    Assert.Equal(":0000000000FF", File.ReadAllText(Path.Combine(fuu.Folder, "Fuu", "firmwares", "2.1.0.hex")));
                    // The saved project has to be listed and flashable from the command line as
                    // well.
                    Assert.Contains("mine", fuu.Run("-l"));
                    Assert.Contains("The product has been successfully flashed.", fuu.Run("-o", "mine"));

                    // With the product folder removed, the server has no firmware to list for
                    // reader-rl78.
                    Directory.Delete(Path.Combine(served, "reader-rl78"), true);
                    using (Window window = new Window(fuu))
                    {
                        window.NewProject("other");
                        window.WaitFor("Error, no firmwares were found!");
                    }

                    // an error page, then JSON that is no list of firmwares: only the request fails
                    Directory.CreateDirectory(Path.Combine(served, "replies"));
                    File.WriteAllText(Path.Combine(served, "replies", "error.html"), "<html><body>Internal error</body></html>");
                    File.WriteAllText(Path.Combine(served, "replies", "numbers.json"), "[1, 2]");
                    foreach (string reply in new[] { "error.html", "numbers.json" })
                    {
                        // The settings are rewritten before each new Window, so each run reads its
                        // own URL.
                        fuu.File(Path.Combine("Fuu", "settings.ini"), "FirmwaresUrl=http://127.0.0.1:" + port + "/files/replies/" + reply + "?q=\n");
                        using (Window window = new Window(fuu))
                        {
                            window.NewProject("other");
                            window.WaitFor("Error while parsing JSON");
                            FuuProcess.Answer("Error", "Return");
                            window.WaitFor("Error, no firmwares were found!");
                        }
                    }
                }
                finally
                {
                    // Kills the server in finally, so a failing assert does not leave it running.
                    if (server != null)
                        server.Kill();
                }
            }
        }

        [Fact]
        public void UsbDeviceIsChosenInADialog()
        {
            using (FuuProcess fuu = new FuuProcess())
            {
                // Two readers are on the bench, so the dialog has two entries.
                fuu.Bench("pcsc | VeldaNix Prox 0 | 1A2B3C4D", "pcsc | VeldaNix Prox 1 | 5E6F7081");
                CommandLineTests.SaveProject(fuu, "usb", "product=\"reader-usb\" method=\"atmel_dfu\" firmware=\"" + fuu.File("fw.hex", ":00000001FF") + "\"");
                using (Window window = new Window(fuu, "-vtrace"))
                {
                    window.Flash();
                    // Escape cancels the dialog, so the flash ends with no device.
                    FuuProcess.Answer("Select a product", "Escape");
                    window.WaitFor("Unable to flash the product.");
                    Assert.Contains("No device selected", window.Output);

                    window.Flash();
                    // Down then Return picks the second entry, whose serial is 5E6F7081.
                    FuuProcess.Answer("Select a product", "Down Return");
                    window.WaitFor("The product has been successfully flashed.");
                    // \s+ lets the two messages be split across lines.
                    Assert.Matches(@"Serial number is 5E6F7081\s+Trying to put this reader in DFU mode", window.Output);
                }
            }
        }
    }
}
