namespace LorveVan
{
    /// <summary>
    /// Install-time policies (registry ConfigPolicy key) and the values they take.
    /// </summary>
    public static class ConfigPolicy
    {
        public enum ConfigPolicyType
        {
            HeadlessMode,
            TelemetryConsent,
            GlobalNotification,
        }

        public enum ConfigPolicyValue
        {
            NotFound,
            NotConfigured,
            True,
            False,
            Enable,
            Enabled,
            Disable,
            Silent,
        }
    }

    /// <summary>
    /// Features chosen at install (registry Features key).
    /// </summary>
    public static class SelectedFeature
    {
        public enum FeatureName
        {
            Analytics,
            Applications,
            Audio,
            Network,
            Power,
            PresenceDetection,
            Collaboration,
        }

        public enum FeatureValue
        {
            NotFound,
            True,
            False,
        }
    }
}
