using Torritix.Obviria.Configuration;
using System;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Settings for the simple event provider, persisted to Telemetry.cfg; it mirrors
    /// LogFileEventSettings without the folder paths.
    /// </summary>
    sealed class EventSettings : Config<EventSettings>
    {
            #region Configuration Values

            /// <summary>
            /// These Event Tags will be sent even if the system is telemetry disabled.
            /// </summary>
            public static ConfigValue<string[]> PrivilegedEventTags
            {
                // Null means no privileged simple events; ToEventsList maps it to an empty list.
                get { return Get<string[]>((string[])null); }
                set { Set(value); }
            }

            /// <summary>
            /// The Client's version, used to filter events when events have a lower expiration date.
            /// </summary>
            public static ConfigValue<string> ClientVersion
            {
                // Parsed with new Version in OnStart, so a stored value must be a valid version
                // string.
                get { return Get((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString()); }
                set { Set(value); }
            }

            /// <summary>
            /// Determines if the component is installed
            /// </summary>
            public static ConfigValue<bool> IsInstalled
            {
                // False by default; OnStart then leaves the event config null, and every later
                // initialisation fails.
                get { return Get(false); }
                private set { Set(value); }
            }

            #endregion
    }
}
