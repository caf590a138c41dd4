/*
 * Binds a configuration type's persisted settings to an XML file in ApplicationData's config
 * folder, using ConfigManager with a FirstReadLastWriteSelector over XmlFileStorage.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Client.Framework.Common;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Configurations
{
    [ExcludeFromCodeCoverage]
    public class ConfigurationFile<T> : IConfigFile<T> where T : ConfigurationBase, new()
    {
        private readonly ILog _log;

        public ConfigurationFile(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// ApplicationData must be initialized first. Otherwise its InvalidOperationException is
        /// caught and logged like any other failure, and the type is left unbound. The folder is
        /// created when absent, and T is instantiated only to ask for its internal type.
        /// </summary>
        public void Configure(string fileName)
        {
            try
            {
                var configPathName = ApplicationData.GetConfigPathName(fileName);
                var configFolder = Path.GetFullPath(ApplicationData.ConfigFolder);
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                var storage = new XmlFileStorage(configPathName);
                var instance = new T();
                ConfigManager.Configure(instance.GetInternalConfigurationType(), new FirstReadLastWriteSelector(storage), true);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

    }
}
