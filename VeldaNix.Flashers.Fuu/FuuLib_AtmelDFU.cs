using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu
{
    /// <summary>
    /// This back-end runs a dfu-programmer command (e.g. "flash") on a device already in Atmel DFU
    /// mode, through the dfu-programmer library and libusb-win32.
    /// </summary>
    public class FuuLib_AtmelDFU : FuuLib
    {
        private string cpu;
        private string command;
        private string filename;
        private string options;
        private string vendorId;
        private string productId;

        public const string DllName = "dfu-programmer.dll";
        public const string LibUsbDllName = "libusb0.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "dfu_programmer")]
        private static extern bool dfu_programmer([MarshalAs(UnmanagedType.LPStr)] string target,
                                                  [MarshalAs(UnmanagedType.LPStr)] string command,
                                                  [MarshalAs(UnmanagedType.LPStr)] string filename,
                                                  [MarshalAs(UnmanagedType.LPStr)] string options,
                                                  [MarshalAs(UnmanagedType.LPStr)] string vendor_id,
                                                  [MarshalAs(UnmanagedType.LPStr)] string product_id);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetVerboseCallback")]
        private static extern void SetVerboseCallback(CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetProgressCallback")]
        private static extern void SetProgressCallback(CBProgress cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetLibraryVersion")]
        private static extern IntPtr GetLibraryVersion();

        /// <summary>
        /// Returns a pointer to the library's constant usb_version structure: the DLL's
        /// {major, minor, micro, nano} followed by the driver's, as four 32-bit ints each.
        /// </summary>
        [DllImport(LibUsbDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "usb_get_version")]
        private static extern IntPtr usb_get_version();

        public static string GetVersion()
        {
            return FuuLib.pCharToString(FuuLib_AtmelDFU.GetLibraryVersion());
        }

        /// <summary>
        /// The libusb0.dll version as "major.minor.micro.nano"; null when the library gives no
        /// version.
        /// </summary>
        public static string GetLibUsb0Version()
        {
            IntPtr version = FuuLib_AtmelDFU.usb_get_version();
            if (version == IntPtr.Zero)
            {
                return null;
            }
            return string.Format("{0}.{1}.{2}.{3}",
                                 Marshal.ReadInt32(version, 0),
                                 Marshal.ReadInt32(version, 4),
                                 Marshal.ReadInt32(version, 8),
                                 Marshal.ReadInt32(version, 12));
        }

        /// <summary>
        /// vendorId and productId (hexadecimal strings) select the USB device; null accepts any.
        /// </summary>
        public FuuLib_AtmelDFU(string cpu, string command, string filename, string options, string vendorId, string productId)
        {
            this.cpu = cpu;
            this.command = command;
            this.filename = filename;
            this.options = options;
            this.vendorId = vendorId;
            this.productId = productId;
        }

        public override bool Flash()
        {
            return FuuLib_AtmelDFU.dfu_programmer(this.cpu, this.command, this.filename, this.options, this.vendorId, this.productId);
        }

        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            // The library keeps only the last delegates it was given; the caller keeps them alive.
            FuuLib_AtmelDFU.SetVerboseCallback(cbVerbose);
            FuuLib_AtmelDFU.SetProgressCallback(cbProgress);
        }
    }
}
