// Stand-in for the maker's VeldaNix.PCSC library: the pcsc lines of the bench are the readers.
using System;
using System.Linq;
using VeldaNix.LibCs;
using VeldaNix.Stubs.Devices;

namespace VeldaNix.PCSC
{
    public static class SCARD
    {
        /// <summary>
        /// The names of the readers that are not in DFU mode.
        /// </summary>
        public static string[] Readers
        {
            get { return Bench.Lines("pcsc", true).Select(l => l[1]).ToArray(); }
        }

        public static bool UseLogger { get; set; }
    }

    public class SCardChannel
    {
        private readonly string reader;
        // serial number of the connected reader, null when not connected
        private string serialNumber;

        public SCardChannel(string reader)
        {
            this.reader = reader;
        }

        public bool CardPresent
        {
            get { return false; }
        }

        public string ProtocolAsString { get; set; }

        public bool Connect()
        {
            string[] line = Bench.Lines("pcsc", true).FirstOrDefault(l => l[1] == reader);
            serialNumber = (line != null) ? line[2] : null;
            return line != null;
        }

        public string SerialNumber()
        {
            return serialNumber;
        }

        /// <summary>
        /// The reader's escape commands: 582080 slot count, 5822xx stop slot, 9FFADAFADA restart in DFU mode.
        /// Answers 6D to any other command, null when not connected.
        /// </summary>
        public CardBuffer Control(CardBuffer command)
        {
            if (serialNumber == null)
            {
                return null;
            }

            string hex = BinConvert.ToHex(command.Bytes);
            if (hex == "582080")
            {
                return new CardBuffer("0002");
            }
            if (hex.Length == 6 && hex.StartsWith("5822"))
            {
                return new CardBuffer("00");
            }
            if (hex == "9FFADAFADA")
            {
                Bench.SwitchToDfu(serialNumber);
                return new CardBuffer("00");
            }
            return new CardBuffer("6D");
        }

        public void Disconnect()
        {
            serialNumber = null;
        }
    }

    public class CardBuffer
    {
        internal byte[] Bytes { get; private set; }

        /// <summary>
        /// Parse an hexadecimal string, spaces allowed.
        /// </summary>
        public CardBuffer(string hex)
        {
            hex = hex.Replace(" ", "");
            Bytes = new byte[hex.Length / 2];
            for (int i = 0; i < Bytes.Length; i++)
            {
                Bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
        }

        public int Length
        {
            get { return Bytes.Length; }
        }

        public byte GetByte(int i)
        {
            return Bytes[i];
        }
    }
}
