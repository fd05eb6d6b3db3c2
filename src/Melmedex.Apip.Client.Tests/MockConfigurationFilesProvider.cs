/*
 * Points configuration lookups at three fixed files in the system temp folder, and lets tests
 * write those files before a Configuration reads them. The constructor only builds the paths, and
 * nothing is created until a Create method runs, so a test that creates no file exercises the
 * missing-file case. Dispose deletes whichever of the three exist, so each use is wrapped in using
 * to keep one test's files out of the next. Because the paths are fixed names, every instance
 * shares the same three files.
 */
using System;
using System.IO;

namespace Melmedex.Apip.Client.Tests
{
    public class MockConfigurationFilesProvider : IConfigurationFilesProvider, IDisposable
    {
        #region Fields
        private string _globalConfigFile;
        private string _regionConfigFile;
        private string _userConfigFile;
        #endregion End of Fields

        #region Initialization
        public MockConfigurationFilesProvider()
        {
            _globalConfigFile = Path.Combine(Path.GetTempPath(), "ApipConfig.txt");
            _userConfigFile = Path.Combine(Path.GetTempPath(), "ApipUserConfig.txt");
            _regionConfigFile = Path.Combine(Path.GetTempPath(), "ApipRegionConfig.xml");
        }
        #endregion End of Initialization

        #region Public Methods
        public string GetGlobalConfigurationFilePath()
        {
            return _globalConfigFile;
        }

        public string GetRegionConfigurationFilePath()
        {
            return _regionConfigFile;
        }

        public string GetUserConfigurationFilePath()
        {
            return _userConfigFile;
        }
        #endregion End of Public Methods

        #region Internal Testing Methods
        internal void CreateGlobalConfigFile(string fileText)
        {
            // StreamWriter replaces any existing file here, so each call leaves exactly the given
            // text rather than appending to an earlier test's content.
            using (StreamWriter file = new StreamWriter(_globalConfigFile))
            {
                file.Write(fileText);
            }
        }

        internal void CreateUserConfigFile(string fileText)
        {
            using (StreamWriter file = new StreamWriter(_userConfigFile))
            {
                file.Write(fileText);
            }
        }

        internal void CreateRegionConfigFile(string geoID, string timeZone)
        {
            // The geoid and the timezone both go inside the blocked element, and the timezone is
            // written twice. The server value is fixed, and TestConfiguration expects to get it
            // back from GetAnalyticsServerUrl.
            string textBlob = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
                    <analytics>
                        <server>analytics.example/Endpoint</server>
                        <blocked>
                            <geoid>{0}</geoid>
                            <tzone>{1}</tzone>
                            <tzone>{1}</tzone>
                        </blocked>
                    </analytics>", geoID, timeZone);
            using (StreamWriter file = new StreamWriter(_regionConfigFile))
            {
                file.Write(textBlob);
            }
        }
        #endregion End of Internal Testing Methods

        #region IDisposable
        public void Dispose()
        {
            // The existence checks let Dispose run after a test that created only some of the
            // files, or none at all.
            if (File.Exists(_globalConfigFile))
                File.Delete(_globalConfigFile);
            if (File.Exists(_regionConfigFile))
                File.Delete(_regionConfigFile);
            if (File.Exists(_userConfigFile))
                File.Delete(_userConfigFile);
        }
        #endregion End of IDisposable

    }
}
