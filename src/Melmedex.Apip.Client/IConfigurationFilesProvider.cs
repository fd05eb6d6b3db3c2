namespace Melmedex.Apip.Client
{
    /// <summary>
    /// Tells Configuration where the host keeps the global, region and user configuration files.
    /// </summary>
    public interface IConfigurationFilesProvider
    {
        /// <summary>
        /// A path may name a missing file; Configuration checks existence first.
        /// </summary>
        string GetGlobalConfigurationFilePath();

        string GetRegionConfigurationFilePath();

        string GetUserConfigurationFilePath();
    }
}
