using Torritix.UUE.CoreCommon.Configurations;
using System;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Configuration
{
    /// <summary>
    /// All members are persisted through the implementation. Get and set go straight to storage,
    /// with no validation of ranges or dates.
    /// </summary>
    public interface IPresenceDetectionConfiguration : IConfiguration
    {
        /// <summary>
        /// Indicates whether the user consent has been agreed
        /// </summary>
        bool UserConsentAgreed { get; set; }

        /// <summary>
        /// Indicates whether the presence detection sticky banner notification has been displayed
        /// </summary>
        bool StickyBannerNotificationDisplayed { get; set; }

        /// <summary>
        /// Indicates the number of times the WOA toast has been shown
        /// </summary>
        int WOAToastCount { get; set; }

        /// <summary>
        /// Indicates the number of times the external sensor toast has been shown
        /// </summary>
        int ExternalSensorToastCount { get; set; }

        /// <summary>
        /// Indicates the date of the last time the telemetry monthly settings were sent
        /// </summary>
        DateTime TelemetryMonthlySettingsLastSentDate { get; set; }

        /// <summary>
        /// Indicates whether the Wake on Approach feature is expanded
        /// </summary>
        bool WakeOnApproachExpanded { get; set; }

        /// <summary>
        /// Indicates whether the Walk Away Lock feature is expanded
        /// </summary>
        bool WalkAwayLockExpanded { get; set; }

        /// <summary>
        /// Timestamp showing the time until the Snoozed Walk Away Lock is enabled
        /// </summary>
        DateTime SnoozedUntilTimeStamp { get; set; }

        /// <summary>
        /// Indicates whether the On Looker Detection feature is expanded
        /// </summary>
        bool ODExpanded { get; set; }

        /// <summary>
        /// Indicates whether the Look Away Detection feature is expanded
        /// </summary>
        bool LADExpanded { get; set; }
    }
}
