// Stand-in for the maker's VeldaNix.Bluetooth library: Bluetooth addresses and UUIDs as values.
using System;
using System.Linq;

namespace VeldaNix.Bluetooth
{
    public class BluetoothAddress
    {
        private readonly ulong value;

        /// <summary>
        /// Parse an address written "AA:BB:CC:DD:EE:FF".
        /// </summary>
        public BluetoothAddress(string address)
        {
            string[] parts = address.Trim().Split(':');
            if (parts.Length != 6)
            {
                throw new FormatException("Invalid Bluetooth address: " + address);
            }
            foreach (string part in parts)
            {
                value = (value << 8) | Convert.ToByte(part, 16);
            }
        }

        public override string ToString()
        {
            return string.Join(":", Enumerable.Range(0, 6).Select(i => ((value >> (40 - 8 * i)) & 0xFF).ToString("X2")));
        }

        public override bool Equals(object obj)
        {
            BluetoothAddress other = obj as BluetoothAddress;
            return (other != null) && (other.value == value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public class BluetoothUuid
    {
        private readonly Guid value;

        /// <summary>
        /// Parse an UUID, with or without braces, in any case.
        /// </summary>
        public BluetoothUuid(string uuid)
        {
            value = new Guid(uuid);
        }

        public override string ToString()
        {
            return value.ToString().ToUpperInvariant();
        }

        public override bool Equals(object obj)
        {
            BluetoothUuid other = obj as BluetoothUuid;
            return (other != null) && (other.value == value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
