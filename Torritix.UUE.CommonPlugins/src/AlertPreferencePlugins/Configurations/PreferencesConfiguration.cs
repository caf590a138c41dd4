namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations
{
    using System;
    using Torritix.Obviria.Configuration;
    using Torritix.UUE.CoreCommon.Configurations;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The configuration for Preferences.
    /// </summary>
    public class PreferencesConfiguration : ConfigurationBase, IPreferencesConfiguration
    {
        /// <summary>
        /// Configuration file name for preferences settings.
        /// </summary>
        public const string FileName = "Preferences.cfg";

        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Shortcuts control is expanded.
        /// </summary>
        public bool PrivacyShortcutsExpanded
        {
            get { return PreferencesPersistConfiguration.PrivacyShortcutsExpanded; }
            // The explicit cast wraps the plain bool in the configuration value type used by the
            // persisted store.
            set { PreferencesPersistConfiguration.PrivacyShortcutsExpanded = (ConfigValue<bool>)value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Critical Alerts control is expanded.
        /// </summary>
        public bool CriticalAlertsExpanded
        {
            get { return PreferencesPersistConfiguration.CriticalAlertsExpanded; }
            set { PreferencesPersistConfiguration.CriticalAlertsExpanded = (ConfigValue<bool>)value; }
        }

        /// <summary>
        /// Gets the basic behavior configuration type.
        /// </summary>
        /// <returns>The basic behavior configuration type.</returns>
        [ExcludeFromCodeCoverage]
        public override Type GetInternalConfigurationType() => typeof(PreferencesPersistConfiguration);
    }
}
