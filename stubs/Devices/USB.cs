// Stand-in for the maker's VeldaNix.LibCs.Windows USB and WMI device enumeration: lists the bench devices.
using System.Collections.Generic;
using VeldaNix.LibCs.Windows.WMI;
using VeldaNix.Stubs.Devices;

namespace VeldaNix.LibCs.Windows
{
    public static class USB
    {
        /// <summary>
        /// The devices in DFU mode: the dfu lines, then the readers and scanners switched to DFU.
        /// </summary>
        public static List<DeviceInfo> EnumDevices_DFU()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (string[] line in Bench.Lines("dfu", false))
            {
                devices.Add(new DeviceInfo { Type = "Atmel DFU", Name = line[1], SerialNumber = line[2] });
            }
            foreach (string[] line in Bench.Lines())
            {
                if ((line[0] == "pcsc" || line[0] == "scanner") && Bench.IsSwitched(line[2]))
                {
                    devices.Add(new DeviceInfo { Type = "Atmel DFU", Name = "Atmel DFU", SerialNumber = line[2] });
                }
            }
            return devices;
        }

        /// <summary>
        /// The readers and scanners that are not in DFU mode.
        /// </summary>
        public static List<DeviceInfo> EnumDevices_H_Group(bool a, bool considerCsb6AsH)
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (string[] line in Bench.Lines("pcsc", true))
            {
                devices.Add(new DeviceInfo { Type = "PC/SC", Name = line[1], SerialNumber = line[2] });
            }
            devices.AddRange(EnumDevices_RFIDScanners());
            return devices;
        }

        public static List<DeviceInfo> EnumDevices_RFIDScanners()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (string[] line in Bench.Lines("scanner", true))
            {
                devices.Add(new DeviceInfo { Type = "RFID Scanner", Name = line[1], SerialNumber = line[2] });
            }
            return devices;
        }
    }
}

namespace VeldaNix.LibCs.Windows.WMI
{
    public class DeviceInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }

        public override string ToString()
        {
            return Name + " (" + SerialNumber + ")";
        }
    }
}
