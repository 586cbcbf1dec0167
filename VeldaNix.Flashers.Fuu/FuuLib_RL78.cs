/*
 * Two FuuLib subclasses run a flash operation through a native DLL via P/Invoke, one for
 * rl78ubl.dll and one for rl78flash.dll. Each constructor only stores its arguments; Flash later
 * passes them to a native flash entry point and returns its bool result. SetCallbacks keeps the
 * information callback in the inherited cbInformation field and hands the verbose and progress
 * callbacks to the DLL. Those native setters are static and take no instance handle, so the
 * registration belongs to the DLL as a whole rather than to one wrapper object.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu
{
    public class FuuLib_RL78UBL : FuuLib
    {
        /// <summary>
        /// Connection settings kept from the constructor and passed unchanged to FlashEx on each
        /// Flash call.
        /// </summary>
        private string cpu;
        private string comm;
        private string filename;
        private bool fast_baudrate;

        public const string DllName = "rl78ubl.dll";

        /// <summary>
        /// Every string parameter is marshalled as a null-terminated ANSI char pointer, and the
        /// cdecl convention must match the native export.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "FlashEx")]
        private static extern bool FlashEx([MarshalAs(UnmanagedType.LPStr)] string cpu,
                                            [MarshalAs(UnmanagedType.LPStr)] string comm,
                                            [MarshalAs(UnmanagedType.LPStr)] string filename,
                                            bool fastBaudrate,
                                            UInt32 breakMs);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "Flash")]
        private static extern bool Flash([MarshalAs(UnmanagedType.LPStr)] string cpu,
                                            [MarshalAs(UnmanagedType.LPStr)] string comm,
                                            [MarshalAs(UnmanagedType.LPStr)] string filename);
        /// <summary>
        /// The delegate is passed to native code, which can invoke it later during flashing.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetVerboseCallback")]
        private static extern void SetVerboseCallback(CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetProgressCallback")]
        private static extern void SetProgressCallback(CBProgress cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetLibraryVersion")]
        private static extern IntPtr GetLibraryVersion();

        /// <summary>
        /// Reads the DLL's version without needing an instance.
        /// </summary>
        public static string GetVersion()
        {
            // GetLibraryVersion returns a native char pointer, which the base helper pCharToString
            // turns into a managed string.
            return FuuLib.pCharToString(FuuLib_RL78UBL.GetLibraryVersion());
        }

        public FuuLib_RL78UBL(string cpu, string comm, string filename, bool fast_baudrate)
        {
            this.cpu = cpu;
            this.comm = comm;
            this.filename = filename;
            this.fast_baudrate = fast_baudrate;
        }

        /// <summary>
        /// The native FlashEx call returns only a bool, so any detail about what happened reaches
        /// the caller through the verbose and progress callbacks.
        /// </summary>
        public override bool Flash()
        {
            // The inherited deviceIsResetting flag selects the breakMs argument: 50 when the flag
            // is set, 0 otherwise.
            if (this.deviceIsResetting)
            {
                return FuuLib_RL78UBL.FlashEx(this.cpu, this.comm, this.filename, this.fast_baudrate, 50);
            }
            else
            {
                return FuuLib_RL78UBL.FlashEx(this.cpu, this.comm, this.filename, this.fast_baudrate, 0);
            }
        }

        /// <summary>
        /// The information callback stays on the managed side, while the other two are registered
        /// with rl78ubl.dll.
        /// </summary>
        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            FuuLib_RL78UBL.SetVerboseCallback(cbVerbose);
            FuuLib_RL78UBL.SetProgressCallback(cbProgress);
        }
    }

    public class FuuLib_RL78: FuuLib
    {
        // DLL import directives
        public const string DllName = "rl78flash.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "flashcore_RL78")]
        private static extern bool flashcore_RL78([MarshalAs(UnmanagedType.LPStr)] string device_name,
                                                      [MarshalAs(UnmanagedType.LPStr)] string firmware_file);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "flashcore_RL78_ex")]
        private static extern bool flashcore_RL78_ex([MarshalAs(UnmanagedType.LPStr)] string cpu_type,
                                                      [MarshalAs(UnmanagedType.LPStr)] string device_name,
                                                      [MarshalAs(UnmanagedType.LPStr)] string firmware_file,
                                                      bool erase_data);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetVerboseCallback")]
        private static extern void SetVerboseCallback(CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetProgressCallback")]
        private static extern void SetProgressCallback(CBProgress cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetLibraryVersion")]
        private static extern IntPtr GetLibraryVersion();

        public static string GetVersion()
        {
            // Same conversion as in FuuLib_RL78UBL, but applied to rl78flash.dll's version string.
            return FuuLib.pCharToString(FuuLib_RL78.GetLibraryVersion());
        }

        // FuuLib_RL78 additional behaviours
        private string m_str_cpu_type;
        private string m_str_device;
        private string m_str_source_path;

        public FuuLib_RL78(string str_cpu_type, string str_device, string str_path)
        {
            // Only this exact name is rewritten. For example, "RL78-G14/256" becomes "R5F104_J",
            // while any other CPU name is stored as given.
            if (str_cpu_type == "RL78-G14/256")
            {
                str_cpu_type = "R5F104_J";
            }

            m_str_cpu_type = str_cpu_type;
            m_str_device = str_device;
            m_str_source_path = str_path;
        }

        public override bool Flash()
        {
            // erase_data is fixed at false, so callers have no way to request a data erase.
            bool b_erase_data = false;
            return FuuLib_RL78.flashcore_RL78_ex(this.m_str_cpu_type, this.m_str_device, this.m_str_source_path, b_erase_data);
        }

        /// <summary>
        /// Same pattern as the other class, except that the callbacks are registered with
        /// rl78flash.dll.
        /// </summary>
        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            FuuLib_RL78.SetVerboseCallback(cbVerbose);
            FuuLib_RL78.SetProgressCallback(cbProgress);
        }


    }
}
