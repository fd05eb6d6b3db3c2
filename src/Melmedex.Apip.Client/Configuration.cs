/*
 * Configuration answers the opt-in questions by reading the files at the provider's paths on every
 * access, without caching anything. The global and user files are text with a SettingName=value
 * line. The region file is XML listing blocked geo ids and time zones plus the server address. The
 * global file allows collection unless it says "off", the user file enables it only with "on", and
 * the region file allows it unless the current geo id or time zone is listed. SaveUserSetting
 * writes the user file whose existence HasUserConfiguration checks.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Melmedex.Apip.Client
{
    /// <summary>
    /// The machine's and the user's opt-in settings and the blocked regions, read from the files whenever asked.
    /// </summary>
    public class Configuration
    {
        #region Fields
        /// <summary>
        /// The key looked up in the global and user files and written to the user file.
        /// </summary>
        private const string SettingName = "MELMEDEXProductImprovementProgram";
        private IConfigurationFilesProvider _filesProvider;
        #endregion End of Fields

        #region Initialization
        public Configuration(IConfigurationFilesProvider filesProvider)
        {
            _filesProvider = filesProvider;
        }
        #endregion End of Initialization

        #region Public Properties
        public bool IsAllowedByGlobalConfiguration
        {
            // A missing file, a missing line or any value except exactly "off" allows collection;
            // the comparison is case-sensitive, so "OFF" allows.
            get { return ReadSetting(_filesProvider.GetGlobalConfigurationFilePath()) != "off"; }
        }

        public bool IsEnabledByUser
        {
            // Only exactly "on" enables collection; a missing file or missing line gives false.
            get { return ReadSetting(_filesProvider.GetUserConfigurationFilePath()) == "on"; }
        }

        public bool HasUserConfiguration
        {
            // Checks only that the file exists: a file without the setting still counts, and
            // IsEnabledByUser is then false.
            get { return File.Exists(_filesProvider.GetUserConfigurationFilePath()); }
        }

        public bool IsAllowedInRegion
        {
            get
            {
                XDocument region = ReadRegionConfiguration();
                if (region == null)
                    return true;
                string geoID = Utilities.GetGeoID().ToString();
                string timeZone = Utilities.GetTimezone();
                // geoid and tzone elements anywhere in the document match by trimmed text. For
                // example, a GeoId of 42 is blocked by "<geoid> 42 </geoid>".
                return !region.Descendants("geoid").Any(e => e.Value.Trim() == geoID)
                    && !region.Descendants("tzone").Any(e => e.Value.Trim() == timeZone);
            }
        }
        #endregion End of Public Properties

        #region Public Methods
        public string GetAnalyticsServerUrl()
        {
            XDocument region = ReadRegionConfiguration();
            // Only the first server element anywhere in the document is used.
            XElement server = region == null ? null : region.Descendants("server").FirstOrDefault();
            return server == null ? string.Empty : server.Value.Trim();
        }

        public void SaveUserSetting(bool isEnabled)
        {
            // Replaces the whole user file with this single line.
            File.WriteAllText(_filesProvider.GetUserConfigurationFilePath(), SettingName + "=" + (isEnabled ? "on" : "off"));
        }
        #endregion End of Public Methods

        #region Private Methods
        private static string ReadSetting(string path)
        {
            if (!File.Exists(path))
                return null;
            foreach (string line in File.ReadAllLines(path))
            {
                // All whitespace is removed first, so "Name = on" matches. The match is
                // case-sensitive, and the first matching line wins.
                string entry = Regex.Replace(line, @"\s", string.Empty);
                if (entry.StartsWith(SettingName + "="))
                    return entry.Substring(SettingName.Length + 1);
            }
            return null;
        }

        private XDocument ReadRegionConfiguration()
        {
            string path = _filesProvider.GetRegionConfigurationFilePath();
            // XDocument.Load throws on malformed XML, and neither caller catches the exception.
            return File.Exists(path) ? XDocument.Load(path) : null;
        }
        #endregion End of Private Methods
    }
}
