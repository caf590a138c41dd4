namespace LorveVan.ConfigPolicy
{
    /// <summary>
    /// Install-time policies (registry ConfigPolicy key).
    /// </summary>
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

namespace LorveVan
{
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
