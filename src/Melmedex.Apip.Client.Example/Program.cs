/*
 * Main asks the user for consent when no user file exists in the folder given as the first
 * argument, then collects and sends data only if the global, user and region checks all pass. If
 * they pass, it reads the server address from the region file and starts ApipClient, which caches
 * system information. It then adds each remaining key=value argument as an int, bool or text item,
 * and Stop sends everything. The two classes below supply fixed file paths and a fixed application
 * identity.
 */
using System;
using System.IO;

namespace Melmedex.Apip.Client.Example
{
    /// <summary>
    /// The shortest host application: asks Configuration whether it may collect, then sends the key=value items.
    /// Run as: dotnet run --project src/Melmedex.Apip.Client.Example -- CONFIG_FOLDER [key=value ...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The config folder argument is required: with no arguments, args[0] throws
            // IndexOutOfRangeException before any file is read.
            Configuration config = new Configuration(new ExampleConfigurationFilesProvider(args[0]));
            if (!config.HasUserConfiguration)
            {
                Console.Write("Join the Melmedex Product Improvement Program? (y/n) ");
                string answer = Console.ReadLine();
                // Only an answer starting with y or Y after trimming counts as yes. Empty input,
                // "no" or end of input (null) save "off", so the user file exists afterwards
                // either way and the question is not asked again.
                config.SaveUserSetting(answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase));
            }

            // Each property reads its file again on every access, so the values are read once here
            // and the printed values are the ones tested.
            bool allowedByGlobal = config.IsAllowedByGlobalConfiguration;
            bool enabledByUser = config.IsEnabledByUser;
            bool allowedInRegion = config.IsAllowedInRegion;
            Console.WriteLine("IsAllowedByGlobalConfiguration: " + allowedByGlobal);
            Console.WriteLine("IsEnabledByUser: " + enabledByUser);
            Console.WriteLine("IsAllowedInRegion: " + allowedInRegion);
            if (!allowedByGlobal || !enabledByUser || !allowedInRegion)
            {
                Console.WriteLine("Nothing is sent.");
                return;
            }

            // GetAnalyticsServerUrl gives an empty string when the region file or its server
            // element is missing, and that value is passed on as it is.
            ExampleClientInfo clientInfo = new ExampleClientInfo(config.GetAnalyticsServerUrl());
            ApipClient client = new ApipClient(clientInfo);
            // Start runs before the arguments are added, and AddData overwrites by key, so an
            // argument such as Country=XYZ replaces the collected value.
            client.Start();
            for (int i = 1; i < args.Length; i++)
            {
                // A count of 2 keeps any later '=' in the value: "a=b=c" gives key "a" and value
                // "b=c". An argument with no '=' gets an empty value, which fails both parses and
                // is sent as empty text.
                string[] pair = args[i].Split('=', 2);
                string value = pair.Length > 1 ? pair[1] : string.Empty;
                int number;
                bool flag;
                // The int parse is tried first, so "1" is sent as 1. "true" or "False" go through
                // AddData(bool) and are sent as 1 or 0.
                if (int.TryParse(value, out number))
                    client.AddData(pair[0], number);
                else if (bool.TryParse(value, out flag))
                    client.AddData(pair[0], flag);
                else
                    client.AddData(pair[0], value);
            }
            // A failed post is only traced inside SendAll, so the line below prints even when
            // nothing arrived.
            client.Stop();
            Console.WriteLine("Sent to " + clientInfo.AnalyticsServerUrl);
        }
    }

    /// <summary>
    /// Puts all three configuration files directly in one folder under fixed file names.
    /// </summary>
    public class ExampleConfigurationFilesProvider : IConfigurationFilesProvider
    {
        private string _folder;

        public ExampleConfigurationFilesProvider(string folder)
        {
            _folder = folder;
        }

        public string GetGlobalConfigurationFilePath()
        {
            return Path.Combine(_folder, "ApipConfig.txt");
        }

        public string GetRegionConfigurationFilePath()
        {
            return Path.Combine(_folder, "ApipRegionConfig.xml");
        }

        public string GetUserConfigurationFilePath()
        {
            return Path.Combine(_folder, "ApipUserConfig.txt");
        }
    }

    /// <summary>
    /// The server address is stored without a scheme; SendAll adds it, and UseSsl being false makes
    /// it plain HTTP.
    /// </summary>
    public class ExampleClientInfo : IApipClientInfo
    {
        private string _analyticsServerUrl;

        public ExampleClientInfo(string analyticsServerUrl)
        {
            _analyticsServerUrl = analyticsServerUrl;
        }

        public string ApplicationName
        {
            get { return "Melmedex.Apip.Client.Example"; }
        }

        public string ApplicationVersion
        {
            get { return "1.0"; }
        }

        public string ApplicationGuid
        {
            get { return "5B0E4C2A-7D1F-4E8B-9A63-2F4D8C1E7B90"; }
        }

        public string AnalyticsServerUrl
        {
            get { return _analyticsServerUrl; }
        }

        public bool UseSsl
        {
            get { return false; }
        }
    }
}
