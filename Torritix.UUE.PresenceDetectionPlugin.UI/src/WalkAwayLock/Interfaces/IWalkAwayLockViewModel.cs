using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Interfaces
{
    /// <summary>
    /// LockTimer and SnoozeTimer are plain ints with no unit stated here. The snooze end time
    /// itself is persisted separately as SnoozedUntilTimeStamp.
    /// </summary>
    public interface IWalkAwayLockViewModel
    {
        /// <summary>
        /// Controls the visibility of the entire module
        /// </summary>
        Visibility FeatureVisibility { get; set; }

        /// <summary>
        /// Toggle the button on or off based on user interaction with WAL
        /// </summary>
        bool WalkAwayLockToggleOn { get; set; }

        /// <summary>
        /// Checks if WAL is on snooze
        /// </summary>
        bool IsOnSnooze { get; set; }

        /// <summary>
        /// Stores the lock timer value
        /// </summary>
        int LockTimer { get; set; }

        /// <summary>
        /// Stores the snooze timer value
        /// </summary>
        int SnoozeTimer { get; set; }

        /// <summary>
        /// If the stop snooze button is clicked, the bool is set to true
        /// </summary>
        bool IsStopSnoozeButtonClicked { get; set; }

        /// <summary>
        /// Checks if the drop down is open or not
        /// </summary>
        bool IsDropDownOpen { get; set; }

        /// <summary>
        /// Command for Snooze button on click
        /// </summary>
        ICommand SnoozeButtonCommand { get; set; }

        /// <summary>
        /// Indicates the snoozed text
        /// </summary>
        string SnoozedText { get; set; }

        /// <summary>
        /// Indicates the accessibility snoozed text
        /// </summary>
        string A11ySnoozedText { get; set; }

        /// <summary>
        /// Mark the WAL as expanded
        /// </summary>
        bool IsWalkAwayLockExpanded { get; set; }

        /// <summary>
        /// WAL Tooltip enabled Bool
        /// </summary>
        bool WalkAwayLockToolTipEnabled { get; set; }

        /// <summary>
        /// WAL Tooltip Content
        /// </summary>
        string WalkAwayLockToolTipContent { get; set; }
    }
}
