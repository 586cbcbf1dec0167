/*
 * Plain data holder pairing a firmware version string with a url string.
 */
using System.Web.Script.Serialization;

namespace Fuu.Classes
{
    public class OnlineFirmware
    {

		public string version { get; set; }
		public string url { get; set; }

	}

}
