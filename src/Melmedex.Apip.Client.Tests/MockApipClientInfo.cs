/*
 * Supplies fixed client identity values for tests: an application name, version and identifier, a
 * placeholder server name, and SSL turned off. The client under test therefore needs no real host
 * settings.
 */
namespace Melmedex.Apip.Client.Tests
{
    public class MockApipClientInfo : IApipClientInfo
    {
        #region IApipClientInfo Members

        public string ApplicationName
        {
            get { return "TestApplication"; }
        }

        public string ApplicationVersion
        {
            get { return "19.1"; }
        }

        public string ApplicationGuid
        {
            get { return "936439C7-FA3B-4868-80A9-F33E91627296"; }
        }

        public string AnalyticsServerUrl
        {
            get { return "DummyServer"; }
        }

        public bool UseSsl
        {
            get { return false; }
        }

        #endregion
    }
}
