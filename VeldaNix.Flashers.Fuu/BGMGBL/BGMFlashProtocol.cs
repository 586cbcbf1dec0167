/*
 * Flashes a firmware image to a BGM module over Telnet. BGMTelnetUtils wraps a telnet session:
 * Connect pings the host, opens port 23 and waits for the password prompt, and AuthenticateUser
 * answers that prompt. Commands go out as lines, and their replies are read from a queue that the
 * receive event fills. BGMFlashProtocol.flashcore reads the whole file, then drives the session
 * through a fixed sequence of flash_bgm commands: begin, start address, hex-encoded data chunks of
 * at most 48 bytes, end, then reset. Each step must get its expected reply within its timeout, or
 * the connection is closed and false is returned.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace VeldaNix.Flashers.Fuu.BGMGBL
{
    /// <summary>
    /// Session state belongs to the instance: Connect must succeed before AuthenticateUser, which
    /// proceeds only while wait_password is set. The command methods return false or null once the
    /// connection is gone.
    /// </summary>
    public class BGMTelnetUtils
    {
        private string                      address;
        /// <summary>
        /// Set by Connect once the password prompt has arrived, and set again after a denied
        /// password; AuthenticateUser sends nothing while it is false.
        /// </summary>
        private bool                        wait_password;
        private LibCs.Net.Telnet.TelnetWrapper    telnet;
        /// <summary>
        /// Received text in arrival order. OnDataAvailable appends to it and WaitResponse removes
        /// from the front, both under a lock on this list. Text left after a matched prompt stays
        /// here for the next wait.
        /// </summary>
        private List<string>                telnet_data = new List<string>();

        public BGMTelnetUtils(string address)
        {
            this.address = address;

            telnet = new LibCs.Net.Telnet.TelnetWrapper();
            telnet.Disconnected += new LibCs.Net.Telnet.DisconnectedEventHandler(this.OnDisconnect);
            telnet.DataAvailable += new LibCs.Net.Telnet.DataAvailableEventHandler(this.OnDataAvailable);
        }

        public bool AuthenticationRequired()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when the shell prompt arrives within 3 s of sending the password; a
        /// timeout, a disconnect or any other reply gives false.
        /// </summary>
        public bool AuthenticateUser(string PinOrPassword)
        {
            if (!wait_password)
            {
                LibCs.Logger.Debug("Login:invalid state");
                return false;
            }

            LibCs.Logger.Debug("Sending password");
            telnet.SendLine(PinOrPassword + "\n");
            // A denied password brings the "Password? " prompt back, an accepted one the shell's "> ".
            string result = WaitResponse("Password? ", "> ", 3000);
            if (result == null)
            {
                LibCs.Logger.Debug("No response after password");
                return false;
            }

            // Checked before the password prompt, so a reply holding both counts as accepted.
            if (result.Contains("> "))
            {
                LibCs.Logger.Debug("Password is OK");
                return true;
            }

            if (result.Contains("Password? "))
            {
                LibCs.Logger.Debug("Password denied");
                wait_password = true;
                return false;
            }

            LibCs.Logger.Debug("Login failed");
            return false;
        }

        public bool SupportsSoftReset()
        {
            return true;
        }

        public bool SoftReset()
        {
            return SendCommand("reset");
        }

        /// <summary>
        /// Always an empty dictionary; nothing is queried from the device.
        /// </summary>
        public Dictionary<string, string> GetSerialNumber()
        {
            return new Dictionary<string, string>();
        }

        /* --- PRIVATE METHODS --- */

        private void OnDisconnect(object sender, EventArgs e)
        {
            LibCs.Logger.Debug("   [disconnected]");
        }

        /// <summary>
        /// The lock keeps this append from interleaving with WaitResponse draining the list.
        /// </summary>
        private void OnDataAvailable(object sender, LibCs.Net.Telnet.DataAvailableEventArgs e)
        {
            LibCs.Logger.Debug("   [receiving]");
            string data = e.Data;
            LibCs.Logger.Debug(data);
            lock (telnet_data)
                telnet_data.Add(data);
        }

        /// <summary>
        /// Up to three attempts of 250 ms each, so an unreachable host fails in about 0.75 s before
        /// any telnet connection is tried. An address that can't be resolved fails at once.
        /// </summary>
        private bool Ping()
        {
            LibCs.Logger.Debug("Ping " + this.address);
            System.Net.NetworkInformation.PingReply reply = null;
            using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
            {
                // A non-success status just moves on to the next try, and the loop stops at the
                // first success.
                for (int i = 0; i != 3; ++i)
                {
                    try
                    {
                        reply = ping.Send(address, 250);
                    }
                    catch (Exception e)
                    {
                        LibCs.Logger.Debug(e.Message);
                        return false;
                    }
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        LibCs.Logger.Debug("Ping OK!");
                        return true;
                    }
                }
            }
            if (reply != null)
                LibCs.Logger.Debug("Ping KO: " + reply.Status.ToString());
            else
                LibCs.Logger.Debug("Ping KO");

            return false;
        }

        /// <summary>
        /// Returns true only after the host answers a ping, the telnet connection is open and
        /// "Password? " arrives within 3 s. On success wait_password is set, so AuthenticateUser
        /// may run.
        /// </summary>
        public bool Connect()
        {
            if (!this.Ping())
                return false;

            telnet.TerminalType = "NETWORK-VIRTUAL-TERMINAL";
            telnet.Hostname = this.address;
            telnet.Port = 23;

            LibCs.Logger.Debug("Telnet " + this.address);
            try
            {
                telnet.Connect();
            } catch (Exception e)
            {
                LibCs.Logger.Debug(e.Message);
                return false;
            }

            if (!telnet.Connected)
            {
                LibCs.Logger.Debug("Connexion failed");
                return false;
            }

            LibCs.Logger.Debug("Connected!");
            // Receiving starts before the prompt is awaited, and the wait reads only what
            // OnDataAvailable has queued.
            telnet.StartReceiving();

            if (null == WaitResponse("Password? ", 3000))
            {
                LibCs.Logger.Debug("No password prompt after connect");
                // The connection is closed here, so a later Disconnect finds it not connected and
                // does nothing.
                telnet.Close();
                return false;
            }

            wait_password = true;
            return true;
        }

        /// <summary>
        /// Does nothing when there is no open connection. Otherwise it sends exit, waits up to 250
        /// ms for any newline, then disconnects. Exceptions are logged and swallowed, so callers
        /// never see a failure.
        /// </summary>
        public void Disconnect()
        {
            if (null == telnet)
                return;
            if (!telnet.Connected)
                return;

            LibCs.Logger.Debug("Exit...");
            try
            {
                telnet.SendLine("exit\n");
                WaitResponse("\n", 250);
                LibCs.Logger.Debug("Deconnexion...");
                telnet.Disconnect();
                LibCs.Logger.Debug("Deconnecte!");
            }
            catch (Exception e)
            {
                LibCs.Logger.Debug(e.Message);
            }
        }

        /// <summary>
        /// Returns false only when not connected or when sending throws. An echoed line is
        /// expected; if no newline comes within 1.5 s, that is only logged and the result is still
        /// true.
        /// </summary>
        public bool SendCommand(string command)
        {
            if (!telnet.Connected)
                return false;

            try
            {
                LibCs.Logger.Debug("<< " + command);
                telnet.SendLine(command + "\n");
                if (null == WaitResponse("\n", 1500))
                    LibCs.Logger.Debug("   [pas d'echo?]");
            }
            catch (Exception e)
            {
                LibCs.Logger.Debug(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Concatenates queued chunks until the text so far contains either prompt, so a prompt
        /// split across chunks is still found. Example: chunks "Pass" then "word? " match
        /// "Password? " after the second chunk, and the whole "Password? " is returned. Returns
        /// null when WaitReceive returns false for timeout_ms or when the connection drops. The
        /// timeout applies to each wait for new data, not to the whole call. With both prompts null
        /// there is no timeout exit, and the loop runs until disconnect.
        /// </summary>
        private string WaitResponse(string prompt1, string prompt2, int timeout_ms)
        {
            string s = null;

            while (telnet.Connected)
            {
                lock (telnet_data)
                {
                    while (telnet_data.Count > 0)
                    {
                        if (s == null)
                            s = "";
                        s += telnet_data[0];
                        telnet_data.RemoveAt(0);
                        if (prompt1 != null && s.Contains(prompt1))
                        {
                            LibCs.Logger.Debug(">> " + s);
                            return s;
                        }
                        if (prompt2 != null && s.Contains(prompt2))
                        {
                            LibCs.Logger.Debug(">> " + s);
                            return s;
                        }
                    }
                }

                if (!telnet.WaitReceive(timeout_ms))
                {
                    if (prompt1 != null || prompt2 != null)
                    {
                        LibCs.Logger.Debug("   [timeout]");
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Single-prompt form of the method above, with the same accumulation, timeout and
        /// disconnect rules. SendCommand and Disconnect pass "\n", so any line ending finishes the
        /// wait.
        /// </summary>
        private string WaitResponse(string prompt, int timeout_ms)
        {
            string s = null;

            while (telnet.Connected)
            {
                lock (telnet_data)
                {
                    while (telnet_data.Count > 0)
                    {
                        if (s == null)
                            s = "";
                        s += telnet_data[0];
                        telnet_data.RemoveAt(0);
                        if (prompt != null && s.Contains(prompt))
                        {
                            LibCs.Logger.Debug(">> " + s);
                            return s;
                        }
                    }
                }

                if (!telnet.WaitReceive(timeout_ms))
                    if (prompt != null)
                    {
                        LibCs.Logger.Debug("   [timeout]");
                        return null;
                    }
            }

            return null;
        }

        /// <summary>
        /// Returns the accumulated reply up to the chunk holding the prompt. It returns null when
        /// not connected, on timeout, on disconnect or when sending throws, and BGMFlashProtocol
        /// treats null as a failed step.
        /// </summary>
        public string SendCommandWaitResponse(string command, string prompt, int timeout_ms)
        {
            if (!telnet.Connected)
                return null;

            try
            {
                LibCs.Logger.Debug("<< " + command);
                telnet.SendLine(command + "\n");
                return WaitResponse(prompt, timeout_ms);
            }
            catch (Exception e)
            {
                LibCs.Logger.Debug(e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// BGM flash over Telnet
    /// </summary>
    public class BGMFlashProtocol
    {
        /// <summary>
        /// Largest number of file bytes per data line; each byte becomes two hex characters, so a
        /// full chunk carries 96.
        /// </summary>
        private const int       MAX_DFU_PACKET = 48;

        private const string    strBGM_OK = "ok";
        private const string    bgmko = "ko";
        private const string    bgm11x = "bgm11x";
        private const string    FLASH_BGM = "flash_bgm";

        private BGMTelnetUtils  telnetComm;

        /// <summary>
        /// Both callbacks are invoked without a null check, so SetVerboseCallback and
        /// SetProgressCallback must be called before flashcore.
        /// </summary>
        private FuuLib.CBVerbose    verbose;
        private FuuLib.CBProgress   progress;

        private string password;

        public BGMFlashProtocol(string address, string password)
        {
            this.password = password;
            telnetComm = new BGMTelnetUtils(address);
        }

        public void SetVerboseCallback(FuuLib.CBVerbose cb)
        {
            verbose = cb;
        }

        public void SetProgressCallback(FuuLib.CBProgress cb)
        {
            progress = cb;
        }

        private bool beginFlash()
        {
            string    sendcmd;

            // Each step is one line made of flash_bgm and a marker: < begins, @ sets the address,
            // : carries data and > ends. Every step must be answered with text containing "OK"
            // within 1 s.
            sendcmd = string.Format("{0}<\r\n", FLASH_BGM);
            if (telnetComm.SendCommandWaitResponse(sendcmd, "OK", 1000) == null)
            {
                verbose("Error: Unable to activate BGM flash\n");
                return false;
            }

            return true;
        }

        private bool setAddress(uint address)
        {
            string      sendcmd;

            // The address is written as eight uppercase hex digits, so 0 becomes
            // "flash_bgm@00000000".
            sendcmd = string.Format("{0}@{1}\r\n", FLASH_BGM, address.ToString("X8"));
            if (telnetComm.SendCommandWaitResponse(sendcmd, "OK", 1000) == null)
            {
                verbose("Error: Unable to send start address\n");
                return false;
            }

            return true;
        }

        private bool sendChunk(byte[] dfu_data, int dfu_size)
        {
            int     i;
            string  sendcmd;

            sendcmd = string.Format("{0}:", FLASH_BGM);

            // Example: bytes 0x01, 0xAB, 0xFF give "flash_bgm:01ABFF". Only the first dfu_size
            // bytes are sent, so bytes left in the reused buffer after a short last chunk are
            // ignored.
            for (i = 0; i < dfu_size; i++)
            {
                sendcmd += dfu_data[i].ToString("X2");
            }

            sendcmd += "\r\n";

            if (telnetComm.SendCommandWaitResponse(sendcmd, "OK", 1000) == null)
            {
                verbose("Error: Unable to write data chunk\n");
                return false;
            }

            return true;
        }

        private bool endFlash()
        {
            string sendcmd;

            sendcmd = string.Format("{0}>\r\n", FLASH_BGM);
            if (telnetComm.SendCommandWaitResponse(sendcmd, "OK", 1000) == null)
            {
                verbose("Error: Unable to terminate BGM flash\n");
                return false;
            }

            return true;
        }

        private bool resetDevice()
        {
            const string sendcmd = "reset\r\n";

            // Goes through SendCommand rather than waiting for OK, so it succeeds once the line is
            // sent, even without an echo.
            return telnetComm.SendCommand(sendcmd);
        }

        /// <summary>
        /// Always returns false, so every failure path in flashcore can end with return
        /// closeComm(). Disconnect does nothing if the session never connected.
        /// </summary>
        private bool closeComm()
        {
            verbose("Closing Telnet connection\n");
            telnetComm.Disconnect();
            return false;
        }

        /// <summary>
        /// Returns true only after every step, from reading the file to sending reset, has
        /// succeeded. Each failure is reported through verbose and returns false via closeComm.
        /// </summary>
        public bool flashcore(string gblFilePath)
        {
            byte[] dfu_data = null;
            byte[] dfu_chunk = new byte[MAX_DFU_PACKET];
            int i, dfu_size = 0;
            // Starts at 1 so the percentage never divides by zero when no file is given.
            int total_size = 1;
            int current_pos = 0;
            float percent;

            // A missing or unreadable file ends here, before the device is opened.
            if (gblFilePath != string.Empty)
            {
                try
                {
                    if (File.Exists(gblFilePath))
                    {
                        dfu_data = File.ReadAllBytes(gblFilePath);
                        dfu_size = dfu_data.Length;
                        total_size = dfu_size;
                    }
                    else
                        throw new FileNotFoundException("No such file", gblFilePath);
                }
                catch (Exception e)
                {
                    verbose("Error: can't open the firmware file\n");
                    verbose(e.ToString());
                    return closeComm();
                }
            }

            if (!telnetComm.Connect())
            {
                verbose("Error: Can't open the communication port\n");
                return closeComm();
            }

            if (!telnetComm.AuthenticateUser(password))
            {
                verbose("Error: Can't cauthenticate\n");
                return closeComm();
            }

            verbose("Activating BGM BGL flash through a VeldaNix device...");
            if (!beginFlash())
                return closeComm();

            verbose("Starting BGM flash...");
            // The start address is fixed at 0.
            if (!setAddress(0x00000000))
                return closeComm();

            verbose("Writing BGM firmware...");

            for (current_pos = 0; dfu_size > 0;)
            {

                // Takes 48 bytes while more remain, then the rest: a 100-byte file goes as 48, 48
                // and 4.
                i = dfu_size > MAX_DFU_PACKET ? MAX_DFU_PACKET : dfu_size;

                try
                {
                    Buffer.BlockCopy(dfu_data, current_pos, dfu_chunk, 0, i);
                }
                catch (Exception e)
                {
                    verbose(string.Format("current_pos : {0}, dfu_size : {1}", current_pos, i));
                    verbose("File read failure\n");
                    verbose(e.ToString());
                    return closeComm();
                }

                // Reported before each chunk is sent, so it counts only bytes already sent. For
                // 100 bytes the calls report 0, 48 and 96, truncated to whole percent.
                percent = ((current_pos / (float)total_size) * 100);
                progress(((int)percent).ToString());

                if (!sendChunk(dfu_chunk, i))
                {
                    verbose("Error: Unable to write new BGM firmware\n");
                    return closeComm();
                }

                current_pos += i;
                dfu_size -= i;
            }

            verbose("Firmware transmitted, committing...");
            if (!endFlash())
            {
                verbose("Error: Unable to reset BGM\n");
                return closeComm();
            }

            verbose("Resetting the device...");
            if (!resetDevice())
            {
                verbose("Error: Unable to reset the device\n");
                return closeComm();
            }

            // Any failure inside Disconnect is swallowed and does not change the result.
            telnetComm.Disconnect();

            return true;
        }
    }
}
