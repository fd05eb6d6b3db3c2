/*
 * ApipClient keeps the items to send in a map from key to text. Start fills it with system
 * information from Utilities, AddData adds or overwrites entries (ints as decimal text, bools as 1
 * or 0), and Stop calls SendAll. SendAll builds CSV text: three identity lines from
 * IApipClientInfo, then one key,value line per item. It empties the cache and then either writes
 * the text to a file in debug mode or posts it to the server. The debug settings only take effect
 * if they are set before the send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Melmedex.Apip.Client
{
    /// <summary>
    /// Collects usage data and system information and sends them as CSV to the analytics server,
    /// or in debug mode writes them to files in the debug dump folder.
    /// </summary>
    public class ApipClient
    {
        #region Fields
        /// <summary>
        /// Static, so every client instance shares this one HttpClient.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private IApipClientInfo _clientInfo;
        /// <summary>
        /// Holds one value per key, and a later AddData with the same key wins. Dictionary does not
        /// guarantee enumeration order, so the item lines may not follow the order in which they
        /// were added.
        /// </summary>
        private Dictionary<string, string> _cache = new Dictionary<string, string>();
        private bool _debugMode;
        private string _debugDumpFolderPath;
        #endregion End of Fields

        #region Initialization
        public ApipClient(IApipClientInfo clientInfo)
        {
            _clientInfo = clientInfo;
        }
        #endregion End of Initialization

        #region Public Methods
        public void SetEnableDebugMode(bool enable)
        {
            _debugMode = enable;
        }

        /// <summary>
        /// SendAll reads this only in debug mode, as the folder the CSV file is written to.
        /// </summary>
        public void SetDebugDumpFolderPath(string folderPath)
        {
            _debugDumpFolderPath = folderPath;
        }

        public void Start()
        {
            AddData("OperatingSystem", Utilities.GetOperatingSystemName());
            AddData("Processor", Utilities.GetProcessorName());
            AddData("GraphicsCard", Utilities.GetGraphicsCardName());
            AddData("PhysicalMemoryGB", Utilities.GetTotalPhysicalMemoryInGB());
            AddData("Country", Utilities.GetIso3CountryCode());
            AddData("OnMelmedexNetwork", Utilities.IsUserOnMelmedexNetwork());
        }

        public void Stop()
        {
            SendAll();
        }

        public void AddData(string key, string value)
        {
            // A null key is ignored. A null value is stored and appears as nothing after the
            // comma, because string concatenation treats null as empty.
            if (key != null)
                _cache[key] = value;
        }

        public void AddData(string key, int value)
        {
            AddData(key, value.ToString());
        }

        public void AddData(string key, bool value)
        {
            // true becomes 1 and then the text "1"; false becomes "0".
            AddData(key, value ? 1 : 0);
        }

        public void SendAll()
        {
            // With nothing cached, no identity lines are sent either, so a second SendAll does
            // nothing until new items are added.
            if (_cache.Count == 0)
                return;
            StringBuilder csv = new StringBuilder();
            csv.AppendLine("ApplicationName," + _clientInfo.ApplicationName);
            csv.AppendLine("ApplicationVersion," + _clientInfo.ApplicationVersion);
            csv.AppendLine("ApplicationGuid," + _clientInfo.ApplicationGuid);
            foreach (KeyValuePair<string, string> item in _cache)
            {
                // Key and value are joined as they stand with a single comma, for example
                // "Country,DEU".
                csv.AppendLine(item.Key + "," + item.Value);
            }
            // The cache is cleared before sending, so the items are gone whether or not the post
            // succeeds; nothing is retried.
            _cache.Clear();

            if (_debugMode)
            {
                // The file is named from the local time down to milliseconds. In debug mode
                // nothing is posted, and a write failure is outside the try below, so it reaches
                // the caller.
                string fileName = "analytics_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";
                File.WriteAllText(Path.Combine(_debugDumpFolderPath, fileName), csv.ToString());
                return;
            }
            // AnalyticsServerUrl must carry no scheme, because the scheme comes from UseSsl.
            string url = (_clientInfo.UseSsl ? "https://" : "http://") + _clientInfo.AnalyticsServerUrl;
            try
            {
                // Blocks the calling thread until the server answers.
                using (HttpResponseMessage response = _httpClient.PostAsync(url, new StringContent(csv.ToString(), Encoding.UTF8, "text/csv")).GetAwaiter().GetResult())
                {
                    // A non-success status throws HttpRequestException, which the catch below
                    // handles like a network failure.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                // Send failures are only traced, never thrown to the caller.
                Trace.TraceError("Melmedex APIP: sending to " + url + " failed: " + e.Message);
            }
        }
        #endregion End of Public Methods
    }
}
