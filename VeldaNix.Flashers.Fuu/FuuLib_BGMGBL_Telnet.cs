namespace VeldaNix.Flashers.Fuu
{
    using System.IO;
    using VeldaNix.Flashers.Fuu.BGMGBL;

    /// <summary>Class for Flasher Updater for BGM1x</summary>
    public class FuuLib_BGMGBL_Telnet : FuuLib
    {
        private string m_str_gbl_path;

        private readonly BGMFlashProtocol telnetFlash;

        /// <summary>constructor</summary>
        /// <param name="address">Telnet address</param>
        /// <param name="telnet_password">Telnet password</param>
        /// <param name="gbl_path">File path to GBL</param>
        public FuuLib_BGMGBL_Telnet (string address, string telnet_password, string gbl_path)
        {
            m_str_gbl_path = gbl_path;
            // The session object is created once per updater and reused by every call to Flash.
            telnetFlash = new BGMFlashProtocol (address, telnet_password);
        }

        /// <summary>
        /// Internal implementation of flash. This is the real starting point !
        /// </summary>
        ///<returns>true on success</returns>
        public override bool Flash()
        {
            return telnetFlash.flashcore (m_str_gbl_path);
        }

        /// <summary>set call back funcitons for Verbose, information and progress</summary>
        public override void SetCallbacks (CBInformation cbInformation, CBVerbose cbVerbose, CBProgress cbProgress)
        {
            this.cbInformation = cbInformation;

            // Verbose and progress callbacks are handed to the session, while the information
            // callback stays on this object.
            telnetFlash.SetVerboseCallback (cbVerbose);
            telnetFlash.SetProgressCallback (cbProgress);
        }
    }
}
