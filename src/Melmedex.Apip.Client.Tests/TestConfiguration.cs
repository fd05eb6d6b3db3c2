/*
 * Checks how Configuration reads three settings files through MockConfigurationFilesProvider. The
 * global and user files each hold a single program=on/off line, and the region XML holds a server
 * address plus blocked geoid and timezone values. Each test writes only the files it needs inside
 * a using block, builds a fresh Configuration afterwards, and reads one property; disposal then
 * deletes the files. The region tests pair this machine's real geoid and timezone with copies
 * spoiled by a Junk suffix, showing that a match on either value blocks the region. Missing files
 * allow the program globally and in the region but leave the user setting off.
 */
using NUnit.Framework;

namespace Melmedex.Apip.Client.Tests
{
    [TestFixture]
    public class TestConfiguration
    {
        /// <summary>
        /// The same two lines serve the global and the user file, and only the on/off value differs
        /// between them.
        /// </summary>
        private const string APIPON = @"MELMEDEXProductImprovementProgram=on";
        private const string APIPOFF = @"MELMEDEXProductImprovementProgram=off";

        /// <summary>
        /// Each case writes one line, and on is expected to read as true and off as false.
        /// </summary>
        [TestCase(APIPON, true), TestCase(APIPOFF, false)]
        public void Test_IsAllowedByGlobalConfiguration(string configText, bool expected)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                configFile.CreateGlobalConfigFile(configText);
                // The Configuration is built only after the file has been written, and every test
                // here keeps that order.
                Configuration config = new Configuration(configFile);
                Assert.AreEqual(expected, config.IsAllowedByGlobalConfiguration);
            }
        }

        [TestCase(APIPON, true), TestCase(APIPOFF, false)]
        public void Test_IsEnabledByUser(string configText, bool expected)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                configFile.CreateUserConfigFile(configText);
                Configuration config = new Configuration(configFile);
                Assert.AreEqual(expected, config.IsEnabledByUser);
            }
        }

        /// <summary>
        /// Spaces inside the key and around both the = sign and the value are expected to be
        /// ignored. So MELMEDEX Product Improvement Program = off still reads as off, and the first
        /// case still reads as on.
        /// </summary>
        [TestCase(@"MELMEDEXProduct ImprovementProgram=  on", true), TestCase(@"  MELMEDEXProductImprovement Program=    off", false), TestCase(@"  MELMEDEX  Product  Improvement Program   =    off  ", false)]
        public void Test_IsEnabledByUser_With_Extra_WhiteSpaces_In_Configuration_File_Entry(string configText, bool expected)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                configFile.CreateUserConfigFile(configText);
                Configuration config = new Configuration(configFile);
                Assert.AreEqual(expected, config.IsEnabledByUser);
            }
        }

        [Test]
        public void Test_IsAllowedInRegion_Using_Current_GeoID_And_TimeZone()
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // Both of this machine's values are listed as blocked, so the region must be
                // disallowed.
                configFile.CreateRegionConfigFile(Utilities.GetGeoID().ToString(), Utilities.GetTimezone());
                Configuration config = new Configuration(configFile);
                Assert.IsFalse(config.IsAllowedInRegion);
            }
        }

        [Test]
        public void Test_IsAllowedInRegion_Using_Fake_GeoID_And_Current_TimeZone()
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // Appending Junk stops the geoid from matching this machine, yet the real timezone
                // on its own still blocks the region.
                configFile.CreateRegionConfigFile(Utilities.GetGeoID().ToString() + "Junk", Utilities.GetTimezone());
                Configuration config = new Configuration(configFile);
                Assert.IsFalse(config.IsAllowedInRegion);
            }
        }

        [Test]
        public void Test_IsAllowedInRegion_Using_Fake_GeoID_And_Fake_TimeZone()
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // Only when neither the geoid nor the timezone matches this machine is the region
                // allowed.
                configFile.CreateRegionConfigFile(Utilities.GetGeoID().ToString() + "Junk", Utilities.GetTimezone() + "Junk");
                Configuration config = new Configuration(configFile);
                Assert.IsTrue(config.IsAllowedInRegion);
            }
        }

        [Test]
        public void Test_IsAllowedInRegion_Using_Current_GeoID_And_Fake_TimeZone()
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // The real geoid on its own blocks the region even though the timezone does not
                // match.
                configFile.CreateRegionConfigFile(Utilities.GetGeoID().ToString(), Utilities.GetTimezone() + "Junk");
                Configuration config = new Configuration(configFile);
                Assert.IsFalse(config.IsAllowedInRegion);
            }
        }

        [TestCase(true), TestCase(false)]
        public void Test_SaveUserSetting(bool isEnabled)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // No user file exists beforehand, so SaveUserSetting has to create it, and the
                // same instance is then expected to report the saved value.
                Configuration config = new Configuration(configFile);
                config.SaveUserSetting(isEnabled);
                Assert.AreEqual(isEnabled, config.IsEnabledByUser);
            }
        }

        /// <summary>
        /// The cases cover replacing on with off and off with on, as well as saving the value the
        /// file already holds.
        /// </summary>
        [
        TestCase(APIPON, true),
        TestCase(APIPOFF, false),
        TestCase(APIPON, false),
        TestCase(APIPOFF, true)
        ]
        public void Test_SaveUserSetting_To_An_Existing_UserConfigFile(string userConfig, bool isEnabled)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                configFile.CreateUserConfigFile(userConfig);
                Configuration config = new Configuration(configFile);
                config.SaveUserSetting(isEnabled);
                Assert.AreEqual(isEnabled, config.IsEnabledByUser);
            }
        }

        [
        TestCase(true),
        TestCase(false)
        ]
        public void Test_HasUserConfiguration(bool createFile)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                // HasUserConfiguration is compared with whether the file was written, not with its
                // content, since the file always says on here.
                if (createFile)
                {
                    configFile.CreateUserConfigFile(APIPON);
                }
                Configuration config = new Configuration(configFile);
                Assert.AreEqual(createFile, config.HasUserConfiguration);
            }
        }

        [
        TestCase(true),
        TestCase(false)
        ]
        public void Test_GetAnalyticsServerUrl(bool createFile)
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                if (createFile)
                {
                    // The server value comes from the fixed text in CreateRegionConfigFile, so the
                    // geoid and timezone written here do not affect it.
                    configFile.CreateRegionConfigFile(Utilities.GetGeoID().ToString(), Utilities.GetTimezone());
                }
                Configuration config = new Configuration(configFile);
                if (createFile)
                    Assert.AreEqual("analytics.example/Endpoint", config.GetAnalyticsServerUrl());
                else
                    Assert.AreEqual(string.Empty, config.GetAnalyticsServerUrl());
            }
        }

        [Test]
        public void Test_Missing_Configuration_Files_Allow_Globally_And_In_Region_But_Not_By_User()
        {
            using (MockConfigurationFilesProvider configFile = new MockConfigurationFilesProvider())
            {
                Configuration config = new Configuration(configFile);
                Assert.IsTrue(config.IsAllowedByGlobalConfiguration);
                Assert.IsTrue(config.IsAllowedInRegion);
                Assert.IsFalse(config.IsEnabledByUser);
            }
        }

        [Test]
        public void Test_ApipHelper_Methods_Should_Not_Throw_Any_Exceptions()
        {
            // Each helper runs against the real machine, and only the absence of exceptions is
            // checked, never the values returned.
            Assert.DoesNotThrow(() => Utilities.GetGeoID());
            Assert.DoesNotThrow(() => Utilities.GetTimezone());
            Assert.DoesNotThrow(() => Utilities.IsUserOnMelmedexNetwork());
            Assert.DoesNotThrow(() => Utilities.GetGraphicsCardName());
            Assert.DoesNotThrow(() => Utilities.GetProcessorName());
            Assert.DoesNotThrow(() => Utilities.GetTotalPhysicalMemoryInGB());
            Assert.DoesNotThrow(() => Utilities.GetOperatingSystemName());
            Assert.DoesNotThrow(() => Utilities.GetIso3CountryCode());
        }
    }
}
