using System;
using System.IO;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The settings an administrator exports for the update service; kept in memory until the service
    /// configures a storage for this container.
    /// </summary>
    public sealed class Settings : Config<Settings>
    {
        public sealed class General : Config<General>
        {
            /// <summary>Catalogs (local, UNC or URL) to use instead of the online one; at most five are read.</summary>
            public static ConfigValue<string[]> CustomCatalogPaths
            {
                get { return Get(Array.Empty<string>()); }
                set { Set(value); }
            }

            public static ConfigValue<bool> EnableDefaultTorritixCatalog
            {
                get { return Get(true); }
                set { Set(value); }
            }

            /// <summary>The block, green and hidden list files, in that order.</summary>
            public static ConfigValue<string[]> PrecedencePath
            {
                get { return Get(Array.Empty<string>()); }
                set { Set(value); }
            }

            public static ConfigValue<bool> TestMode
            {
                get { return Get(false); }
                set { Set(value); }
            }

            /// <summary>The folder the exported user settings (and catalog_hash.json) are kept in.</summary>
            public static ConfigValue<string> UserSettingsPath
            {
                get { return Get(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "UserSettings")); }
                set { Set(value); }
            }

            /// <summary>The folder update packages are downloaded to.</summary>
            public static ConfigValue<string> DownloadPath
            {
                get { return Get(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "Downloads")); }
                set { Set(value); }
            }

            /// <summary>The download folder; <paramref name="created"/> tells whether it was created by this call.</summary>
            public static string ServiceUniqueDownloadPath(out bool created)
            {
                return EnsureDirectory(DownloadPath, out created);
            }

            /// <summary>The folder plugin updates are downloaded to, under the download folder.</summary>
            public static string ServiceUniquePluginDownloadPath(out bool created)
            {
                return EnsureDirectory(Path.Combine(DownloadPath, "Plugins"), out created);
            }

            private static string EnsureDirectory(string path, out bool created)
            {
                created = !Directory.Exists(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
