// Stands in for the Intel Context Sensing Technology client SDK (Intel.Cst.Client.dll): the feature option
// objects GetOptions returns, with the fields the plugin reads.
using System.Collections.Generic;

namespace Intel.Cst.Client
{
    public class FeatureSetting
    {
        private static readonly Dictionary<FeatureProperty, string> _Fields = new Dictionary<FeatureProperty, string>
        {
            { FeatureProperty.LONG_DIM_DELAY_INTERVAL, "PreDimInterval" },
            { FeatureProperty.LOCK_AFTER_DIM_INTERVAL, "LockAfterDimInterval" },
            { FeatureProperty.ENABLE_ADAPT_DIMMING_WITH_EXT_MONITOR, "ExternalMonitor" },
            { FeatureProperty.PRIVACY_ENABLED, "PrivacyEnabled" },
        };

        internal static string FieldOf(FeatureType featureType, FeatureProperty property)
        {
            // The service names one "enabled" property for every feature.
            if (property == FeatureProperty.ADAPTIVE_DIMMING_ENABLED)
            {
                switch (featureType)
                {
                    case FeatureType.LOCK: return "WALEnabled";
                    case FeatureType.WAKE: return "WOAEnabled";
                    case FeatureType.NOLOCKONPRESENCE: return "NLoPEnabled";
                    case FeatureType.ADAPTIVEDIMMING: return "ADEnabled";
                    case FeatureType.ONLOOKERDETECTION: return "OnlookerDetectionEnabled";
                    case FeatureType.APPLICATION: return "MonitorApp";
                }
            }

            return _Fields.TryGetValue(property, out string field) ? field : null;
        }

        internal static FeatureSetting Create(FeatureType featureType)
        {
            switch (featureType)
            {
                case FeatureType.LOCK: return new LockFeatures();
                case FeatureType.WAKE: return new WakeFeatures();
                case FeatureType.NOLOCKONPRESENCE: return new NoLockOnPresenceFeatures();
                case FeatureType.ADAPTIVEDIMMING: return new AdaptiveDimmingFeatures();
                case FeatureType.ONLOOKERDETECTION: return new OnlookerDetectionFeatures();
                case FeatureType.APPLICATION: return new AppFeatures();
                default: return new FeatureSetting();
            }
        }
    }

    public class LockFeatures : FeatureSetting
    {
        public bool WALEnabled;
        public int PreDimInterval;
        public int LockAfterDimInterval;
        public bool ExternalMonitor;
        public bool EnableLockWithExternalMonitor => ExternalMonitor;
    }

    public class WakeFeatures : FeatureSetting
    {
        public bool WOAEnabled;
        public bool ExternalMonitor;
        public bool EnableWakeWithExternalMonitor => ExternalMonitor;
    }

    public class NoLockOnPresenceFeatures : FeatureSetting
    {
        public bool NLoPEnabled;
    }

    public class AppFeatures : FeatureSetting
    {
        public bool MonitorApp;
        public bool PrivacyEnabled;
    }

    public class AdaptiveDimmingFeatures : FeatureSetting
    {
        public bool ADEnabled;
        public bool ExternalMonitor;
        public bool EnableAdaptiveDimmingWithExternalMonitor => ExternalMonitor;
    }

    public class OnlookerDetectionFeatures : FeatureSetting
    {
        public bool OnlookerDetectionEnabled;
        public bool ExternalMonitor;
        public bool EnableOnlookerDetectionWithExternalMonitor => ExternalMonitor;
    }
}
