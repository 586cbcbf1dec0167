using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu
{
    /// <summary>
    /// This back-end flashes an RX651 through its serial boot loader library, at the baud rate
    /// given by the caller.
    /// </summary>
    public class FuuLib_RX651SUBL : FuuLib
    {
        private string cpu;
        private string comm;
        private string filename;
        private int baudrate;

        public const string DllName = "rx651subl.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "flashcore_RX651")]
        private static extern bool flashcore_RX651([MarshalAs(UnmanagedType.LPStr)] string cpu,
                                                   [MarshalAs(UnmanagedType.LPStr)] string comm,
                                                   [MarshalAs(UnmanagedType.LPStr)] string filename,
                                                   int baudrate);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetVerboseCallback")]
        private static extern void SetVerboseCallback(CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetProgressCallback")]
        private static extern void SetProgressCallback(CBProgress cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetLibraryVersion")]
        private static extern IntPtr GetLibraryVersion();

        public static string GetVersion()
        {
            return FuuLib.pCharToString(FuuLib_RX651SUBL.GetLibraryVersion());
        }

        public FuuLib_RX651SUBL(string cpu, string comm, string filename, int baudrate)
        {
            this.cpu = cpu;
            this.comm = comm;
            this.filename = filename;
            this.baudrate = baudrate;
        }

        public override bool Flash()
        {
            return FuuLib_RX651SUBL.flashcore_RX651(this.cpu, this.comm, this.filename, this.baudrate);
        }

        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            // As for the other serial back-ends, the library keeps only the last delegates it was
            // given, and the caller must keep them alive while Flash runs.
            FuuLib_RX651SUBL.SetVerboseCallback(cbVerbose);
            FuuLib_RX651SUBL.SetProgressCallback(cbProgress);
        }
    }
}
