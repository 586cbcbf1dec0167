/*
 * Builds a D600 combined firmware image, saves it at path and returns the same bytes. Write gets
 * each part's record stream from Commands, which emits one erase record and then one write record
 * per page through Command. HeaderPart then sums up each stream in a 33-byte block, and both
 * blocks come before both streams, RL78 first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VeldaNix.Flashers.Fuu.SocketD600;

namespace Fuu.Tests
{
    /// <summary>
    /// Writes a D600 combined file: the 66-byte header, then the RL78 part's and the BGM part's OTA
    /// commands (a 4k sector erase and write pages of 256 bytes, each ending with its CRC-16).
    /// </summary>
    public static class CombinedFile
    {
        public static byte[] Write(string path, int rl78Pages, int bgmPages)
        {
            // Byte i of page p holds (fill + p + i) mod 256, the pattern DeviceTests reads back at
            // these same addresses.
            byte[] rl78 = Commands(0x10000, rl78Pages, 0x78);
            byte[] bgm = Commands(0x40000, bgmPages, 0x6B);

            List<byte> file = new List<byte>();
            file.AddRange(HeaderPart(rl78, "RL78 1.2.3"));
            file.AddRange(HeaderPart(bgm, "BGM 4.5.6"));
            file.AddRange(rl78);
            file.AddRange(bgm);
            File.WriteAllBytes(path, file.ToArray());
            return file.ToArray();
        }

        private static byte[] HeaderPart(byte[] commands, string info)
        {
            byte[] part = new byte[33];
            if (commands.Length == 0)
                return part;
            // An 8-byte value in host byte order, then the stream length big-endian at 8 and again
            // at 12, the text from 16 and a 1 at 32; 3 RL78 pages make 7 + 3 × 262 = 793 bytes,
            // stored as 00 00 03 19.
            BitConverter.GetBytes(commands.Length * 31L + info.Length).CopyTo(part, 0);
            byte[] size = BitConverter.GetBytes(commands.Length);
            Array.Reverse(size);
            size.CopyTo(part, 8);
            size.CopyTo(part, 12);
            Encoding.ASCII.GetBytes(info).CopyTo(part, 16);
            part[32] = 1;
            return part;
        }

        private static byte[] Commands(int address, int pages, byte fill)
        {
            List<byte> commands = new List<byte>();
            if (pages == 0)
                return commands.ToArray();
            commands.AddRange(Command(2, address, new byte[] { 2 }));
            for (int page = 0; page < pages; page++)
            {
                byte[] data = new byte[256];
                for (int i = 0; i < data.Length; i++)
                    data[i] = (byte)(fill + page + i);
                commands.AddRange(Command(3, address + page * 256, data));
            }
            return commands.ToArray();
        }

        /// <summary>
        /// A record is the code byte, the low 24 bits of address big-endian, the data, then a
        /// CRC-16 from seed 0 over all earlier bytes, high byte first; the erase at 0x10000 starts
        /// 02 01 00 00 02.
        /// </summary>
        private static byte[] Command(byte code, int address, byte[] data)
        {
            byte[] command = new byte[data.Length + 6];
            command[0] = code;
            command[1] = (byte)(address >> 16);
            command[2] = (byte)(address >> 8);
            command[3] = (byte)address;
            data.CopyTo(command, 4);
            ushort crc = 0;
            for (int i = 0; i < command.Length - 2; i++)
                crc = CRC16.update_crc_kermit(crc, command[i]);
            command[command.Length - 2] = (byte)(crc >> 8);
            command[command.Length - 1] = (byte)crc;
            return command;
        }
    }
}
