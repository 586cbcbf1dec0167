// Stand-in for the maker's VeldaNix.RFIDScanner library: the scanner lines of the bench are the scanners.
using System.Collections.Generic;
using VeldaNix.Stubs.Devices;

namespace VeldaNix.RFIDScanner
{
    public class RFIDScanner
    {
        // serial number of the connected scanner, null when not connected
        private string serialNumber;

        /// <summary>
        /// Connect to the index-th scanner that is not in DFU mode.
        /// </summary>
        public bool Connect(int index)
        {
            List<string[]> lines = Bench.Lines("scanner", true);
            serialNumber = (index >= 0 && index < lines.Count) ? lines[index][2] : null;
            return serialNumber != null;
        }

        public void EnterFlashMode()
        {
            if (serialNumber != null)
            {
                Bench.SwitchToDfu(serialNumber);
            }
        }
    }
}
