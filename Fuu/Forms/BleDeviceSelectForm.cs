/*
 * A dialog that fills its list from the adapter's devices on load and on Refresh, keeping the
 * entries in the same order as the rows, so OK can store the selected row's address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VeldaNix.Bluetooth;
using VeldaNix.Bluetooth.BLE;

namespace Fuu.Forms
{
    /// <summary>
    /// Lets the user choose the Bluetooth Low Energy device to flash among those the adapter sees.
    /// </summary>
    public partial class BleDeviceSelectForm : Form
    {
        /// <summary>
        /// The address of the device chosen with OK; stays null when the dialog is cancelled.
        /// </summary>
        public BluetoothAddress bleDeviceAddress;

        private readonly Adapter adapter;
        private List<DeviceEntry> devices = new List<DeviceEntry>();

        public BleDeviceSelectForm(Adapter adapter)
        {
            this.adapter = adapter;
            InitializeComponent();
        }

        private void BleDeviceSelectForm_Load(object sender, EventArgs e)
        {
            ListDevices();
        }

        private void ListDevices()
        {
            // The finally block restores the cursor even when the adapter throws, and the
            // exception then leaves before the list is touched.
            Cursor = Cursors.WaitCursor;
            try
            {
                List<DeviceEntry> found = adapter.ListDevices();
                // A null result counts as no devices.
                devices = (found != null) ? found : new List<DeviceEntry>();
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            lstDevices.BeginUpdate();
            lstDevices.Items.Clear();
            foreach (DeviceEntry device in devices)
            {
                lstDevices.Items.Add(device.Name + " (" + device.Address + ")");
            }
            lstDevices.EndUpdate();

            if (lstDevices.Items.Count > 0)
            {
                lstDevices.SelectedIndex = 0;
            }
            // With no devices nothing is selected, so OK stays disabled.
            btnOK.Enabled = (lstDevices.SelectedIndex >= 0);
        }

        private void lstDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = (lstDevices.SelectedIndex >= 0);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ListDevices();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int index = lstDevices.SelectedIndex;
            // The bounds check guards against a stale index, and the button's DialogResult closes
            // the dialog in either case.
            if ((index >= 0) && (index < devices.Count))
            {
                bleDeviceAddress = devices[index].Address;
            }
        }
    }
}
