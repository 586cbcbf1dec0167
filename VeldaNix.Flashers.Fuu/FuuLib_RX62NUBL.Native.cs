/*
 * Binds the cdecl entry points of rx62nubl.dll (a flash routine taking a source path and an
 * address, two callback setters and a version query) and holds the path and address strings that
 * an instance passes to that routine.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu
{
    /// <summary>
    /// The fields and the RX62N UBL library imports of this back-end, which flashes over the
    /// network.
    /// </summary>
    public partial class FuuLib_RX62NUBL
    {
        private string m_str_source_path;
        private string m_str_ip_address;

        public const string DllName = "rx62nubl.dll";

        /// <summary>
        /// Both strings reach the library as null-terminated ANSI pointers, and a null string
        /// arrives as a null pointer.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "flashcore_RX62N_core")]
        private static extern bool flashcore_RX62N_core([MarshalAs(UnmanagedType.LPStr)] string path,
                                                        [MarshalAs(UnmanagedType.LPStr)] string address);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetVerboseCallback")]
        private static extern void SetVerboseCallback(CBVerbose cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetProgressCallback")]
        private static extern void SetProgressCallback(CBProgress cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetLibraryVersion")]
        private static extern IntPtr GetLibraryVersion();
    }
}
