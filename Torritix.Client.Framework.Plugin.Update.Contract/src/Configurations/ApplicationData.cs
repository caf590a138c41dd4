using System;
using System.IO;
using System.Reflection;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// Static access point for ApplicationData
    /// client knows everything about the application
    /// Paths, resource files, etc.
    /// </summary>
    public static class ApplicationData
    {

        /// <summary>
        /// ApplicationData instance
        /// </summary>
        private static IApplicationData _applicationData = null!;

        /// <summary>
        /// The Update plugin's configuration file name, in the config folder and in the install
        /// folder's Config folder.
        /// </summary>
        public const string PlugInConfigFile = "UpdatePlugin.cfg";

        /// <summary>
        /// Returns the config folder
        /// Throws when not initialized
        /// </summary>
        public static string ConfigFolder
        {
            // Throws InvalidOperationException until Initialize has supplied an instance.
            get
            {
                Verify();
                return _applicationData.ConfigFolder;
            }
        }

        /// <summary>
        /// Returns the install folder
        /// </summary>
        public static string InstallFolder
        {
            get
            {
                // Only checks initialization; the value comes from this assembly's own location,
                // not from the instance.
                Verify();
                // An empty or unavailable assembly location yields an empty string rather than
                // null.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location) ?? string.Empty;
            }
        }

        /// <summary>
        /// Returns the config path + config name
        /// </summary>
        /// <param name="configName">the config name (e.g., test.config.xml)</param>
        /// <returns>Config path + name</returns>
        public static string GetConfigPathName(string configName)
        {
            Verify();
            return _applicationData.GetConfigPathName(configName);
        }

        /// <summary>
        /// Initializes the Application Data with specific instructions
        /// </summary>
        /// <param name="applicationData">IApplication instance</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Initialize(IApplicationData applicationData)
        {
            // A null argument is rejected here, so once initialized the field stays non-null.
            if (applicationData == null)
            {
                throw new ArgumentNullException(nameof(applicationData));
            }
            // A later call replaces the instance for every caller in the process.
            _applicationData = applicationData;
        }

        /// <summary>
        /// Verify ApplicationData is Initialized
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private static void Verify()
        {
            // The field starts as null despite its declaration, so this is the only guard before
            // first use.
            if (_applicationData == null)
            {
                throw new InvalidOperationException("ApplicationData was not initialized");
            }
        }
    }
}
