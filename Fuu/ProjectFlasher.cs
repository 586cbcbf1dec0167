/*
 * Turns a FlasherProject into a ready FuuLib flasher by switching on the project's flash method
 * and building the matching subclass from the project's CPU, device, firmware and options. For the
 * atmel_dfu method it first prepares the hardware: it ensures that exactly one DFU device is
 * present. If none is, it picks an H-group device automatically or through a dialog, asks that
 * PC/SC reader or RFID scanner to restart in flash mode, and then polls USB for the DFU device.
 * The optional FlashForm given to the constructor decides where messages go: with a form, text
 * goes to the form and failures show message boxes; without one, text goes to the Logger and most
 * message boxes are skipped.
 */
using VeldaNix.Bluetooth;
using VeldaNix.Bluetooth.BLE;
using VeldaNix.Flashers.Fuu;
using VeldaNix.LibCs;
using VeldaNix.LibCs.Windows;
using VeldaNix.LibCs.Windows.WMI;
using VeldaNix.PCSC;
using VeldaNix.RFIDScanner;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Fuu.Classes;
using Fuu.Forms;

namespace Fuu
{
    /// <summary>
    /// Entity in charge of selecting the right FlasherLib to use and to drive the
    /// flashing of a target product
    /// </summary>
    public class ProjectFlasher
    {
        /// <summary>
        /// The two unattended values come from Program's -a choice; the interactive values let
        /// AtmelDfuPrepareDevice open a selection dialog.
        /// </summary>
        public enum FlasherSelectDeviceMode
        {
            InteractiveAlwaysPrompt = 0,
            InteractivePromptIfNotSingle,
            UnattendedMustBeSingle,
            UnattendedTakeFirst,
        }

        /// <summary>
        /// May be null, as in Program's unattended run; every use checks for this except the
        /// no-device message, which is guarded by the mode instead.
        /// </summary>
        private FlashForm mainForm;

        public ProjectFlasher(FlashForm mainForm)
        {
            this.mainForm = mainForm;
        }

        #region Detect samples of a given interface/productId/manufId
        /// <summary>
        /// Counts VeldaNix readers, merging consecutive names that carry the same first number.
        /// For example, "VeldaNix A 0", "VeldaNix B 0", "VeldaNix A 1" count 2, while "…0",
        /// "…1", "…0" count 3.
        /// </summary>
        private int CountPCSC()
        {
            string[] readers = SCARD.Readers;

            int found = 0;

            if ((readers != null) && (readers.Length > 0))
            {
                int last_raw_num = -1;

                for (int i = 0; i < readers.Length; i++)
                {
                    if (readers[i].Contains("VeldaNix"))
                    {
                        int raw_num;
                        // The first run of digits in the name is the reader's number; a name with
                        // no digits parses as 0.
                        int.TryParse(Regex.Match(readers[i], "\\d+").Value, out raw_num);
                        if (last_raw_num != raw_num)
                        {
                            last_raw_num = raw_num;
                            found++;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// A null list from the enumeration counts as zero devices.
        /// </summary>
        private int CountScan()
        {
            List<DeviceInfo> devices = USB.EnumDevices_RFIDScanners();
            if (devices == null)
            {
                return 0;
            }
            else
            {
                return devices.Count;
            }
        }

        /// <summary>
        /// Sends a control command on a connected channel and returns the slot count. A reply
        /// counts only when it is exactly two bytes with a zero first byte; the second byte is then
        /// the count, and anything else gives -1.
        /// </summary>
        static int SCardCcidSlotCount(SCardChannel channel)
        {
            CardBuffer answer = channel.Control(new CardBuffer("582080"));

            if ((answer == null) || (answer.GetByte(0) != 0) || (answer.Length != 2))
            {
                return -1;
            }
            else
            {
                return answer.GetByte(1);
            }
        }

        /// <summary>
        /// Returns false only when a reply arrives with a non-zero first byte; a null reply is
        /// treated as success. The caller ignores the result in any case.
        /// </summary>
        static bool SCardCcidStopSlot(SCardChannel channel, int slot)
        {
            CardBuffer answer = channel.Control(new CardBuffer("5822" + BinConvert.ToHex((byte)slot)));

            if ((answer != null) && (answer.GetByte(0) != 0))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the same rule as SCardCcidStopSlot: only a non-null reply with a non-zero first
        /// byte counts as refusal.
        /// </summary>
        static bool SCardEnterFlashMode(SCardChannel channel)
        {
            CardBuffer answer = channel.Control(new CardBuffer("9FFADAFADA"));

            if ((answer != null) && (answer.GetByte(0) != 0))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region Enter flash mode
        /// <summary>
        /// Readers with a card present are skipped. A target serial number containing "&amp;"
        /// matches any VeldaNix reader that connects. Only the first match is tried, and true
        /// means the flash-mode request was accepted.
        /// </summary>
        private bool TryEnterFlashPCSC(DeviceInfo device)
        {
            string[] readers = SCARD.Readers;

            if (readers != null)
            {
                for (int i = 0; i < readers.Length; i++)
                {
                    if (readers[i].Contains("VeldaNix"))
                    {
                        Logger.Trace("Found reader " + readers[i]);
                        SCardChannel channel = new SCardChannel(readers[i]);

                        // A reader holding a card is skipped without connecting, so it can never
                        // be the one switched to flash mode.
                        if (channel.CardPresent)
                            continue;

                        Logger.Trace("Connecting to " + readers[i]);

                        // The DIRECT protocol connects to the reader itself rather than to a card,
                        // which lets the control commands below be sent to an empty reader.
                        channel.ProtocolAsString = "DIRECT";
                        if (channel.Connect())
                        {
                            string serialNumber = channel.SerialNumber();
                            Logger.Trace("Serial number is " + serialNumber);

                            if ((device.SerialNumber == serialNumber) || (device.SerialNumber.Contains("&")))
                            {
                                Logger.Trace("Trying to put this reader in DFU mode");

                                int slotCount = SCardCcidSlotCount(channel);

                                // When the slot query fails it returns -1, so this loop does not
                                // run and flash mode is requested directly. Each slot is otherwise
                                // stopped with a 100 ms pause in between.
                                for (int j = 0; j < slotCount; j++)
                                {
                                    Logger.Trace("Stopping slot " + j);
                                    SCardCcidStopSlot(channel, j);
                                    System.Threading.Thread.Sleep(100);
                                }

                                Logger.Trace("Asking to reset in DFU mode");

                                if (SCardEnterFlashMode(channel))
                                {
                                    channel.Disconnect();
                                    return true;
                                }
                                else
                                {
                                    Logger.Trace("Failed to enter flash mode automatically");
                                    channel.Disconnect();
                                    return false;
                                }
                            }
                            else
                            {
                                // A reader whose serial does not match is released and the search
                                // moves on to the next name.
                                channel.Disconnect();
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Connects to scanner 0 rather than to the selected device. Success is judged by Connect
        /// alone, and EnterFlashMode's outcome is not examined.
        /// </summary>
        private bool TryEnterFlashScan(DeviceInfo device)
        {
            VeldaNix.RFIDScanner.RFIDScanner scanner = new VeldaNix.RFIDScanner.RFIDScanner();
            Logger.Trace("TryEnterFlashScan");
            if (!scanner.Connect(0))
            {
                return false;
            }

            scanner.EnterFlashMode();
            return true;
        }
        #endregion

        /// <summary>
        /// Sends progress text to the form when there is one, or logs it at Info level otherwise.
        /// </summary>
        private void Verbose(string s)
        {
            if (mainForm != null)
            {
                mainForm.Verbose(s);
            }
            else
            {
                Logger.Info(s);
            }
        }

        #region DFU Helper for Atmel MCUs (K512 and K663)
        /// <summary>
        /// Returns true only when exactly one DFU device remains. With one already present it
        /// returns at once; with several it fails. With none, it selects an H-group device (one
        /// found: taken except in InteractiveAlwaysPrompt; several: first in UnattendedTakeFirst,
        /// failure in UnattendedMustBeSingle; otherwise a dialog), then asks it to restart in flash
        /// mode. It then polls once a second, up to 10 times, for a DFU device.
        /// </summary>
        public bool AtmelDfuPrepareDevice(FlasherSelectDeviceMode mode)
        {
            // POST-CONDITION: at completion, there is one, and only one, DFU device connected to the system

            int countDfu = USB.EnumDevices_DFU().Count;
            Verbose("DFU device(s) found: "+countDfu);

            if (countDfu == 0)
            {
                // K663 in production firmware or K512A/H (whatever the firmware)

                // Hack for K512 manufacturing
                AppConfig.WriteBoolean("ConsiderCSB6ProductIDAsH", true);
                // The flag is stored just before it is read back, and the value read is passed to
                // the H-group enumeration.
                bool considerCsb6ProductIdAsH = AppConfig.ReadBoolean("ConsiderCSB6ProductIDAsH", false);

                List<DeviceInfo> devicesH = USB.EnumDevices_H_Group(false, considerCsb6ProductIdAsH);

                DeviceInfo selectedDevice = null;

                int countH = 0;
                if (devicesH != null)
                {
                    countH = devicesH.Count;
                }

                Verbose("H663/H512 device(s) found: " + countH);
                if (countH == 0)
                {
                    Verbose("No compatible product found.");
                    // In unattended runs there may be no one to dismiss a box, so the box appears
                    // only in the interactive modes; the return value is false either way.
                    if (   ( mode != FlasherSelectDeviceMode.UnattendedMustBeSingle)
                        && ( mode != FlasherSelectDeviceMode.UnattendedTakeFirst    ))
                    {
                        MessageBox.Show(mainForm, "There's no compatible product currently attached to the computer. Please check your hardware and try again.", "No H663/H512 found", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    return false;
                }
                else if (countH == 1)
                {
                    if (   ( mode == FlasherSelectDeviceMode.InteractivePromptIfNotSingle )
                        || ( mode == FlasherSelectDeviceMode.UnattendedMustBeSingle       )
                        || ( mode == FlasherSelectDeviceMode.UnattendedTakeFirst          )  )
                    {
                        Verbose("Single device - no prompt");
                        selectedDevice = devicesH[0];
                    }
                }
                else if (countH > 1)
                {
                    if (mode == FlasherSelectDeviceMode.UnattendedMustBeSingle)
                    {
                        Verbose("More than 1 device - Can't proceed");
                        return false;
                    }
                    else if (mode == FlasherSelectDeviceMode.UnattendedTakeFirst)
                    {
                        Verbose("Many devices - taking the first");
                        selectedDevice = devicesH[0];
                    }
                }

                // Only interactive modes reach the dialog: every unattended case with at least one
                // device has either picked devicesH[0] or already returned false.
                if (selectedDevice == null)
                {
                    Verbose("Showing dialog to select the target device");

                    UsbDeviceSelectForm form = new UsbDeviceSelectForm();
                    if (form.ShowDialog(mainForm) == DialogResult.OK)
                    {
                        selectedDevice = form.SelectedDevice;
                    }
                }

                if (selectedDevice == null)
                {
                    Verbose("No device selected");
                    return false;
                }

                // The device type decides how flash mode is requested: PC/SC readers through
                // control commands and RFID scanners through their own API; any other type fails,
                // because it must be switched by hand.
                if (selectedDevice.Type == "PC/SC")
                {
                    if (!TryEnterFlashPCSC(selectedDevice))
                    {
                        Verbose("Failed to put the PC/SC reader in Flash mode");
                        if (mainForm != null)
                        {
                            MessageBox.Show("The application has been unable to put the selected product in Flash mode automatically. Please try again after moving the switch to put the product into Flash mode manually.", "Failed to enter Flash mode", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        return false;
                    }
                }
                else if (selectedDevice.Type == "RFID Scanner")
                {
                    if (!TryEnterFlashScan(selectedDevice))
                    {
                        Verbose("Failed to put the RFID Scanner in Flash mode.");
                        if (mainForm != null)
                        {
                            MessageBox.Show("The application has been unable to put the selected reader in Flash mode automatically. Please try again after moving the switch to put the product into Flash mode manually.", "Failed to enter Flash mode", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        return false;
                    }
                }
                else
                {
                    Verbose("This reader can't be put in Flash mode automatically.");
                    if (mainForm != null)
                    {
                        MessageBox.Show("The application isn\'t able to put this product in Flash mode automatically. Please try again after moving the switch to put the product into Flash mode manually.", "Failed to enter Flash mode", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    return false;
                }

                Verbose("The product is now restarting in Flash mode.");
                Verbose("The system should now instanciate the DFU driver...");

                // The restarted product appears as a new DFU device, so the loop waits up to about
                // ten seconds and succeeds as soon as one is listed. It does not check whether
                // more than one appeared.
                for (int k = 0; k < 10; k++)
                {
                    Thread.Sleep(1000);
                    if (USB.EnumDevices_DFU().Count > 0)
                    {
                        Verbose("DFU device found!");
                        return true;
                    }
                }

                if (mainForm != null)
                {
                    MessageBox.Show("The device has not reconnected after entering Flash mode. Please check the installation of the DFU driver. Please unplug the device, plug it again, and retry.", "Device lost", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return false;
            }

            // Reached only when DFU devices were already present before any switching, so countDfu
            // is at least 1 here.
            if (countDfu > 1)
            {
                Verbose("There are more than 1 product in Flash mode.");
                if (mainForm != null)
                {
                    MessageBox.Show("There are more than one Contoso product ready for upgrade. Please keep only one Contoso product plugged when using this application.", "Too many devices", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return false;
            }

            return true;
        }

        #endregion

        #region BLE Selector
        /// <summary>
        /// Returns null when the dialog is closed with anything other than OK. The dialog is shown
        /// even when no main form exists, so BLE flashing always needs a user.
        /// </summary>
        public BluetoothAddress BleSelectDevice(Adapter bleAdapter)
        {
            BleDeviceSelectForm bleSelect = new BleDeviceSelectForm(bleAdapter);
            if (bleSelect.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            else
            {
                return bleSelect.bleDeviceAddress;
            }
        }
        #endregion

        #region Create FlasherLib
        /// <summary>
        /// Each supported method maps to one FuuLib subclass built from the project's fields; null
        /// means no flasher could be made, either because preparation failed, a selection was
        /// cancelled, or the method is not handled here. Only atmel_dfu uses the selection mode.
        /// </summary>
        public FuuLib CreateFlasher(FlasherProject project, FlasherSelectDeviceMode mode)
        {
            FuuLib flasher;

            switch (project.Config.Method)
            {
                case FlasherConfig.FlasherMethod.rl78ubl:
                    bool slowspeed = false;
                    // Contains on the options text is a substring match; with "slow" present, the
                    // last constructor argument becomes false, so options "slow" gives !slowspeed
                    // == false.
                    if ((project.Options != null) && (project.Options.Contains("slow")))
                    {
                        slowspeed = true;
                    }
                    flasher = new FuuLib_RL78UBL(project.Config.CpuAsString(), project.Device, project.Firmware, !slowspeed);
                    break;

                case FlasherConfig.FlasherMethod.rl78flash:
                    flasher = new FuuLib_RL78(project.Config.CpuAsString(), project.Device, project.Firmware);
                    break;

                case FlasherConfig.FlasherMethod.rxnetubl:
                    flasher = new FuuLib_RX62NUBL(project.Firmware, project.Device);
                    break;

                case FlasherConfig.FlasherMethod.atmel_dfu:
                    if (!AtmelDfuPrepareDevice(mode))
                    {
                        return null;
                    }
                    else
                    {
                        Verbose("Invoking the DFU library...");

                        // Hack for K512 manufacturing
                        // The same fixed option string is passed for every atmel_dfu project.
                        flasher = new FuuLib_AtmelDFU(project.Config.CpuAsString(), "flash", project.Firmware, "--suppress-bootloader-mem", null, null);
                    }
                    break;

                case FlasherConfig.FlasherMethod.bgmgbl_serial:
                    flasher = new FuuLib_BGMGBL_Serial(project.Device, project.Firmware);
                    break;

                case FlasherConfig.FlasherMethod.bgmgbl_telnet:
                    flasher = new FuuLib_BGMGBL_Telnet(project.Device, project.Options, project.Firmware);
                    break;

                case FlasherConfig.FlasherMethod.d600_winble:
                    WindowsAdapter adapter = WindowsAdapter.Instance;
                    // The project's device field is not used for this method; the target address
                    // comes only from the BLE selection dialog, and cancelling it ends with null.
                    BluetoothAddress bluetoothAddress = BleSelectDevice(adapter);
                    if (bluetoothAddress == null)
                    {
                        return null;
                    }
                    flasher = new FuuLib_SocketD600(adapter, bluetoothAddress, project.Firmware);
                    break;

		case FlasherConfig.FlasherMethod.rx651subl:
                    // This constructor always receives 38400 as its last argument, whatever value
                    // -b gave Program.
                    flasher = new FuuLib_RX651SUBL(project.Config.CpuAsString(), project.Device, project.Firmware, 38400);
		    break;

                default:
                    // Methods not listed above end here. The message box needs a form, while the
                    // Verbose text is logged either way.
                    Verbose("Invalid product family or CPU.");
                    if (mainForm != null)
                    {
                        MessageBox.Show("The Project's flash method '" + project.Config.MethodAsString() + "' is not supported.", "Internal error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return null;
            }

            return flasher;
        }
        #endregion
    }

}
