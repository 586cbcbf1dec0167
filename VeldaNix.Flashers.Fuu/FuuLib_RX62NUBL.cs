/*
 * Wraps the RX62N flashing routine in the FuuLib interface: the constructor stores a source path
 * and an address, and Flash passes both unchanged to flashcore_RX62N_core.
 */
using System.Windows.Forms;

namespace VeldaNix.Flashers.Fuu
{
    public partial class FuuLib_RX62NUBL : FuuLib
    {
        public static string GetVersion()
        {
            return pCharToString(GetLibraryVersion());
        }

        public FuuLib_RX62NUBL(string str_path, string str_address)
        {
            m_str_source_path = str_path;
            m_str_ip_address = str_address;
        }

        public override bool MustRunElevated()
        {
            // Elevation is requested for every instance, whatever path or address was given.
            return true;
        }

        public override bool Flash()
        {
            return flashcore_RX62N_core(m_str_source_path, m_str_ip_address);
        }

        public override void SetCallbacks(CBInformation cbInformation, CBVerbose cbVerbose,
            CBProgress cbProgress)
        {
            // The information callback is kept in a field, while the verbose and progress
            // callbacks are handed to setter methods.
            this.cbInformation = cbInformation;
            SetVerboseCallback(cbVerbose);
            SetProgressCallback(cbProgress);
        }
    }
}
