using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using VeldaNix.LibCs;

namespace Fuu.Classes
{
    /// <summary>
    /// Class used to get the versions of a firmware
    /// </summary>
    class FirmwaresRequester
    {
        /// <summary>
        /// To keep track of the ID of the firmware which the versions are requested
        /// </summary>
        private string requestedFirmwareId = "";

        /// <summary>
        /// Constructo, sets the firmware ID
        /// </summary>
        /// <param name="firmwareId">The firmware ID</param>
        public FirmwaresRequester(string firmwareId)
        {
            requestedFirmwareId = firmwareId;
        }

        /// <summary>
        /// Launch a request in order to get the list of all of the available firmware's versions
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="firmwareId">the ID of the firmware</param>
        public void GetList(DataReceivedCallback callback, string firmwareId = "")
        {
            // Building the URL request
            string requestUrl = AppConfig.ReadSettingString("FirmwaresUrl", baseUrl);
            // An empty argument falls back to the id given to the constructor.
            if (firmwareId.Equals(""))
            {
                requestUrl += requestedFirmwareId;
            }
            else
            {
                requestUrl += firmwareId;
            } 

            // A later call replaces this callback, including for a request that is still running.
            _data_received_callback = callback;

            // Launching the non-blocking request
            comThread = new Thread(
                () => this.BackgroundGet(requestUrl)
            );
            comThread.Start();
        }

        /// <summary>
        /// Base download url for the firmware API
        /// </summary>
        private const string baseUrl = @"https://files.vendor.example/api/firmwares-versions.php?p=";
        /// <summary>
        /// Background thread for non-blocking HTTP request
        /// </summary>
        private Thread comThread;
        /// <summary>
        /// Function to call back once the data are received
        /// </summary>
        private DataReceivedCallback _data_received_callback;
        /// <summary>
        /// Async callbakc delegate
        /// </summary>
        /// <param name="firmwares">The received list of firmwares</param>
        public delegate void DataReceivedCallback(List<OnlineFirmware> firmwares);

        /// <summary>
        /// Request and get the list of firmwares for a particular package
        /// </summary>
        /// <param name="requestUrl">The URL to request</param>
        void BackgroundGet(string requestUrl)
        {
            // Stays empty if every attempt fails, and the empty string is then handed to the JSON
            // parser below.
            string response = "";
            try
            {
                // USing WebRequest to get the associated JSON list of all of the available firmware's versions
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                // Up to three attempts, each failure followed by a one second pause, so giving up
                // takes about three seconds plus the request timeouts.
                int nbTries = 3;
                bool success = false;
                while (!success && nbTries > 0)
                {
                    try
                    {
                        using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                        {
                            response = streamReader.ReadToEnd();
                            success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Runs on the background thread and is shown once for each failed attempt,
                        // so a full failure reports three times.
                        FuuUtils.ShowError("Error while searching for a list of firmware's versions: " + ex.ToString(), "Error", MessageBoxIcon.Error);
                        nbTries--;
                        Thread.Sleep(1000);
                        // A request object is used only once: the next try gets a new one.
                        request = (HttpWebRequest)WebRequest.Create(requestUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when the request itself cannot be created, for example from a
                // malformed URL; the retry loop is then skipped.
                FuuUtils.ShowError("Error while searching for a list of firmware's versions: " + ex.ToString(), "Error", MessageBoxIcon.Error);
            }

            // And finally parsing the JSON to get the Firmwares Online list
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var firmwaresList = serializer.Deserialize<List<OnlineFirmware>>(response);
                if (_data_received_callback != null)
                {
                    // Invoked on the background thread, so a callback that touches Windows Forms
                    // controls must marshal back to the UI thread.
                    _data_received_callback(firmwaresList);
                }
            }
            catch (Exception ex)
            {
                FuuUtils.ShowError("Error while parsing JSON: " + ex.ToString(), "Error", MessageBoxIcon.Error);
                // Only this request fails: the caller gets no list.
                if (_data_received_callback != null)
                {
                    _data_received_callback(null);
                }
            }
        }
    }
}
