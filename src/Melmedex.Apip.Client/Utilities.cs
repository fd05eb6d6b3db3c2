/*
 * Utilities is a set of stateless static helpers, each reading one fact from the running system or
 * the .NET runtime. Configuration uses the geo id and the time zone for the region check.
 * ApipClient.Start uses the rest as the system information it sends. The WMI helpers return an
 * empty string wherever WMI is unavailable.
 */
using System;
using System.Globalization;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Melmedex.Apip.Client
{
    /// <summary>
    /// Reads the region and the system information that is sent with the usage data.
    /// </summary>
    public static class Utilities
    {
        #region Public Methods
        public static int GetGeoID()
        {
            // Follows the current user's region setting; Configuration compares it as decimal text
            // with the geoid elements.
            return RegionInfo.CurrentRegion.GeoId;
        }

        public static string GetIso3CountryCode()
        {
            // The ISO 3166 three-letter code, for example "DEU".
            return RegionInfo.CurrentRegion.ThreeLetterISORegionName;
        }

        public static string GetTimezone()
        {
            // The id format depends on the platform, for example Windows names or IANA ids, so
            // tzone entries must use the host's format to match.
            return TimeZoneInfo.Local.Id;
        }

        public static bool IsUserOnMelmedexNetwork()
        {
            // True when the machine's DNS domain ends with the given suffix in any case; an empty
            // domain gives false.
            return IPGlobalProperties.GetIPGlobalProperties().DomainName.EndsWith("melmedex.com", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetProcessorName()
        {
            return GetWmiName("Win32_Processor");
        }

        public static string GetGraphicsCardName()
        {
            return GetWmiName("Win32_VideoController");
        }

        public static int GetTotalPhysicalMemoryInGB()
        {
            // Rounds to the nearest whole GB: 17179869184 bytes is exactly 16, and 15.6 GB gives
            // 16. The value is what the GC reports as available, which a container limit can
            // lower.
            return (int)Math.Round(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024.0 * 1024.0));
        }

        public static string GetOperatingSystemName()
        {
            return RuntimeInformation.OSDescription;
        }
        #endregion End of Public Methods

        #region Private Methods
#pragma warning disable CA1416 // WMI is Windows only; elsewhere the catch below answers
        /// <summary>
        /// Returns the Name of the first instance found, such as the first processor or first video
        /// controller.
        /// </summary>
        private static string GetWmiName(string wmiClass)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        // Convert.ToString turns a null Name into an empty string. Returning
                        // inside the loop still disposes the searcher through using.
                        return Convert.ToString(item["Name"]);
                    }
                }
            }
            catch (Exception)
            {
                // WMI is missing: off Windows System.Management throws PlatformNotSupportedException.
            }
            // Reached when the query finds no instance or throws.
            return string.Empty;
        }
#pragma warning restore CA1416
        #endregion End of Private Methods
    }
}
