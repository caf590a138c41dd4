namespace Torritix.UUE.CoreCommon.Configurations
{
    /// <summary>
    /// Interface for application data.
    /// </summary>
    public interface IApplicationData
    {
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        string ApplicationName { get; }

        /// <summary>
        /// Gets the environment folder.
        /// </summary>
        /// <value>
        /// The environment folder.
        /// </value>
        string EnvironmentFolder { get; }

        /// <summary>
        /// Gets the local folder.
        /// </summary>
        /// <value>
        /// The local folder.
        /// </value>
        string LocalFolder { get; }

        /// <summary>
        /// Gets the config folder.
        /// </summary>
        /// <value>
        /// The config folder.
        /// </value>
        string ConfigFolder { get; }

        /// <summary>
        /// Gets the install folder.
        /// </summary>
        /// <value>
        /// The install folder.
        /// </value>
        string InstallFolder { get; }

        /// <summary>
        /// Gets the name of the configuration path.
        /// </summary>
        /// <param name="configName">Name of the configuration.</param>
        string GetConfigPathName(string configName);

        /// <summary>
        /// Gets the name of the local path.
        /// </summary>
        /// <param name="name">The name.</param>
        string GetLocalPathName(string name);
    }
}
