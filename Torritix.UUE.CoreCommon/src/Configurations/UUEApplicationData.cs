/*
 * Supplies the concrete folder paths and application name reached through ApplicationData. The
 * local and config folders are fixed relative paths under the machine-wide common application data
 * folder. The install folder is derived from the executing assembly's location. Every property
 * recomputes its path on each read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace Torritix.UUE.CoreCommon.Configurations
{
    public sealed class UUEApplicationData : IApplicationData
    {
        private const string LocalRelativePath =
            @"Torritix\RalveZa\CoreComponents";

        private const string ConfigRelativePath =
            @"Torritix.UserMode\RalveZa\Components\AppConfig\";

        [ExcludeFromCodeCoverage]
        public string EnvironmentFolder => Path.Combine(LocalFolder, "Dev");
        public string LocalFolder =>
            Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData), LocalRelativePath);

        public string ConfigFolder =>
            Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData), ConfigRelativePath);

        public string InstallFolder
        {
            get
            {
                // The location passes through UriBuilder, and its escaped path is unescaped so
                // characters such as spaces come back. GetDirectoryName then drops the file name,
                // and a null result becomes an empty string.
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path)) ?? global::System.String.Empty;
            }
        }

        [ExcludeFromCodeCoverage]
        public string ApplicationName => "Torritix Optimizer";

        public string GetConfigPathName(string configName)
        {
            return Path.Combine(ConfigFolder, configName);
        }

        public string GetLocalPathName(string name)
        {
            return Path.Combine(LocalFolder, name);
        }
    }
}
