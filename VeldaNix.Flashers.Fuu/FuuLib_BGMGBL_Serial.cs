namespace VeldaNix.Flashers.Fuu
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>Class for Flasher Updater for SpringCore series</summary>
    public class FuuLib_BGMGBL_Serial : FuuLib
    {
        /// <summary>Name of DLLs</summary>
        public const string DllName = "bgmgbl.dll";
        private string m_str_device;
        private string m_str_source_path;

        /// <summary>
        /// The native library keeps this delegate as a plain function pointer, so the caller must
        /// keep the delegate object alive for as long as flashing can report; a collected delegate
        /// would crash the callback.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetVerboseCallback", CharSet = CharSet.Ansi)]
        private static extern void SetVerboseCallback(FuuLib.CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetProgressCallback", CharSet = CharSet.Ansi)]
        private static extern void SetProgressCallback(FuuLib.CBProgress cb);

        /// <summary>
        /// The native side returns a one-byte boolean, so the return value is marshalled as I1
        /// rather than the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlashEx", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool
        FlashEx([MarshalAs(UnmanagedType.LPStr)] string comm,
                [MarshalAs(UnmanagedType.LPStr)] string filename);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetLibraryVersion", CharSet = CharSet.Ansi)]
        private static extern System.IntPtr GetLibraryVersion();

        #region Public provided methods

        /// <summary>Get libary version number</summary>
        /// <remarks>
        /// Get libary version number
        /// </remarks>
        /// <returns>Version string</returns>
        public static string GetVersion()
        {
            // The library returns a pointer to an ANSI string that is converted here; the pointer
            // itself is not freed on this side.
            return pCharToString(GetLibraryVersion());
        }
        #endregion

        #region Internal Methods

        /// <summary>constructor</summary>
        /// <param name="str_device">COM port Number</param>
        /// <param name="str_path">File path to GBL</param>
        public FuuLib_BGMGBL_Serial(string str_device, string str_path)
        {
            this.m_str_device = str_device;

            this.m_str_source_path = str_path;
        }

        /// <summary>
        /// Internal implementation of flash. This is the real starting point !
        /// </summary>
        ///<returns>true on success</returns>
        public override bool Flash()
        {
            // The device string goes to the library unchanged, so it must already be in the form
            // FlashEx expects for the port.
            return FlashEx(m_str_device, this.m_str_source_path);
        }

        /// <summary>set call back funcitons for Verbose, information and progress</summary>
        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            // Only the information callback is stored on this object; verbose and progress go
            // straight to the native library, which holds them for every instance of this class.
            this.cbInformation = cbInformation;

            SetVerboseCallback(cbVerbose);
            SetProgressCallback(cbProgress);
        }
        #endregion
    }
}
