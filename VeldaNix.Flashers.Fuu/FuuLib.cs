/*
 * Abstract base for flashing back ends: the constructor binds the subclass's Flash override to a
 * cdecl delegate, and two flags record a device reset and a skipped flash for callers to query.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaNix.Flashers.Fuu
{
    public abstract class FuuLib
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool flashcore_delegate();
        public delegate void CBInformation(string line);
        public delegate void CBVerbose(string line);
        public delegate void CBProgress(string percent);

        /// <summary>
        /// Holds a delegate to the virtual Flash, so invoking it runs the derived override; the
        /// Cdecl attribute sets its calling convention when marshaled to native code.
        /// </summary>
        protected readonly flashcore_delegate flashDelegate;

        protected CBInformation cbInformation;
        protected bool deviceIsResetting;
        protected bool flashWasNotRequired;

        public abstract bool Flash();
        public abstract void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress);

        public FuuLib()
        {
            flashDelegate = Flash;
        }

        public void DeviceIsResetting()
        {
            deviceIsResetting = true;
        }

        public virtual bool MustRunElevated()
        {
            return false;
        }

        public virtual bool Cancel()
        {
            return false;
        }

        public bool FlashWasNotRequired()
        {
            return flashWasNotRequired;
        }

        /// <summary>
        /// Copies a null-terminated ANSI string out of native memory; a zero pointer gives null.
        /// </summary>
        protected static string pCharToString(IntPtr ptr)
        {
            return Marshal.PtrToStringAnsi(ptr);
        }
    }
}
