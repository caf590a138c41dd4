using Torritix.Obviria.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    /// <summary>
    /// Keeps the walk-away mute choices apart for the internal and the external sensor, so each can
    /// be switched on or off separately; both start as false, so nothing is muted until a value is
    /// set.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class ProximitySensorConfig : Config<ProximitySensorConfig>
    {
        /// <summary>
        /// To determine whether the mute audio should perform on Walkaway event or not.
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> WalkAwayMuteWithInternalSensor { get; private set; }

        /// <summary>
        /// To determine whether the mute audio should perform on Walkaway event or not.
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> WalkAwayMuteWithExternalSensor { get; private set; }
    }
}
