namespace Melmedex.Apip.Client
{
    /// <summary>
    /// The identity of the host application, handed to ApipClient by the host.
    /// </summary>
    public interface IApipClientInfo
    {
        string ApplicationName { get; }

        string ApplicationVersion { get; }

        string ApplicationGuid { get; }

        string AnalyticsServerUrl { get; }

        bool UseSsl { get; }
    }
}
