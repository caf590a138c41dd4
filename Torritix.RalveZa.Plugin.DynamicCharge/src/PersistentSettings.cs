/*
 * Exposes four static persisted values through the Config base's Get and Set: the last charging
 * mode detected and the last mode set, both defaulting to ChargingModes.Invalid, and a user
 * notification count and a retry count, both defaulting to 0.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    using Torritix.Obviria.Configuration;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
    using Torritix.Enterprise.Client.Framework.Settings;

    public sealed class PersistentSettings : Torritix.Obviria.Configuration.Config<PersistentSettings>
    {
        static PersistentSettings()
        {
        }

        public static ConfigValue<ChargingModes> lastChargingModeDetected
        {
            get { return Get(ChargingModes.Invalid); }
            set { Set(value); }
        }

        public static ConfigValue<ChargingModes> lastChargingModeSet
        {
            get { return Get(ChargingModes.Invalid); }
            set { Set(value); }
        }

        public static ConfigValue<int> UserNotificationCount
        {
            get { return Get(0); }
            set { Set(value); }
        }

        public static ConfigValue<int> retryCount
        {
            get { return Get(0); }
            set { Set(value); }
        }
    }
}
