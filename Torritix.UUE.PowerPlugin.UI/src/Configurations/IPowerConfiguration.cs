using Torritix.UUE.CoreCommon.Configurations;

using System;

namespace Torritix.UUE.PowerPlugin.UI.Configurations
{
    public interface IPowerConfiguration : IConfiguration
    {
        /// <summary>
        /// Persisted user settings; each Expanded flag keeps a card's open or closed state between
        /// sessions.
        /// </summary>
        bool DynamicChargeEnabled { get; set; }

        bool DynamicChargeExpanded { get; set; }

        bool IntelligentBatteryExtenderEnabled { get; set; }

        bool IntelligentBatteryExtenderExpanded { get; set; }

        bool PeakShiftEnabled { get; set; }

        /// <summary>
        /// Gets or sets value for determining the takeover screen is
        /// to be shown.
        /// </summary>
        bool TakeoverScreenDisplayed { get; set; }

        /// <summary>
        /// Gets or sets value for the last time the monthly telemetry is sent.
        /// </summary>
        DateTime TelemetryMonthlySettingsLastSentDate { get; set; }

        bool IsThermalModePowerSliderSyncEnabled { get; set; }

        bool ThermalManagementExpanded { get; set; }

        bool IsBatteryDetailsCollapsed { get; set; }

        /// <summary>
        /// These flags record that the user dismissed each lock banner, so it stays hidden.
        /// </summary>
        bool IsThreeYearsLockStickyBannerAlreadyClosed { get; set; }

        bool IsAdvanceChargeLockStickyBannerAlreadyClosed { get; set; }
    }
}
