using System;
using System.Collections.Generic;
using System.Linq;
using VeldaNix.Bluetooth;
using VeldaNix.Bluetooth.BLE;
using VeldaNix.Flashers.Fuu.SocketD600;
using VeldaNix.LibCs;

namespace VeldaNix.Flashers.Fuu
{
    /// <summary>
    /// Flashes a D600 over BLE by replaying the erase and write-page commands of a combined file.
    /// The BGM part is always sent before the RL78 part.
    /// </summary>
    public class FuuLib_SocketD600 : FuuLib
    {
        // OTA SERVICE AND CHARACTERISTICS
        public const string OtaServiceUuid = "D7B82F8E-7D95-4143-8D97-B57FC21B025B";
        public const string OtaInUuid = "AC38BCCD-D1D6-4DF6-AE84-AE6A951F9971";
        public const string OtaOutUuid = "9110BC7E-124B-4D93-B29B-BC7BF74AE964";

        // OTA command
        private const byte FLASH_SPI_GET_LAST_ADDR = 0;
        private const byte FLASH_SPI_READ_ID = 1;
        private const byte FLASH_SPI_ERASE_SECTOR = 2;
        private const byte FLASH_SPI_WRITE_PAGE = 3;
        private const byte FLASH_SPI_READ_PAGE = 4;
        private const byte FLASH_SPI_CHECK = 5;
        private const byte FLASH_SPI_EMPTY_PAGE = 6;
        private const byte FLASH_SPI_READ_STATISTICS = 7;
        private const byte FLASH_SPI_GET_MTU = 8;
        private const byte FLASH_SPI_PLAY_SEQUENCE = 9;

        // OTA flash addresses
        private const UInt32 FIRMWARE_HEADER_BASE_ADDRESS_RESCUE = 0x00000000;
        private const UInt32 FIRMWARE_HEADER_BASE_ADDRESS_PENDING = 0x00001000;
        private const UInt32 FIRMWARE_HEADER_BASE_ADDRESS_RUNNING = 0x00002000;

        /// <summary>
        /// The value is sent as one byte in the erase command, so the numbers must stay as they
        /// are.
        /// </summary>
        private enum AdressingMode { SubSector64k = 0, SubSector32k = 1, SubSector4k = 2 };
        private enum FirmwareChip { RL78, BGM };
        private enum FirmwareState { Rescue, Pending, Running};

        /// <summary>
        /// Used when the MTU query fails. SendCommand then writes at most 93 bytes (96 - 3) per
        /// chunk.
        /// </summary>
        private const Int32 DefaultMtu = 96;
        private const bool MustBeBonded = false;

        private Adapter bleAdapter;
        private Device bleDevice;
        private CBVerbose cbVerbose;
        private CBProgress cbProgress;

        // the bluetooth adress of the D600 to update
        private BluetoothAddress bleDeviceAddress;
        // the combined file to use to update the D600
        private string d600FirmwareFilename;

        /// <summary>
        /// Volatile because BleDisconnectCallback clears it from the BLE stack's callback.
        /// SendCommand checks it before every chunk.
        /// </summary>
        private volatile bool Connected = false;
        /// <summary>
        /// Volatile because Cancel may run on another thread while Flash runs. It is only polled
        /// between steps, so a command already being written still finishes.
        /// </summary>
        private volatile bool Cancelled = false;

        private CombinedFileInterpreter combinedFileInterpreter;

        protected int CurrentMtu = DefaultMtu;
        private string LastError = "";

        /// <summary>
        /// The delegate to call when we receive a progress bar value (percent) during the flash
        /// </summary>
        /// <param name="percent"></param>
        public delegate void ProgressBarCallback(int percent);

        /// <summary>
        /// Create a new (FuuLib_D600) flasher object
        /// </summary>
        /// <param name="bleAdapter"></param>
        /// <param name="bleDeviceAddress"></param>
        /// <param name="d600FirmwareFilename"></param>
        public FuuLib_SocketD600(Adapter bleAdapter, BluetoothAddress bleDeviceAddress, string d600FirmwareFilename)
        {
            this.bleAdapter = bleAdapter;
            this.bleDeviceAddress = bleDeviceAddress;
            this.d600FirmwareFilename = d600FirmwareFilename;

            // initialize, setup various things
            if (this.d600FirmwareFilename != null)
            {
                CreateCombinedFileInterpreter(this.d600FirmwareFilename);
            }
        }

        /// <summary>
        /// Only raises the flag and always returns true. The flash stops at its next Cancelled
        /// check, not at once.
        /// </summary>
        public override bool Cancel()
        {
            Cancelled = true;
            return true;
        }

        /// <summary>
        /// Returns true when the flash completes, including when nothing needed flashing. Returns
        /// false on error or cancel. Every exit path calls bleDevice.Disconnect.
        /// </summary>
        public override bool Flash()
        {
            // here we can reset the cancel flag!
            Cancelled = false;

            cbInformation.Invoke("Opening a connection to the D600 " + bleDeviceAddress);
            if (!Connect())
            {
                cbInformation.Invoke("Can't connect to the device");
                goto ErrorExit;
            }

            // at this point the D600 is connected, we can keep the connection open during the whole flash
            Connected = true;

            // Connected must be true by here, because GetD600Mtu, ReadPage and SendCommand fail
            // whenever it is false.
            if (Cancelled)
            {
                goto CancelExit;
            }

            // is the OTA feature present?
            if (!bleDevice.HasGattService(OtaServiceUuid)
                || !bleDevice.HasGattCharacteristic(OtaServiceUuid, OtaInUuid)
                || !bleDevice.HasGattCharacteristic(OtaServiceUuid, OtaOutUuid))
            {
                cbInformation.Invoke("The device doesn't support OTA flash");
                goto ErrorExit;
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            // set the notifications
            if (!WatchOtaIn())
            {
                cbInformation.Invoke("Error while setting indications on the OTA_IN characteristic");
                goto ErrorExit;
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            // guess MTU
            if (!GetD600Mtu())
            {
                cbInformation.Invoke("Error while reading the MTU");
                goto ErrorExit;
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            Logger.Trace("Processing the combined file");
            // The file is parsed only after connecting and querying the MTU. A bad file therefore
            // still costs a connection.
            if (!combinedFileInterpreter.ProcessFile())
            {
                cbInformation.Invoke("The file is invalid: " + combinedFileInterpreter.LastError);
                goto ErrorExit;
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            Logger.Trace("Verifying if BGM Recue header is empty");

            // Filled even when the read fails, but in that case the flash jumps to ErrorExit
            // before using it.
            bool bgmRescueIsEmpty;
            // we check here if the D600 BGM rescue is empty
            if (!IsD600BgmRescueEmpty(out bgmRescueIsEmpty))
            {
                cbInformation.Invoke("An error has occured (" + LastError + " in IsD600BgmRescueEmpty), please try again.");
                goto ErrorExit;
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            Logger.Trace("Reading D600 header");

            // get headers - we need them later on...
            byte[] headers = GetD600Headers(FirmwareState.Pending);
            if (headers == null)
            {
                cbInformation.Invoke("An error has occured (" + LastError + " in GetD600Headers), please try again.");
                goto ErrorExit;
            }

            // Header of the pending area at 0x1000. Each part is compared with the file's header
            // to skip parts that are already up to date.
            FLASH_HEADER flashHeaderFromD600 = new FLASH_HEADER(headers);

            // this flag will be set if any flash part has been updated
            // logically it should have the same value as combinedFileInterpreter.HasRL78Firmware OR combinedFileInterpreter.HasBGMFirmware
            bool somethingHasHopefullyBeenFlashed = false;

            // first step is to check if the file has a BGM part.
            // This BGM part MUST be flashed before the RL78 because updating the BGM firmware will set the other parts of
            // the firmware (the RL78 firmware) to invalid.

            if (Cancelled)
            {
                goto CancelExit;
            }

            if (combinedFileInterpreter.HasBGMFirmware)
            {
                cbVerbose.Invoke("- The file contains a BGM firmware.");

                // skip the BGM part if the D600 doesn't have the BGM Rescue part, or if its BGM firmware is already up to date
                if (bgmRescueIsEmpty)
                {
                    // BGM is skipped when the D600's rescue header has an all-zero or all-0xFF BGM
                    // half.
                    cbVerbose.Invoke("- The D600 doesn't have a BGM Rescue firmware, skipping the update.");
                }
                else if (combinedFileInterpreter.flashHeader.IsEqualTo(flashHeaderFromD600, FLASH_HEADER.HeaderPart.BGM))
                {
                    cbVerbose.Invoke("- The firmware of the BGM in the D600 is already up-to-date.");
                }
                else
                {
                    cbInformation.Invoke("Flashing the BGM part of the D600...");

                    if (!Update(combinedFileInterpreter, FirmwareState.Pending, FirmwareChip.BGM, UpdateProgressBar))
                    {
                        // Update returns false on cancel without setting LastError, so Cancelled
                        // tells a cancel apart from a real error.
                        if (Cancelled)
                        {
                            goto CancelExit;
                        }

                        cbInformation.Invoke("An error has occured while flashing the BGM part of the D600: " + LastError);
                        goto ErrorExit;
                    }

                    cbVerbose.Invoke("- The BGM firmware has been successfully transmitted.");
                    somethingHasHopefullyBeenFlashed = true;
                }

            }
            else
            {
                cbVerbose.Invoke("- The file doesn't contains a BGM firmware.");
            }

            if (Cancelled)
            {
                goto CancelExit;
            }

            // now do the same for the RL78 (well.. if the file contains a RL78 firmware)
            if (combinedFileInterpreter.HasRL78Firmware)
            {
                // Runs after the BGM step, so the RL78 part is written after any BGM update. This
                // matters because a BGM update marks the RL78 firmware invalid.
                cbVerbose.Invoke("- The file contains a RL78 firmware.");

                if (combinedFileInterpreter.flashHeader.IsEqualTo(flashHeaderFromD600, FLASH_HEADER.HeaderPart.RL78))
                {
                    cbVerbose.Invoke("- The firmware of the RL78 in the D600 is already up-to-date.");
                    // Skips only the RL78 step. A BGM flash done above still counts through
                    // somethingHasHopefullyBeenFlashed.
                    goto EndFlash;
                }

                cbInformation.Invoke("Flashing the RL78 part of the D600...");

                if (!Update(combinedFileInterpreter, FirmwareState.Pending, FirmwareChip.RL78, UpdateProgressBar))
                {
                    if (Cancelled)
                    {
                        goto CancelExit;
                    }

                    cbInformation.Invoke("An error has occured while flashing the RL78 part of the D600: " + LastError);
                    goto ErrorExit;
                }

                cbVerbose.Invoke("- The RL78 firmware has been successfully transmitted.");
                somethingHasHopefullyBeenFlashed = true;
            }
            else
            {
                cbVerbose.Invoke("- The file doesn't contains a RL78 firmware.");
            }

            EndFlash:

            // whatever was our result (complete file with RL78 and BGM, partial file  with RL78 or BGM only)
            // let's check if our firmware was flashable

            if (!somethingHasHopefullyBeenFlashed)
            {
                // we haven't flashed anything
                flashWasNotRequired = true;
                // Flash still returns true here; callers learn that nothing was sent from
                // flashWasNotRequired.
                cbInformation.Invoke("(nothing to do, nothing done!)");
            }
            else
            {
                flashWasNotRequired = false;
            }

            // the flash is complete it seems, let's close the connection
            Connected = false;

            bleDevice.Disconnect();
            return true;

            ErrorExit:
            {
                cbVerbose.Invoke("An error has occurred, closing the BLE connection\n");
                Connected = false;
                bleDevice.Disconnect();
                return false;
            }

            CancelExit:
            {
                // we'll fall here in case there is a cancel request from the user
                cbInformation.Invoke("Flash cancelled by the user!");
                Connected = false;
                bleDevice.Disconnect();                
                return false;
            }
        }

        private void UpdateProgressBar(int percent)
        {
            // The callback receives the percentage as text, for example "13".
            cbProgress.Invoke(percent.ToString());
        }

        public override void SetCallbacks(FuuLib.CBInformation cbInformation, FuuLib.CBVerbose cbVerbose, FuuLib.CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            this.cbVerbose = cbVerbose;
            this.cbProgress = cbProgress;
        }

        private void CreateCombinedFileInterpreter(String filename)
        {
            combinedFileInterpreter = new CombinedFileInterpreter(filename, new CommandsInterpreter());
        }

        private void BleDisconnectCallback(Device device)
        {
            // Runs on the BLE stack's callback. Any SendCommand in progress stops before its next
            // chunk.
            Connected = false;
            Logger.Trace("We've been disconnected");
        }

        private void BleNotificationCallback(Device device, BluetoothUuid uuid, byte[] value)
        {
            // Only logs. Responses are fetched by explicitly reading OTA_OUT after each write.
            Logger.Trace("We've been notified");
        }

        /// <summary>
        /// Connect to the D600 bluetooth device
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            // create the ble device
            bleDevice = bleAdapter.CreateDevice(bleDeviceAddress);

            // now connect to it
            return bleDevice.Connect(MustBeBonded, BleDisconnectCallback, BleNotificationCallback);
        }

        private bool WriteOtaIn(byte[] data)
        {
            BluetoothUuid uuid = new BluetoothUuid(OtaInUuid);
            return bleDevice.WriteCharacteristic(uuid, data);
        }

        private byte[] ReadOtaOut()
        {
            BluetoothUuid uuid = new BluetoothUuid(OtaOutUuid);
            return bleDevice.ReadCharacteristic(uuid);
        }

        private bool WatchOtaIn()
        {
            BluetoothUuid uuid = new BluetoothUuid(OtaInUuid);
            return bleDevice.EnableCharacteristicEvents(uuid);
        }

        private bool GetD600Mtu()
        {
            // Fails only when disconnected. Write or read failures fall back to DefaultMtu and
            // still count as success.
            if (!Connected)
            {
                Logger.Debug("Read: Not connected");
                return false;
            }

            // Layout: opcode, three zero bytes, then the CRC16 in bytes 4 and 5.
            byte[] command = new byte[6];
            command[0] = FLASH_SPI_GET_MTU;
            command[1] = 0;
            command[2] = 0;
            command[3] = 0;
            command = AddCrc16ToCommand(command);

            if (!WriteOtaIn(command))
            {
                CurrentMtu = DefaultMtu;
                Logger.Debug(string.Format("Write command failed, using default MTU ({0})", CurrentMtu));
                return true;
            }

            byte[] mtuArray = ReadOtaOut();
            if (mtuArray == null)
            {
                CurrentMtu = DefaultMtu;
                Logger.Debug(string.Format("Read command failed, using default MTU ({0})", CurrentMtu));
                return true;
            }

            Logger.Debug("Got MTU " + BinConvert.ToHex(mtuArray));
            // Big-endian value from the first two response bytes, for example 0x00 0xF7 gives 247.
            CurrentMtu = (mtuArray[0] << 8) | mtuArray[1];
            Logger.Debug(string.Format("MTU set to {0}", CurrentMtu));

            return true;
        }

        /// <summary>
        /// Read a "page" of data that begins at address, which number of bytes is equal to bytesToRead
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bytesToRead"></param>
        /// <returns></returns>
        private byte[] ReadPage(UInt32 address, UInt32 bytesToRead = 64)
        {
            // Returns the raw response without checking its length. Returns null with LastError
            // set when the write or the read fails.
            if (!Connected)
            {
                Logger.Debug("Read: Not connected");
                return null;
            }

            // Layout: opcode, 24-bit big-endian address (bits above 23 are dropped), 16-bit
            // big-endian length, then the CRC16. The whole 8 bytes go in a single write, bypassing
            // SendCommand.
            byte[] command = new byte[8];

            command[0] = FLASH_SPI_READ_PAGE;
            command[1] = (byte)((address >> 16) & 0xFF);
            command[2] = (byte)((address >> 8) & 0xFF);
            command[3] = (byte)(address & 0xFF);
            command[4] = (byte)((bytesToRead >> 8) & 0xFF);
            command[5] = (byte)(bytesToRead & 0xFF);
            command = AddCrc16ToCommand(command);

            // write command
            if (!WriteOtaIn(command))
            {
                LastError = "Error while writing the command";
                return null;
            }

            // read returns
            byte[] returns = ReadOtaOut();
            // The response is read synchronously from OTA_OUT, not taken from a notification.
            if (returns == null)
            {
                LastError = "Error while reading the response";
                return null;
            }

            return returns;
        }

        private byte[] GetD600Headers(FirmwareState firmwareState)
        {
            // All three FirmwareState values are mapped, so the 0 default applies only to an
            // undefined enum value.
            UInt32 headerAddress = 0x00000000;

            switch (firmwareState)
            {
                case FirmwareState.Pending:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_PENDING;
                    break;
                case FirmwareState.Rescue:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_RESCUE;
                    break;
                case FirmwareState.Running:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_RUNNING;
                    break;
            }

            // 66 bytes is the full FLASH_HEADER: two 33-byte halves (8+4+4+16+1).
            return ReadPage(headerAddress, 66);
        }

        /// <summary>
        /// The return value reports whether the header could be read, not whether the part is
        /// empty. On a read failure the out value stays true.
        /// </summary>
        private bool IsD600BgmRescueEmpty(out bool bgmRescueIsEmpty)
        {
            // if true then the BGM part is empty
            bgmRescueIsEmpty = true;

            byte[] headerContent = GetD600Headers(FirmwareState.Rescue);
            if (headerContent == null)
            {
                return false;
            }

            FLASH_HEADER d600BgmRescueHeader = new FLASH_HEADER(headerContent);
            bgmRescueIsEmpty = d600BgmRescueHeader.IsEmptyPart(FLASH_HEADER.HeaderPart.BGM);

            return true;
        }

        /// <summary>
        /// Send a command to the device, we will split it in blocks if its length is not compliant with the negociated MTU
        /// The command buffer should have its CRC updated before
        /// </summary>
        /// <param name="command">The command to send to D600, the CRC16 of command must be updated</param>
        /// <returns></returns>
        private bool SendCommand(byte[] command)
        {
            // Each chunk is MTU - 3 bytes, leaving room for the 3-byte ATT write header. A
            // 262-byte write-page command at MTU 96 goes out as 93 + 93 + 76 bytes. The CRC covers
            // the whole command, not each chunk.
            Int32 maxPayloadSize = CurrentMtu - 3;
            Int32 bytesToSend = command.Length;
            Int32 offset = 0;
            Int32 count = 0;

            Logger.Debug(string.Format("Writing, total={0}B (MTU={1})", command.Length, CurrentMtu));

            while (bytesToSend > 0)
            {
                if (!Connected)
                {
                    Logger.Debug("Write: not connected");
                    return false;
                }

                // the length of the payload
                if (bytesToSend > maxPayloadSize)
                {
                    count = maxPayloadSize;
                }
                else
                {
                    count = bytesToSend;
                }

                // create the byte array that will be sent to the D600
                byte[] payload = new byte[count];
                Array.Copy(command, offset, payload, 0, count);
                Logger.Debug(string.Format("Write: {0}B (MTU={1})", payload.Length, CurrentMtu));

                if (!WriteOtaIn(payload))
                {
                    return false;
                }

                offset += count;
                bytesToSend -= count;
            }

            Logger.Debug("Write: OK");
            return true;
        }

        

        /// <summary>
        /// Calculate the CRC16 of the command and return the command with the appended CRC16
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private static byte[] AddCrc16ToCommand(byte[] command)
        {
            // Overwrites the last two bytes in place and returns the same array. The CRC covers
            // every byte before them, starts at 0 and is stored high byte first. The array needs
            // at least 2 bytes.
            int commandLength = command.Length;
            ushort crc16 = 0;

            for (int i = 0; i < (commandLength - 2); i++)
            {
                crc16 = CRC16.update_crc_kermit(crc16, command[i]);
            }

            // update command with CRC
            command[command.Length - 2] = (byte)((crc16 >> 8) & 0xFF);
            command[command.Length - 1] = (byte)(crc16 & 0xFF);

            return command;
        }

        private byte[] GetEraseSectorCommand(UInt32 address, AdressingMode addressingMode)
        {
            // Layout: opcode, 24-bit big-endian address, addressing mode, two CRC bytes. This is
            // the same 7-byte form the file's erase commands use.
            byte[] command = new byte[7]
            {
                FLASH_SPI_ERASE_SECTOR,
                (byte)((address >> 16) & 0xFF),
                (byte)((address >> 8) & 0xFF),
                (byte)(address & 0xFF),
                (byte)addressingMode,
                0x00,
                0x00
            };

            return AddCrc16ToCommand(command);
        }

        private byte[] GetWritePageCommand(UInt32 address, byte[] data)
        {
            // Layout: opcode, 24-bit address, data, 2 CRC bytes. A 66-byte header gives 72 bytes;
            // a file page of 256 data bytes gives 262.
            byte[] command = new byte[data.Length + 6];

            command[0] = FLASH_SPI_WRITE_PAGE;
            command[1] = (byte)((address >> 16) & 0xFF);
            command[2] = (byte)((address >> 8) & 0xFF);
            command[3] = (byte)(address & 0xFF);
            data.CopyTo(command, 4);
            command = AddCrc16ToCommand(command);

            return command;
        }

        /// <summary>
        /// Sequence per chip: read the current header, keep only its CRC64 fields with this chip's
        /// CRC64 taken from the file, erase the 4k header sector and write that temporary header,
        /// send every firmware command, then erase again and write the file's full header. If the
        /// process stops before the last step, the header at that address holds only the CRC
        /// fields, with sizes, info and auto flags zeroed.
        /// </summary>
        private bool Update(CombinedFileInterpreter combinedFileInterpreter, FirmwareState firmwareState, FirmwareChip firmwareChip, ProgressBarCallback progressBarCallback)
        {
            LastError = "";

            List<Command> commands;

            if (firmwareChip.Equals(FirmwareChip.RL78))
            {
                commands = combinedFileInterpreter.RL78Commands;
            }
            else
            {
                commands = combinedFileInterpreter.BGMCommands;
            }

            // An empty command list counts as a failure, not as nothing to do.
            if (commands == null || commands.Count == 0)
            {
                LastError = "There's no command to send";
                return false;
            }

            UInt32 headerAddress = 0x00000000;

            switch (firmwareState)
            {
                case FirmwareState.Rescue:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_RESCUE;
                    break;
                case FirmwareState.Pending:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_PENDING;
                    break;
                case FirmwareState.Running:
                    headerAddress = FIRMWARE_HEADER_BASE_ADDRESS_RUNNING;
                    break;
            }

            // Read again on every call, so the RL78 update sees the header as the BGM update left
            // it.
            byte[] currentHeaderContent = GetD600Headers(firmwareState);
            if (currentHeaderContent == null)
            {
                LastError = "Error, can't get the D600 headers";
                return false;
            }

            if (Cancelled)
            {
                return false;
            }

            FLASH_HEADER currentHeader = new FLASH_HEADER(currentHeaderContent);

            // update the CRC64 part of the global header to the CRC64 of chip's part in the combined file
            if (firmwareChip.Equals(FirmwareChip.RL78))
            {
                // Copies into the existing array held by the dictionary, so currentHeader changes
                // in place.
                combinedFileInterpreter.flashHeader.headerContent["RL78_crc64"].CopyTo(currentHeader.headerContent["RL78_crc64"], 0);
            }
            else
            {
                combinedFileInterpreter.flashHeader.headerContent["BGM_crc64"].CopyTo(currentHeader.headerContent["BGM_crc64"], 0);
            }
            
            // keep the CRC64, empty all other fields
            currentHeader.EmptyNonCrcFields();

            // All non-CRC fields are now zero-filled arrays of their original sizes, so the result
            // is still 66 bytes.
            byte[] commandHeader = currentHeader.FromStructureToByteArray();

            // erase the 4k sector containing the header
            byte[] commandEraseFirstSector = GetEraseSectorCommand(headerAddress, AdressingMode.SubSector4k);
            // The header sector is erased as a 4k sub-sector, so anything else in that sector is
            // lost as well.
            if (!SendCommand(commandEraseFirstSector))
            {
                LastError = "Error while sending the erase command";
                return false;
            }

            if (Cancelled)
            {
                return false;
            }

            // write the new header to D600
            byte[] commandWritePage = GetWritePageCommand(headerAddress, commandHeader);
            if (!SendCommand(commandWritePage))
            {
                LastError = "Error while sending the new headers";
                return false;
            }

            if (Cancelled)
            {
                return false;
            }

            // now send the new firmware
            int commandCount = commands.Count;
            // Progress is reported every 13 commands and after the last one. With 100 commands it
            // reports 13, 26, ..., 91, then 100.
            int commandsSinceProgress = 0;
            int commandIndex = 0;
            foreach (Command c in commands)
            {
                // The payload is the command as stored in the file, with its own CRC. It is sent
                // unchanged.
                if (!SendCommand(c.Payload))
                {
                    LastError = "Error while sending the new firmware";
                    return false;
                }

                commandsSinceProgress++;

                // the progress bar gets updated every 13 commands, and after the last one
                if (commandsSinceProgress == 13 || commandIndex + 1 == commandCount)
                {
                    // update the progress bar
                    int progressBarValue = (int)Math.Round((float)(commandIndex + 1) / commandCount * 100, 0);
                    // Rounded (commandIndex + 1) / commandCount. For example, 13 of 40 commands
                    // gives 32.5, which rounds to 32.
                    progressBarCallback(progressBarValue);
                    commandsSinceProgress = 0;
                }
                commandIndex++;

                // Cancelling here leaves the firmware partly written and the temporary header in
                // place.
                if (Cancelled)
                {
                    return false;
                }
            }

            // HERE, we perform the last step: write the headers again, but this time we update (replace) the temporary headers by the one included in the combined file
            byte[] headerAfterFlash = combinedFileInterpreter.flashHeader.FromStructureToByteArray();

            // erase the header again
            if (!SendCommand(commandEraseFirstSector))
            {
                LastError = "Error while sending the erase command before updating the headers in the final step";
                return false;
            }

            if (Cancelled)
            {
                return false;
            }

            // write the headers
            byte[] commandWritePageAfterFlash = GetWritePageCommand(headerAddress, headerAfterFlash);
            // The erase above reuses commandEraseFirstSector, whose CRC is already set. This write
            // replaces the temporary header with the file's full 66-byte header.
            if (!SendCommand(commandWritePageAfterFlash))
            {
                LastError = "Error while sending the new headers in the final step";
                return false;
            }

            if (Cancelled)
            {
                return false;
            }

            return true;
        }
    }
}
