// Stand-in for the maker's VeldaNix.Bluetooth.BLE library: the ble lines of the bench are the devices in range.
using System.Collections.Generic;
using VeldaNix.Stubs.Devices;

namespace VeldaNix.Bluetooth.BLE
{
    public delegate void DisconnectCallback(Device device);

    public delegate void NotificationCallback(Device device, BluetoothUuid uuid, byte[] value);

    public abstract class Adapter
    {
        public abstract Device CreateDevice(BluetoothAddress address);

        public abstract List<DeviceEntry> ListDevices();
    }

    public class DeviceEntry
    {
        internal DeviceEntry(BluetoothAddress address, string name)
        {
            Address = address;
            Name = name;
        }

        public BluetoothAddress Address { get; private set; }

        public string Name { get; private set; }
    }

    public abstract class Device
    {
        public abstract bool Connect(bool mustBeBonded, DisconnectCallback onDisconnect, NotificationCallback onNotification);

        public abstract bool HasGattService(string serviceUuid);

        public abstract bool HasGattCharacteristic(string serviceUuid, string characteristicUuid);

        public abstract bool WriteCharacteristic(BluetoothUuid uuid, byte[] data);

        public abstract byte[] ReadCharacteristic(BluetoothUuid uuid);

        public abstract bool EnableCharacteristicEvents(BluetoothUuid uuid);

        public abstract void Disconnect();
    }

    public class WindowsAdapter : Adapter
    {
        private static readonly WindowsAdapter instance = new WindowsAdapter();

        private WindowsAdapter()
        {
        }

        public static WindowsAdapter Instance
        {
            get { return instance; }
        }

        public override List<DeviceEntry> ListDevices()
        {
            List<DeviceEntry> devices = new List<DeviceEntry>();
            foreach (string[] line in Bench.Lines("ble", false))
            {
                devices.Add(new DeviceEntry(new BluetoothAddress(line[2]), line[1]));
            }
            return devices;
        }

        public override Device CreateDevice(BluetoothAddress address)
        {
            return new D600Device(address);
        }
    }
}
