/*
 * Provides two FuuLib flashers for BGM GBL firmware. One hands a device name and a file path to
 * the native bgmgbl.dll, and the other runs BGMFlashProtocol over Telnet. In both, SetCallbacks
 * keeps the information callback on the instance and routes the verbose and progress callbacks to
 * whatever does the flashing, and Flash returns that flasher's result.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu.BGMGBL {

    public class FuuLib_BGMGBL_Serial : FuuLib
    {
        /// <summary>
        /// Every native entry point below is imported from this library with the cdecl convention
        /// and ANSI strings.
        /// </summary>
        public const string DllName = "bgmgbl.dll";

        private string m_str_device;
        private string m_str_source_path;

        // void		SetVerboseCallback(void (*CBVerbose)(char* str));
        [DllImport(FuuLib_BGMGBL_Serial.DllName, EntryPoint = "SetVerboseCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern private void SetVerboseCallback(CBVerbose cb);

        // void		SetProgressCallback(void (*CBProgress)(char* str));
        [DllImport(FuuLib_BGMGBL_Serial.DllName, EntryPoint = "SetProgressCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern private void SetProgressCallback(CBProgress cb);

        // bool		FlashEx(char* Comm, char* filename);
        [DllImport(FuuLib_BGMGBL_Serial.DllName, EntryPoint = "FlashEx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool FlashEx([MarshalAs(UnmanagedType.LPStr)] string comm, [MarshalAs(UnmanagedType.LPStr)] string filename);

        /*
         * Get the DLL version.
         * The procedure returns a pointer to a constant string (do not try to
         * modify it nor to free it).
         * */
        // char*	GetLibraryVersion();
        [DllImport(FuuLib_BGMGBL_Serial.DllName, EntryPoint = "GetLibraryVersion", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern private IntPtr GetLibraryVersion();

        /// <summary>
        /// Converts the library's constant version string to a managed string.
        /// </summary>
        public static string GetVersion()
        {
            return pCharToString(FuuLib_BGMGBL_Serial.GetLibraryVersion());
        }

        public FuuLib_BGMGBL_Serial(string str_device, string str_path)
        {
            m_str_device = str_device;
            m_str_source_path = str_path;
        }

        public override bool Flash()
        {
            // Passes both strings to the native FlashEx as ANSI C strings, and returns its
            // one-byte boolean result as is.
            return FlashEx(m_str_device, m_str_source_path);
        }

        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            // The verbose and progress delegates are handed to native code; only cbInformation is
            // kept on this instance.
            SetVerboseCallback(cbVerbose);
            SetProgressCallback(cbProgress);
        }

    }

    public class FuuLib_BGMGBL_Telnet : FuuLib
    {
        private string m_str_gbl_path;
        /// <summary>
        /// Holds the address and the password; the file path is passed in only when Flash runs.
        /// </summary>
        private readonly BGMFlashProtocol telnetFlash;
      
        public FuuLib_BGMGBL_Telnet(string address, string telnet_password, string gbl_path)
        {
            m_str_gbl_path = gbl_path;
            this.telnetFlash = new BGMFlashProtocol(address, telnet_password);
        }

        public override bool Flash()
        {
            // Connects, flashes and disconnects within this one call. SetCallbacks must come
            // first, because flashcore invokes verbose and progress without checking them.
            return this.telnetFlash.flashcore(this.m_str_gbl_path);
        }

        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;
            this.telnetFlash.SetVerboseCallback(cbVerbose);
            this.telnetFlash.SetProgressCallback(cbProgress);
        }
    }
}
