/*
 * Holds string names for feature events: walk-away lock, wake on approach, proximity distance,
 * adaptive dimming, external monitor, onlooker detection, presence and biometric sensor changes,
 * and capability reports.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library
{
    /// <summary>
    /// Each constant's value equals its own identifier.
    /// </summary>
    static class IntelFeatureEventNames
    {
        public const string ExternalMonitor = "ExternalMonitor";
        public const string WalkAwayLock = "WalkAwayLock";
        public const string WakeOnApproach = "WakeOnApproach";
        public const string ProximityDistance = "ProximityDistance";
        public const string AdaptiveDimming = "AdaptiveDimming";
        public const string BiometricSensorStatusChanged = "BiometricSensorStatusChanged";
        public const string FeatureCapability = "FeatureCapability";
        public const string FeatureExtendedCapability = "FeatureExtendedCapability";
        public const string HumanPresenceChanged = "HumanPresenceChanged";
        public const string OnlookerDetected = "OnlookerDetected";
    }
}
