using System;
using System.IO;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Configuration
{
    /// <summary>
    /// The folders of the running product: its data (LocalFolder, under the common application data), the
    /// environment data beneath it, and where it is installed.
    /// </summary>
    public static class ApplicationData
    {
        private static string _LocalFolder;

        /// <summary>
        /// Sets the data folder; until then it is named after the entry assembly.
        /// </summary>
        public static void Initialize(string localFolder)
        {
            _LocalFolder = localFolder;
        }

        public static string LocalFolder => _LocalFolder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Assembly.GetEntryAssembly()?.GetName().Name ?? "Agent");

        public static string EnvironmentFolder => Path.Combine(LocalFolder, "Environment");

        public static string InstallFolder => AppContext.BaseDirectory;

        public static string GetLocalPathName(string name) => Path.Combine(LocalFolder, name);
    }
}
