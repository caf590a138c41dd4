/*
 * Exposes the power plugin's saved settings as typed properties by forwarding every get and set to
 * the matching member of PowerPersistConfiguration, so this class stores no values of its own. The
 * same type is also reported to the base class through the GetInternalConfigurationType override.
 * View models read and write these values through IPowerConfiguration. They restore UI section
 * expansion, keep a saved copy of the battery extender choice while power is toggled off, and
 * remember closed dynamic charge lock banners. No setter raises a change notification, so callers
 * that bind to these values must raise their own.
 */
using Torritix.Obviria.Configuration;
using Torritix.UUE.CoreCommon.Configurations;
using System;

namespace Torritix.UUE.PowerPlugin.UI.Configurations
{
    public class PowerConfiguration : ConfigurationBase, IPowerConfiguration
    {
        /// <summary>
        /// Being const, this string is copied at compile time into every assembly that references
        /// it, so changing it requires rebuilding those callers.
        /// </summary>
        public const string FileName = "Power.cfg";
        /// <summary>
        /// The public name differs from the stored member: it reads and writes
        /// PowerPersistConfiguration.PowerEnabled.
        /// </summary>
        public bool ModuleEnabled
        {
            get
            {
                return PowerPersistConfiguration.PowerEnabled;
            }
            set
            {
                PowerPersistConfiguration.PowerEnabled = value;
            }
        }
        public bool DynamicChargeEnabled
        {
            get
            {
                return PowerPersistConfiguration.DynamicChargeEnabled;
            }
            set
            {
                PowerPersistConfiguration.DynamicChargeEnabled = value;
            }
        }
        public bool DynamicChargeExpanded
        {
            get
            {
                return PowerPersistConfiguration.DynamicChargeExpanded;
            }
            set
            {
                PowerPersistConfiguration.DynamicChargeExpanded = value;
            }
        }
        /// <summary>
        /// IntelligentBatteryExtenderViewModel writes its current enabled state here when the power
        /// toggle goes off, and reads it back when the toggle comes on. This value is therefore a
        /// remembered choice and not the live device state.
        /// </summary>
        public bool IntelligentBatteryExtenderEnabled
        {
            get
            {
                return PowerPersistConfiguration.IntelligentBatteryExtenderEnabled;
            }
            set
            {
                PowerPersistConfiguration.IntelligentBatteryExtenderEnabled = value;
            }
        }
        /// <summary>
        /// IntelligentBatteryExtenderViewModel binds its own expansion property to this one and
        /// raises PropertyChanged itself, because the write here raises nothing.
        /// </summary>
        public bool IntelligentBatteryExtenderExpanded
        {
            get
            {
                return PowerPersistConfiguration.IntelligentBatteryExtenderExpanded;
            }
            set
            {
                PowerPersistConfiguration.IntelligentBatteryExtenderExpanded = value;
            }
        }
        public bool PeakShiftEnabled
        {
            get
            {
                return PowerPersistConfiguration.PeakShiftEnabled;
            }
            set
            {
                PowerPersistConfiguration.PeakShiftEnabled = value;
            }
        }
        public bool TakeoverScreenDisplayed
        {
            get
            {
                return PowerPersistConfiguration.TakeoverScreenDisplayed;
            }
            set
            {
                PowerPersistConfiguration.TakeoverScreenDisplayed = value;
            }
        }
        /// <summary>
        /// Gets or sets the telemetry monthly settings.
        /// </summary>
        /// <value>The telemetry monthly settings.</value>
        public DateTime TelemetryMonthlySettingsLastSentDate
        {
            // Backed by PowerPersistConfiguration.TelemetryMonthySettingsLastTimeStamp, whose name
            // does not match this property's name.
            get
            {
                return PowerPersistConfiguration.TelemetryMonthySettingsLastTimeStamp;
            }
            set
            {
                PowerPersistConfiguration.TelemetryMonthySettingsLastTimeStamp = value;
            }
        }

        /// <summary>
        /// Override required by ConfigurationBase; it returns the same type whose members back
        /// every property in this class.
        /// </summary>
        public override Type GetInternalConfigurationType() => typeof(PowerPersistConfiguration);

        public bool IsThermalModePowerSliderSyncEnabled
        {
            get
            {
                return PowerPersistConfiguration.IsThermalModePowerSliderSyncEnabled;
            }
            set
            {
                PowerPersistConfiguration.IsThermalModePowerSliderSyncEnabled = value;
            }
        }
        public bool ThermalManagementExpanded
        {
            get
            {
                return PowerPersistConfiguration.ThermalManagementExpanded;
            }
            set
            {
                PowerPersistConfiguration.ThermalManagementExpanded = value;
            }
        }

        public bool IsBatteryDetailsCollapsed
        {
            get
            {
                return PowerPersistConfiguration.IsBatteryDetailsCollapsed;
            }
            set
            {
                PowerPersistConfiguration.IsBatteryDetailsCollapsed = value;
            }
        }

        /// <summary>
        /// StickyBannerViewModel sets this to true when the three-year lock banner is closed.
        /// Because it is stored here and not in a view model field, that close outlasts the view
        /// model instance.
        /// </summary>
        public bool IsThreeYearsLockStickyBannerAlreadyClosed
        {
            get
            {
                return PowerPersistConfiguration.IsThreeYearsLockStickyBannerAlreadyClosed;
            }

            set
            {
                PowerPersistConfiguration.IsThreeYearsLockStickyBannerAlreadyClosed = value;
            }
        }
        /// <summary>
        /// Set to true by StickyBannerViewModel when the advance charge lock banner is closed; it
        /// persists in the same way as the three-year lock flag.
        /// </summary>
        public bool IsAdvanceChargeLockStickyBannerAlreadyClosed
        {
            get
            {
                return PowerPersistConfiguration.IsAdvanceChargeLockStickyBannerAlreadyClosed;
            }

            set
            {
                PowerPersistConfiguration.IsAdvanceChargeLockStickyBannerAlreadyClosed = value;
            }
        }
    }
}
