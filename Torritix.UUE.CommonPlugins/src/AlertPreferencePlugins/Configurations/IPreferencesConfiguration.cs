namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations
{
    /// <summary>
    /// Basic behavior configuration for Preferences.
    /// </summary>
    public interface IPreferencesConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Shortcuts control is expanded.
        /// </summary>
        bool PrivacyShortcutsExpanded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Critical Alerts control is expanded.
        /// </summary>
        bool CriticalAlertsExpanded { get; set; }
    }
}
