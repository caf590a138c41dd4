using CommunityToolkit.Mvvm.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces
{
    /// <summary>
    /// Exposes the button handlers as methods alongside the commands, so the handlers can be called
    /// directly without going through the commands.
    /// </summary>
    public interface IUserConsentViewModel
    {
        /// <summary>
        /// Command to enable user consent
        /// </summary>
        IRelayCommand EnableButtonCommand { get; set; }

        /// <summary>
        /// Command to cancel the user consent
        /// </summary>
        IRelayCommand CancelButtonCommand { get; set; }

        /// <summary>
        /// Method to handle the Enable button click
        /// </summary>
        void OnEnableButtonClick();

        /// <summary>
        /// Method to handle the Cancel button click
        /// </summary>
        void OnCancelButtonClick();

        /// <summary>
        /// UPD for the feature display
        /// </summary>
        string UPDFeature { get; set; }
    }
}
