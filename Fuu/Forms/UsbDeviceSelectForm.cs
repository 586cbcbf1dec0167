/*
 * Fills a list box with the devices returned by USB.EnumDevices_H_Group when the form loads and
 * selects the first. The OK button stays enabled only while an item is selected. Clicking OK
 * copies that item into SelectedDevice for the caller to read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VeldaNix.LibCs;
using VeldaNix.LibCs.Windows;
using VeldaNix.LibCs.Windows.WMI;

namespace Fuu.Forms
{
    /// <summary>
    /// Lets the user choose which of the attached H-group products to flash.
    /// </summary>
    public partial class UsbDeviceSelectForm : Form
    {
        /// <summary>
        /// The device chosen with OK; stays null when the dialog is cancelled.
        /// </summary>
        public DeviceInfo SelectedDevice;

        public UsbDeviceSelectForm()
        {
            InitializeComponent();
        }

        private void UsbDeviceSelectForm_Load(object sender, EventArgs e)
        {
            // The AppConfig setting ConsiderCSB6ProductIDAsH is passed straight to the enumeration
            // and is false when unset.
            List<DeviceInfo> devices = USB.EnumDevices_H_Group(false, AppConfig.ReadBoolean("ConsiderCSB6ProductIDAsH", false));

            lstDevices.Items.Clear();
            // A null result counts as no devices, so the list stays empty.
            if (devices != null)
            {
                foreach (DeviceInfo device in devices)
                {
                    lstDevices.Items.Add(device);
                }
            }

            if (lstDevices.Items.Count > 0)
            {
                lstDevices.SelectedIndex = 0;
            }
            // With no devices nothing is selected, so OK starts disabled.
            btnOK.Enabled = (lstDevices.SelectedItem != null);
        }

        private void lstDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = (lstDevices.SelectedItem != null);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            SelectedDevice = lstDevices.SelectedItem as DeviceInfo;
        }
    }
}
