namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// Interface for IApplicationData
    /// </summary>
    public interface IApplicationData
    {
        /// <summary>
        /// Config folder
        /// </summary>
        string ConfigFolder { get; }

        /// <summary>
        /// Install folder
        /// </summary>
        string InstallFolder { get; }

        /// <summary>
        /// Get the full path of the configuration file name
        /// </summary>
        /// <param name="configName">Configuration file name e.g test.config.xml</param>
        /// <returns>Full path + configuration file name</returns>

        string GetConfigPathName(string configName);
    }
}
