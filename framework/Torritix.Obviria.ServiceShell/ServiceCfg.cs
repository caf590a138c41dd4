using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The update service's settings, one nested group per area; they are kept in memory until
    /// the service configures a storage for this container.
    /// </summary>
    public sealed class ServiceCfg : Config<ServiceCfg>
    {
        /// <summary>The catalog path the last scan used; a change of catalog with the same file name is told by it.</summary>
        public static ConfigValue<string> PreviousCatalogPath
        {
            get { return Get(string.Empty); }
            set { Set(value); }
        }

        /// <summary>The online folder the index catalog is read from.</summary>
        public static ConfigValue<string> CatalogFolderUrl
        {
            get { return Get("https://downloads.torritix.example/catalog/"); }
            set { Set(value); }
        }

        /// <summary>The mirror of <see cref="CatalogFolderUrl"/>.</summary>
        public static ConfigValue<string> CatalogMirrorFolderUrl
        {
            get { return Get("https://downloads.torritix.example/catalog/"); }
            set { Set(value); }
        }

        /// <summary>The executable names of the service's own clients; they read the custom catalogs of the user settings.</summary>
        public static ConfigValue<string[]> OwnClients
        {
            get { return Get(Array.Empty<string>()); }
            set { Set(value); }
        }

        /// <summary>Custom catalogs are taken without comparing their hash with the stored one.</summary>
        public static ConfigValue<bool> DisableCustomCatalogHashValueCheck
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>Plain (unsigned) XML catalogs are accepted.</summary>
        public static ConfigValue<bool> IsXMLEnabled
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>The newest catalog time stamp seen.</summary>
        public static ConfigValue<DateTime> CatalogTimestamp
        {
            get { return Get(DateTime.MinValue); }
            set { Set(value); }
        }

        /// <summary>The inventory collector version last installed.</summary>
        public static ConfigValue<string> LastICVersion
        {
            get { return Get(string.Empty); }
            set { Set(value); }
        }

        /// <summary>The inventory collector's folder, relative to the temporary folder.</summary>
        public static ConfigValue<string> ICRootDir
        {
            get { return Get(string.Empty); }
            set { Set(value); }
        }

        public static ConfigValue<string> ICHostExecutablePath
        {
            get { return Get(string.Empty); }
            set { Set(value); }
        }

        public sealed class Settings : Config<Settings>
        {
            /// <summary>Days updates wait after their release; -1 until the service has drawn it once.</summary>
            public static ConfigValue<int> InstallDelayInDays
            {
                get { return Get(-1); }
                set { Set(value); }
            }
        }

        public sealed class UpdateScheduler : Config<UpdateScheduler>
        {
            /// <summary>The pending install list, as JSON; empty when there is none.</summary>
            public static ConfigValue<string> PendingInstallPackages
            {
                get { return Get(string.Empty); }
                set { Set(value); }
            }

            public static ConfigValue<string> BaseDownloadLocationForPendingUpdates
            {
                get { return Get(string.Empty); }
                set { Set(value); }
            }

            public sealed class ApplicationInfo : Config<ApplicationInfo>
            {
                /// <summary>Where the scheduler tells the calling application of new updates.</summary>
                public static ConfigValue<string> NotificationUri
                {
                    get { return Get(string.Empty); }
                    set { Set(value); }
                }
            }
        }

        public sealed class DemoMode : Config<DemoMode>
        {
            /// <summary>The inventory file demo mode reads instead of collecting one.</summary>
            public static ConfigValue<string> InventoryFile
            {
                get { return Get(string.Empty); }
                set { Set(value); }
            }

            public static ConfigValue<bool> IsEnabled
            {
                get { return Get(false); }
                set { Set(value); }
            }
        }

        public sealed class Applicability : Config<Applicability>
        {
            /// <summary>How long applicability results stay cached.</summary>
            public static ConfigValue<TimeSpan> CacheTimeoutPeriod
            {
                get { return Get(TimeSpan.FromHours(1)); }
                set { Set(value); }
            }
        }

        public sealed class Eventing : Config<Eventing>
        {
            /// <summary>The pending self-update packages, as JSON; empty when there are none.</summary>
            public static ConfigValue<string> SelfUpdateInfo
            {
                get { return Get(string.Empty); }
                set { Set(value); }
            }
        }
    }
}
