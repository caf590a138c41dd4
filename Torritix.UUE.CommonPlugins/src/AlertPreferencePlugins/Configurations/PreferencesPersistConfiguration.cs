namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations
{
    using System.Diagnostics.CodeAnalysis;
    using Torritix.Obviria.Configuration;

    /// <summary>
    /// Properties persisted for Preferences.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PreferencesPersistConfiguration : Config<PreferencesPersistConfiguration>
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Shortcuts control is expanded.
        /// </summary>
        public static ConfigValue<bool> PrivacyShortcutsExpanded
        {
            // Get(true) makes a panel start expanded when nothing has been saved yet.
            get => Get(true);
            set => Set(value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Critical Alerts control is expanded.
        /// </summary>
        public static ConfigValue<bool> CriticalAlertsExpanded
        {
            get => Get(true);
            set => Set(value);
        }
    }
}
