/*
 * Static store of the network module's persisted bool settings. Each getter calls Get with a
 * per-setting value, which is true for most settings and false for the simultaneous data transfer
 * and traffic optimization toggles. Each setter passes the assigned value to Set.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.UUE.CoreCommon.Network.Configurations
{
    internal sealed class NetworkPersistConfiguration : Config<NetworkPersistConfiguration>
    {
        public static ConfigValue<bool> SetToggleDefaultValues { get => Get(true); set => Set(value); }
        public static ConfigValue<bool> NetworkEnabled { get => Get(true); set => Set(value); }
        public static ConfigValue<bool> SetNetworkListDefaultValues { get => Get(true); set => Set(value); }
        public static ConfigValue<bool> SimultaneousDatatransferToggleDefaultValue { get => Get(false); set => Set(value); }

        public static ConfigValue<bool> ConferenceBandWidthToggleDefaultValue { get => Get(true); set => Set(value); }
        public static ConfigValue<bool> AutoNetworkSwitchToggleDefaultValue { get => Get(true); set => Set(value); }

        public static ConfigValue<bool> OptimizenetworkTrafficToggleDefaultValue { get => Get(false); set => Set(value); }

    }
}
