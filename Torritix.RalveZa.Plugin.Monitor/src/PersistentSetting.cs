/*
 * Declares persisted values as static ConfigValue properties on the Config<PersistentSetting>
 * base. Each getter calls the base Get with a value of the property's type (false,
 * ConfigPolicyValue.Disable or an empty string), and each setter hands the new value to Set.
 * Storage and lookup happen in the base class.
 */
using Torritix.Obviria.Configuration;
using LorveVan.ConfigPolicy;

namespace RalveZa.Plugin.Monitor
{
    internal sealed class PersistentSetting : Config<PersistentSetting>
    {
        public static ConfigValue<bool> IsFirstHeartbeatSent
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public static ConfigValue<bool> IsHeartbeatScheduled
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public static ConfigValue<ConfigPolicyValue> TelemetryConsent
        {
            get { return Get(ConfigPolicyValue.Disable); }
            set { Set(value); }
        }

        public static ConfigValue<ConfigPolicyValue> GlobalNotification
        {
            get { return Get(ConfigPolicyValue.Disable); }
            set { Set(value); }
        }

        public static ConfigValue<bool> IsSentConfigPolicy
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// The timestamp is kept as a string, not a DateTime, so readers must parse it. The empty
        /// string passed to Get carries no date.
        /// </summary>
        public static ConfigValue<string> InstallerUpdateDateTime
        {
            get { return Get(""); }
            set { Set(value); }
        }

        public static ConfigValue<bool> IsFactoryEventSent
        {
            get { return Get(false); }
            set { Set(value); }
        }
    }
}
