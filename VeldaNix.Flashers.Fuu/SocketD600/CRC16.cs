namespace VeldaNix.Flashers.Fuu.SocketD600
{
    public static class CRC16
    {
        /// <summary>
        /// 0x8408 is 0x1021 with its bits reversed, for a CRC computed least significant bit first.
        /// </summary>
        private const ushort P_KERMIT = 0X8408;              /* KERMIT Protocol (HDLC CRC, low bit first)  */

        /// <summary>
        /// Filled once by the static constructor before the first update_crc_kermit call.
        /// </summary>
        static ushort[] crc_tabkermit = new ushort[256];

        /// <summary>
        /// Return the CRC16 of a byte
        /// </summary>
        /// <param name="crc"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static ushort update_crc_kermit(ushort crc, byte c)
        {
            // Folds one byte into a running CRC using the low byte of crc as the table index.
            // Callers start from 0.
            return (ushort)((crc >> 8) ^ crc_tabkermit[(crc ^ c) & 0xff]);
        }

        /// <summary>
        /// Initialize the table
        /// </summary>
        static CRC16()
        {
            // Entry i is the CRC of the single byte i, starting from 0 and processed bit by bit,
            // low bit first.
            int i, j;
            ushort crc, c;

            for (i = 0; i < 256; i++)
            {
                crc = 0;
                c = (ushort)i;

                for (j = 0; j < 8; j++)
                {

                    if (((crc ^ c) & 0x0001) == 1)
                    {
                        crc = (ushort)((crc >> 1) ^ P_KERMIT);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }

                    c = (ushort)(c >> 1);
                }

                crc_tabkermit[i] = crc;
            }

        }
    }
}
