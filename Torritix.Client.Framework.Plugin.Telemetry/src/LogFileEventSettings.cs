using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Configuration;
using System;
using System.IO;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Settings for the log file and folder event provider, persisted to LogFileTelemetry.cfg once
    /// Telemetry.ConfigurePersistentSettings has run.
    /// </summary>
    sealed class LogFileEventSettings : Config<LogFileEventSettings>
    {
        #region Constant Values

        private const string BackupFolder = "Backup";
        private const string EventsFolder = "Events";

        #endregion

        #region Configuration Values

        /// <summary>
        /// These Event Tags will be sent even if the system is telemetry disabled.
        /// </summary>
        public static ConfigValue<string[]> PrivilegedEventTags
        {
            // Defaults to null; ToEventsList turns null into an empty list, so no log file event
            // is privileged until tags are configured.
            get { return Get<string[]>((string[])null); }
            set { Set(value); }
        }

        /// <summary>
        /// Sets the path to backup the events to
        /// </summary>
        public static ConfigValue<string> BackupPath
        {
            // Defaults to a Backup folder under the environment folder; OnStart wraps the value in
            // a DirectoryInfo for LogFileConfig.
            get { return Get<string>(Path.Combine(ApplicationData.EnvironmentFolder, BackupFolder)); }
            set { Set(value); }
        }

        /// <summary>
        /// Sets the path to store events in
        /// </summary>
        public static ConfigValue<string> EventsPath
        {
            get { return Get<string>(Path.Combine(ApplicationData.EnvironmentFolder, EventsFolder)); }
            set { Set(value); }
        }

        /// <summary>
        /// The Client's version, used to filter events when events have a lower expiration date.
        /// </summary>
        public static ConfigValue<string> ClientVersion
        {
            // Falls back to the executing assembly when there is no entry assembly, as in some
            // hosted processes; OnStart parses the result with new Version, which throws on a
            // malformed configured value.
            get { return Get((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString()); }
            set { Set(value); }
        }

        /// <summary>
        /// Determines if the component is installed
        /// </summary>
        public static ConfigValue<bool> IsInstalled
        {
            // Defaults to false, so without an installed configuration OnStart reports a hard
            // dependency failure for log file events.
            get { return Get(false); }
            private set { Set(value); }
        }

        #endregion
    }
}
