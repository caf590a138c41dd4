using System.Windows;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Interfaces
{
    /// <summary>
    /// The three option flags are nullable bools, so a tri-state checkbox can leave them null
    /// instead of checked or unchecked. OdSnoozeTimer is a plain int whose unit is set by the
    /// implementation.
    /// </summary>
    public interface IOnLookerDetectionViewModel
    {
        /// <summary>
        /// Controls the visibility of the entire module in case
        /// WOA is not installed or OD is disabled
        /// </summary>
        Visibility FeatureVisibility { get; set; }

        /// <summary>
        /// Indicates whether the OD toggle is enabled
        /// </summary>
        bool OdToggleOn { get; set; }

        /// <summary>
        /// Indicates whether the OD snooze is enabled
        /// </summary>
        bool IsOdSnoozeEnabled { get; set; }

        /// <summary>
        /// Screen effect for OD
        /// </summary>
        string ScreenEffect { get; set; }

        /// <summary>
        /// Indicates the OD snooze timer
        /// </summary>
        int OdSnoozeTimer { get; set; }

        /// <summary>
        /// Indicates the OD prompt visibility
        /// </summary>
        Visibility OdPromptVisibility { get; set; }

        /// <summary>
        /// Indicates whether the OD notification is checked
        /// </summary>
        bool? IsOdNotification { get; set; }

        /// <summary>
        /// Indicates whether the Number of Instances is checked
        /// </summary>
        bool? IsOdFrequent { get; set; }

        /// <summary>
        /// Indicates whether the Shading Prompt is checked
        /// </summary>
        bool? IsOdPrompt { get; set; }

        /// <summary>
        /// Indicates the snoozed text
        /// </summary>
        string SnoozedText { get; set; }

        /// <summary>
        /// Indicates the accessibility snoozed text
        /// </summary>
        string A11ySnoozedText { get; set; }

        /// <summary>
        /// Mark the OD as expanded
        /// </summary>
        bool IsODExpanded { get; set; }

        /// <summary>
        /// Support OD screen-safe mode
        /// </summary>
        bool IsSupportSafeScreen { get; }

        /// <summary>
        /// OnLooker Detection ToolTip Enabled Bool 
        /// </summary>
        bool OnLookerToolTipEnabled { get; set; }

        /// <summary>
        /// OnLooker Detection ToolTip content
        /// </summary>
        string OnLookerToolTipContent { get; set; }
    }
}
