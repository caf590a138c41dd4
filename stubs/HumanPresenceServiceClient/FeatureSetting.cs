// Stands in for the Human Presence service client SDK (HumanPresenceServiceClient.dll): the feature option
// objects GetOptions returns, with the fields the plugin reads.
using System.Collections.Generic;

namespace HumanPresenceServiceClient
{
    public class FeatureSetting
    {
        private static readonly Dictionary<FeatureProperty, string> _Fields = new Dictionary<FeatureProperty, string>
        {
            { FeatureProperty.PRE_DIM_INTERVAL, "PreDimInterval" },
            { FeatureProperty.LOCK_AFTER_DIM_INTERVAL, "LockAfterDimInterval" },
            { FeatureProperty.ENABLE_WITH_EXT_MONITOR, "ExternalMonitor" },
            { FeatureProperty.MONITOR_APP, "MonitorApp" },
        };

        internal static string FieldOf(FeatureType featureType, FeatureProperty property)
        {
            if (property == FeatureProperty.FEATURE_ENABLED)
            {
                switch (featureType)
                {
                    case FeatureType.LOCK: return "WALEnabled";
                    case FeatureType.WAKE: return "WOAEnabled";
                    case FeatureType.NOLOCKONPRESENCE: return "NLoPEnabled";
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
                default: return new AppFeatures();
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
}
