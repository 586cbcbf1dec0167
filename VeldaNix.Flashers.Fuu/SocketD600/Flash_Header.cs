using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VeldaNix.Flashers.Fuu.SocketD600
{
    /// <summary>
    /// This class describes a flash header, it's content as well as its length
    /// </summary>
    public class FLASH_HEADER
    {
        /// <summary>
        /// 66-byte header made of an RL78 half (bytes 0..32) and a BGM half (33..65). Each half is
        /// crc64(8), prepared size(4), size(4), info(16), auto(1).
        /// </summary>
        public enum HeaderPart { RL78, BGM, WHOLE  };

        // a header dictionary where the key contains the name of the field and the value contains the size (in bytes) of the field
        private Dictionary<string, int> headerDescription = new Dictionary<string, int>();
        // a header dictionary where the key contains the name of the field and the value contains the value of the field
        public Dictionary<string, byte[]> headerContent = new Dictionary<string, byte[]>();

        public int HeaderLength { get; set; }

        // stating if the combined file has (or not) a RL78 or BGM firmware together with their positions with the file
        public bool HasRL78Firmware { get; set; }
        public bool HasBGMFirmware { get; set; }

        public long RL78FirmwareStartingPosition { get; set; }
        public long BGMFirmwareStartingPosition { get; set; }

        public string RL78Description { get; set; }
        public string BGMDescription { get; set; }

        public long RL78PreparedSize { get; set; }
        public long BGMPreparedSize { get; set; }

        // positions of RL78 data in the combined file header
        private int RL78_From = 0;
        /// <summary>
        /// Bounds are inclusive: 0..32 and 33..65 are 33 bytes each.
        /// </summary>
        private int RL78_To = 32;

        // position of BGM data in the combined file header
        private int BGM_From = 33;
        private int BGM_To = 65;

        /// <summary>
        /// Create a new object and fill its dictionaries with values
        /// </summary>
        /// <param name="data">The bytes containing all the fields of the header</param>
        public FLASH_HEADER(byte[] data)
        {
            // At least 66 bytes are needed. Longer data, such as a whole file, is accepted and
            // only the first 66 bytes are used.
            if (data.Length < (BGM_To+1))
            {
                throw new Exception("Error, combined file's (header) is too short");
            }

            // crc64
            headerDescription.Add("RL78_crc64", 8);
            headerDescription.Add("prepared_RL78_size", 4);
            headerDescription.Add("RL78_size", 4);
            headerDescription.Add("RL78info", 16);
            headerDescription.Add("RL78auto", 1);

            headerDescription.Add("BGM_crc64", 8);
            headerDescription.Add("prepared_BGM_size", 4);
            headerDescription.Add("BGM_size", 4);
            headerDescription.Add("BGMinfo", 16);
            headerDescription.Add("BGMauto", 1);

            // The byte layout follows the enumeration order of headerDescription.
            // FromStructureToByteArray relies on that same order.
            int countData = 0;
            foreach (KeyValuePair<string, int> header in headerDescription)
            {
                HeaderLength += header.Value;

                // create new array containing the whole field
                byte[] wholeField = new byte[header.Value];
                Array.Copy(data, countData, wholeField, 0, header.Value);
                headerContent.Add(header.Key, wholeField);

                countData += header.Value;
            }

            // know if the combined file has a BGM or a RL78 firmware
            int checksum = 0;
            // A part counts as present when any byte of its 33-byte half is nonzero. An all-zero
            // half means the part is absent.
            for (int i = RL78_From; i <= RL78_To; i++)
            {
               checksum += data[i];
            }
            HasRL78Firmware = checksum > 0;

            checksum = 0;
            for (int i = BGM_From; i <= BGM_To; i++)
            {
                checksum += data[i];
            }
            HasBGMFirmware = checksum > 0;

            if (HasRL78Firmware)
            {
                RL78PreparedSize = BytesToUInt32(headerContent["prepared_RL78_size"]);
                // Decoded with the platform default encoding. Trailing zero bytes stay in the
                // string.
                RL78Description = System.Text.Encoding.Default.GetString(headerContent["RL78info"]);
            }

            if (HasBGMFirmware)
            {
                BGMPreparedSize = BytesToUInt32(headerContent["prepared_BGM_size"]);
                BGMDescription = System.Text.Encoding.Default.GetString(headerContent["BGMinfo"]);
            }

            // RL78 commands start right after the 66-byte header. BGM starts after the RL78 block,
            // for example at 66 + 1000 = 1066 when the RL78 prepared size is 1000. When RL78 is
            // absent its size stays 0, so BGM starts at 66.
            RL78FirmwareStartingPosition = BGM_To + 1;
            BGMFirmwareStartingPosition = BGM_To + RL78PreparedSize + 1;
        }

        /// <summary>
        /// The range excludes headerTo, so the auto byte is not checked. The BGM half checks bytes
        /// 33..64. A half counts as empty when every checked byte is 0, or every one is 0xFF.
        /// </summary>
        public bool IsEmptyPart(HeaderPart part)
        {
            int headerEmptyCount = 0;
            int headerFullCount = 0;

            int headerFrom = 0;
            int headerTo = 0;

            GetFromTo(part, out headerFrom, out headerTo);

            byte[] headerBytes = FromStructureToByteArray();

            for (int i = headerFrom; i < headerTo; i++)
            {
                if (headerBytes[i] == 0)
                {
                    headerEmptyCount++;
                }

                if (headerBytes[i] == 255)
                {
                    headerFullCount++;     
                }
            }

            if ((headerEmptyCount >= (headerTo - headerFrom)) || (headerFullCount >= (headerTo - headerFrom)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The range includes headerTo, so all 33 bytes, including the auto byte, must match.
        /// </summary>
        public bool IsEqualTo(FLASH_HEADER header, HeaderPart part)
        {
            int headerFrom = 0;
            int headerTo = 0;

            GetFromTo(part, out headerFrom, out headerTo);

            byte[] headerBytes1 = FromStructureToByteArray();
            byte[] headerBytes2 = header.FromStructureToByteArray();

            for (int i = headerFrom; i <= headerTo; i++)
            {
                if (headerBytes1[i] != headerBytes2[i])
                {
                    return false;
                }
            }

            return true;
        }
        
        // big endian
        private UInt32 BytesToUInt32(byte[] data)
        {
            // For example, bytes 00 01 20 00 give 0x00012000 (73728).
            return (UInt32)((((data[0] << 8) | data[1]) << 8 | data[2]) << 8 | data[3]);
        }

        /// <summary>
        /// Empty all the structure except the CRC64
        /// </summary>
        public void EmptyNonCrcFields()
        {
            // Matches keys containing "crc" in any case, so only RL78_crc64 and BGM_crc64 keep
            // their values. The other fields become zero-filled arrays of the same size.
            foreach (KeyValuePair<string, int> header in headerDescription)
            {
                if (!(header.Key.Trim().ToLower().Contains("crc")))
                {
                    headerContent[header.Key] = new byte[header.Value];
                }
            }

        }

        /// <summary>
        /// Concatenates the current field values, including any edits made to headerContent.
        /// </summary>
        public byte[] FromStructureToByteArray()
        {
            int currentheaderLength = 0;

            foreach (KeyValuePair<string, byte[]> header in headerContent)
            {
                currentheaderLength += header.Value.Length;
            }

            byte[] current = new byte[currentheaderLength];

            int count = 0;
            // save header into buffer
            foreach (KeyValuePair<string, byte[]> header in headerContent)
            {
                headerContent[header.Key].CopyTo(current, count);
                count += headerContent[header.Key].Length;
            }

            return current;
        }

        /// <summary>
        /// Returns inclusive bounds. WHOLE gives 0..65.
        /// </summary>
        private void GetFromTo(HeaderPart part, out int from, out int to)
        {
            from = 0;
            to = 0;

            switch (part)
            {
                case HeaderPart.BGM:
                    from = BGM_From;
                    to = BGM_To;
                    break;
                case HeaderPart.RL78:
                    from = RL78_From;
                    to = RL78_To;
                    break;
                case HeaderPart.WHOLE:
                    from = 0;
                    to = HeaderLength - 1;
                    break;
            }
        }

    }
}
