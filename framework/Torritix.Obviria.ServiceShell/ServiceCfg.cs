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
        public sealed class DemoMode : Config<DemoMode>
        {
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
