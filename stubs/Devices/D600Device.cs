// Stand-in for a D600 BLE socket: its OTA service drives an SPI flash kept in the bench line's file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VeldaNix.Bluetooth;
using VeldaNix.Bluetooth.BLE;
using VeldaNix.LibCs;

namespace VeldaNix.Stubs.Devices
{
    /// <summary>
    /// Commands written to OTA_IN (in chunks of at most MTU-3 bytes) end with a CRC-16 Kermit, high byte first.
    /// GET_MTU and READ_PAGE leave their answer for the next read of OTA_OUT.
    /// </summary>
    internal class D600Device : Device
    {
        private static readonly BluetoothUuid OtaService = new BluetoothUuid("D7B82F8E-7D95-4143-8D97-B57FC21B025B");
        private static readonly BluetoothUuid OtaIn = new BluetoothUuid("AC38BCCD-D1D6-4DF6-AE84-AE6A951F9971");
        private static readonly BluetoothUuid OtaOut = new BluetoothUuid("9110BC7E-124B-4D93-B29B-BC7BF74AE964");

        private const byte FLASH_SPI_ERASE_SECTOR = 2;
        private const byte FLASH_SPI_WRITE_PAGE = 3;
        private const byte FLASH_SPI_READ_PAGE = 4;
        private const byte FLASH_SPI_GET_MTU = 8;

        private const int Mtu = 96;

        private readonly BluetoothAddress address;
        private bool connected;
        private string flashFile;
        private int delay;

        // the chunks of the command being received
        private readonly List<byte> pending = new List<byte>();
        private byte[] response;

        public D600Device(BluetoothAddress address)
        {
            this.address = address;
        }

        public override bool Connect(bool mustBeBonded, DisconnectCallback onDisconnect, NotificationCallback onNotification)
        {
            string[] line = Bench.Lines("ble", false).FirstOrDefault(l => l.Length >= 4 && new BluetoothAddress(l[2]).Equals(address));
            if (line == null)
            {
                return false;
            }

            flashFile = Bench.FilePath(line[3]);
            delay = 0;
            if (line.Length >= 5)
            {
                int.TryParse(line[4], out delay);
            }
            pending.Clear();
            response = null;
            connected = true;
            return true;
        }

        public override bool HasGattService(string serviceUuid)
        {
            return new BluetoothUuid(serviceUuid).Equals(OtaService);
        }

        public override bool HasGattCharacteristic(string serviceUuid, string characteristicUuid)
        {
            BluetoothUuid characteristic = new BluetoothUuid(characteristicUuid);
            return HasGattService(serviceUuid) && (characteristic.Equals(OtaIn) || characteristic.Equals(OtaOut));
        }

        public override bool EnableCharacteristicEvents(BluetoothUuid uuid)
        {
            return connected && uuid.Equals(OtaIn);
        }

        public override byte[] ReadCharacteristic(BluetoothUuid uuid)
        {
            return (connected && uuid.Equals(OtaOut)) ? response : null;
        }

        public override bool WriteCharacteristic(BluetoothUuid uuid, byte[] data)
        {
            if (!connected || !uuid.Equals(OtaIn) || data == null || data.Length == 0 || data.Length > Mtu - 3)
            {
                return false;
            }

            if (delay > 0)
            {
                Thread.Sleep(delay);
            }

            pending.AddRange(data);

            // the length of the complete command, 0 while a page to write goes on
            int length;
            switch (pending[0])
            {
                case FLASH_SPI_GET_MTU: length = 6; break;
                case FLASH_SPI_READ_PAGE: length = 8; break;
                case FLASH_SPI_ERASE_SECTOR: length = 7; break;
                case FLASH_SPI_WRITE_PAGE: length = (data.Length < Mtu - 3) ? pending.Count : 0; break;
                default: length = -1; break;
            }

            if (length == 0 || (length > 0 && pending.Count < length))
            {
                return true;
            }

            byte[] command = pending.ToArray();
            pending.Clear();

            if (command.Length != length || command.Length < 6)
            {
                Logger.Debug("D600 {0}: bad command {1}", address, BinConvert.ToHex(command));
                return false;
            }

            ushort crc = Crc16Kermit(command, command.Length - 2);
            if (command[command.Length - 2] != (byte)(crc >> 8) || command[command.Length - 1] != (byte)crc)
            {
                Logger.Debug("D600 {0}: bad CRC in command {1}", address, command[0]);
                return false;
            }

            return Execute(command);
        }

        public override void Disconnect()
        {
            connected = false;
        }

        private bool Execute(byte[] command)
        {
            long addr = (command[1] << 16) | (command[2] << 8) | command[3];
            Logger.Debug("D600 {0}: command {1} at {2:X6}, {3} bytes", address, command[0], addr, command.Length);

            switch (command[0])
            {
                case FLASH_SPI_GET_MTU:
                    response = new byte[] { Mtu >> 8, Mtu & 0xFF };
                    return true;

                case FLASH_SPI_READ_PAGE:
                    response = ReadFlash(addr, (command[4] << 8) | command[5]);
                    return true;

                case FLASH_SPI_ERASE_SECTOR:
                    int[] sizes = { 0x10000, 0x8000, 0x1000 };
                    if (command[4] >= sizes.Length)
                    {
                        return false;
                    }
                    int size = sizes[command[4]];
                    EraseFlash(addr & ~(size - 1), size);
                    return true;

                default:
                    WriteFlash(addr, command.Skip(4).Take(command.Length - 6).ToArray());
                    return true;
            }
        }

        private static ushort Crc16Kermit(byte[] data, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0x8408) : (crc >> 1));
                }
            }
            return crc;
        }

        /// <summary>
        /// Open the flash file; a missing one is created blank, except for the BGM part of the rescue header.
        /// </summary>
        private FileStream OpenFlash()
        {
            if (!File.Exists(flashFile))
            {
                byte[] blank = Enumerable.Repeat((byte)0xFF, 66).ToArray();
                for (int i = 33; i < 66; i++)
                {
                    blank[i] = 0xA5;
                }
                File.WriteAllBytes(flashFile, blank);
            }
            return new FileStream(flashFile, FileMode.Open, FileAccess.ReadWrite);
        }

        private byte[] ReadFlash(long addr, int count)
        {
            byte[] data = Enumerable.Repeat((byte)0xFF, count).ToArray();
            using (FileStream flash = OpenFlash())
            {
                int done = 0;
                int available = (int)Math.Max(0, Math.Min(count, flash.Length - addr));
                flash.Position = Math.Min(addr, flash.Length);
                while (done < available)
                {
                    int read = flash.Read(data, done, available - done);
                    if (read <= 0)
                    {
                        break;
                    }
                    done += read;
                }
            }
            return data;
        }

        private void EraseFlash(long addr, int size)
        {
            using (FileStream flash = OpenFlash())
            {
                // past the end of the file the flash is already blank
                long end = Math.Min(addr + size, flash.Length);
                if (addr < end)
                {
                    flash.Position = addr;
                    flash.Write(Enumerable.Repeat((byte)0xFF, (int)(end - addr)).ToArray(), 0, (int)(end - addr));
                }
            }
        }

        private void WriteFlash(long addr, byte[] data)
        {
            using (FileStream flash = OpenFlash())
            {
                if (flash.Length < addr)
                {
                    int gap = (int)(addr - flash.Length);
                    flash.Position = flash.Length;
                    flash.Write(Enumerable.Repeat((byte)0xFF, gap).ToArray(), 0, gap);
                }
                flash.Position = addr;
                flash.Write(data, 0, data.Length);
            }
        }
    }
}
