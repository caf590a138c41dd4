namespace Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.Interfaces
{
    /// <summary>
    /// LookAwayDetectLocked is nullable, so null is a separate state from true or false.
    /// FeatureVisibility is a bool here, but a Visibility in the other feature interfaces.
    /// </summary>
    public interface ILookAwayDetectViewModel
    {
        /// <summary>
        /// Toggle the button on or off based on user interaction with LAD
        /// </summary>
        bool LookAwayDetectToggleOn { get; set; }

        /// <summary>
        /// Disables button when LAD is not enabled.
        /// </summary>
        bool FeatureVisibility { get; }

        /// <summary>
        /// Is LAD setting locked by BIOS?
        /// </summary>
        bool? LookAwayDetectLocked { get; }

        /// <summary>
        /// Current LAD state - enabled/disabled
        /// </summary>
        bool IsLADEnabled { get; }

        /// <summary>
        /// Mark the LAD as expanded
        /// </summary>
        bool LADExpanded { get; set; }

        /// <summary>
        /// LAD Tooltip Enabled Bool
        /// </summary>
        bool LookAwayDetectToolTipEnabled { get; set; }

        /// <summary>
        /// LAD Tooltip content
        /// </summary>
        string LookAwayDetectToolTipContent { get; set; }
    }

    /// <summary>
    /// Declared alongside the look-away interface even though it serves a separate preview tutorial
    /// view model.
    /// </summary>
    public interface IPreviewTutorialViewModel
    {
        void GoBack();
    }
}
