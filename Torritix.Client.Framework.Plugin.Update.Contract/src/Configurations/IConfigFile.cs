namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// IConfigFile Configuration Interface
    /// </summary>
    public interface IConfigFile<T> where T : ConfigurationBase
    {
        /// <summary>
        /// Configures the configuration file with the given file name.
        /// </summary>
        /// <param name="fileName">The name of the file to configure.</param>
        void Configure(string fileName);
    }
}
