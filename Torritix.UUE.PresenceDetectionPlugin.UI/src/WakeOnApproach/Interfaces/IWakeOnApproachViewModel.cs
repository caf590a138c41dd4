using System.Windows;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Interfaces
{
    /// <summary>
    /// The expanded flag here corresponds to the persisted WakeOnApproachExpanded, which defaults
    /// to true.
    /// </summary>
    public interface IWakeOnApproachViewModel
    {
		/// <summary>
		/// Manages the ui visibility of the whole WOA section
		/// </summary>
		Visibility WakeOnApproachContentVisibility { get; set; }

		/// <summary>
		/// WOA toggle is on or off
		/// </summary>
		bool WakeOnApproachToggleOn { get; set; }

        /// <summary>
        /// Indicates is setup facial recognition was clicked for display setup
        /// </summary>
        bool IsSetupFacialRecognitionClicked { get; set; }

		/// <summary>
		/// Mark the WOA as expanded
		/// </summary>
		bool WakeOnApproachExpanded { get; set; }

		/// <summary>
		/// WOA Tooltip enabled Bool
		/// </summary>
		bool WakeOnApproachToolTipEnabled { get; set; }

		/// <summary>
		/// WOA Tooltip Content
		/// </summary>
		string WakeOnApproachToolTipContent { get; set; }
	}
}
