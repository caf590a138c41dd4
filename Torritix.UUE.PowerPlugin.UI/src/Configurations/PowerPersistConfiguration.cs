using Torritix.Obviria.Configuration;
using Torritix.UUE.PowerPlugin.Core.Models;
using System;

namespace Torritix.UUE.PowerPlugin.UI.Configurations
{
    /// <summary>
    /// Major -> PowerPlugin
    /// Minor -> PowerPersist
    /// </summary>
    internal sealed class PowerPersistConfiguration : Config<PowerPersistConfiguration>
    {
        /// <summary>
        /// Helps store infomation about PowerCard enable or disable
        /// on UI it will have weather user toggle power switch ON or OFF
        /// if tottled ON no operation is performed by power card
        /// if tottled OFF power card will be disabled until next time settings applied
        /// </summary>
        public static ConfigValue<bool> PowerEnabled
        {
            // Defaults to true, so the power card counts as on until the user turns it off.
            get => Get(true);
            set => Set(value);
        }

        /// <summary>
        /// Contains persists configuration for Dynamic Charge
        /// weather it is enabled or disabled
        /// read and update it as per user requirement
        /// </summary>
        public static ConfigValue<bool> DynamicChargeEnabled
        {
            // Defaults to false; the charging mode view model writes this back when the power
            // toggle goes off and reads it again when the toggle comes back on.
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        ///  This sets weather Dynamic Charge is expanded or not
        /// </summary>
        public static ConfigValue<bool> DynamicChargeExpanded
        {
            // Defaults to true, so the Dynamic Charge card starts expanded until the user
            // collapses it.
            get => Get(true);
            set => Set(value);
        }
        
        /// <summary>
        /// Contains persists configuration for Intelligent Battery Extender
        /// weather it is enabled or disabled
        /// read and update it as per user requirement
        /// </summary>
        public static ConfigValue<bool> IntelligentBatteryExtenderEnabled
        {
            // Defaults to false until the user turns the extender on.
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        ///  This sets weather Intelligent Battery Extender is expanded or not
        /// </summary>
        public static ConfigValue<bool> IntelligentBatteryExtenderExpanded
        {
            // Defaults to true, so the extender card starts expanded.
            get => Get(true);
            set => Set(value);
        }
        /// <summary>
        /// Contains persists configuration for Peak Shift
        /// weather it is enabled or disabled
        /// read and update it as per user requirement
        /// </summary>
        public static ConfigValue<bool> PeakShiftEnabled
        {
            // Defaults to false; peak shift is off until the user enables it.
            get => Get(false);
            set => Set(value);
        }
        /// <summary>
        /// Contains persists configuration for Take Over Screen
        /// weather it is displayed or not
        /// read and update it as per user requirement
        /// </summary>
        public static ConfigValue<bool> TakeoverScreenDisplayed
        {
            // Defaults to false, so the takeover screen counts as not yet shown.
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        ///  This stores Monthly Telemetry Last Timestamp Settings value
        /// </summary>
        public static ConfigValue<DateTime> TelemetryMonthySettingsLastTimeStamp
        {
            // DateTime.MinValue stands for "never recorded", so any real timestamp compares later
            // than the default.
            get => Get(DateTime.MinValue);
            set => Set(value);
        }

        /// <summary>
        ///  This stores the value of Thermal Mode Power Slider Sync check box
        /// </summary>
        public static ConfigValue<bool> IsThermalModePowerSliderSyncEnabled
        {
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        /// This stores the battery details toggle
        /// </summary>
        public static ConfigValue<bool> IsBatteryDetailsCollapsed
        {
            // Defaults to false, so battery details start expanded.
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        /// This stores the ThermalMode expand/collapse state.
        /// </summary>
        public static ConfigValue<bool> ThermalManagementExpanded
        {
            // Defaults to true, so the thermal card starts expanded.
            get => Get(true);
            set => Set(value);
        }

        /// <summary>
        /// This sets or gets the Sticky Banner displayed state.
        /// </summary>
        public static ConfigValue<bool> IsThreeYearsLockStickyBannerAlreadyClosed
        {
            // Defaults to false, so the banner shows until the user closes it once.
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        /// This sets or gets the Sticky Banner displayed state.
        /// </summary>
        public static ConfigValue<bool> IsAdvanceChargeLockStickyBannerAlreadyClosed
        {
            get => Get(false);
            set => Set(value);
        }
    }
}
