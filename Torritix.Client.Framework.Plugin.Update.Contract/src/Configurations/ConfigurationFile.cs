using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// This is a utility class (member of a class library)
    /// </summary>
    /// <typeparam name="T">Configuration type</typeparam>
    [ExcludeFromCodeCoverage]
    public class ConfigurationFile<T> : IConfigFile<T> where T : ConfigurationBase, new()
    {
        /// <summary>
        /// Reads the configuration from the specified file name.
        /// </summary>
        /// <param name="fileName">File name to configure</param>
        public void Configure(string fileName)
        {
            try
            {
                // Throws if ApplicationData is uninitialized; the catch below then rethrows it.
                var configFile = ApplicationData.GetConfigPathName(fileName);
                var configDir = System.IO.Path.GetFullPath(ApplicationData.ConfigFolder);
                if (!System.IO.Directory.Exists(configDir))
                {
                    // The folder must exist before the XML storage is created against a file
                    // inside it.
                    System.IO.Directory.CreateDirectory(configDir);
                }
                var xmlFileStorage = new XmlFileStorage(configFile);
                // A single XML storage serves as both read and write source for the type given by
                // T.
                ConfigManager.Configure(new T().GetInternalConfigurationType(), new FirstReadLastWriteSelector(new ConfigStorage[] { xmlFileStorage }), true);

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
