using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Torritix.Client.Framework.UX.WPF.Controls;

/// <summary>
/// Interface of TelemetryConsentViewModel
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interface for the Telemetry Consent ViewModel.
    /// </summary>
    public interface ITelemetryConsentViewModel
    {
        /// <summary>
        /// Gets or sets the source of the web view.
        /// </summary>
        string WebViewSource { get; set; }

        /// <summary>
        /// Gets or sets the type of the "No Consent" button.
        /// </summary>
        UXButtonType NoConsentButtonType { get; set; }

        /// <summary>
        /// Gets or sets the command for the "No Consent" button.
        /// </summary>
        ICommand NoConsentCommand { get; set; }

        /// <summary>
        /// Gets or sets the type of the "Consent" button.
        /// </summary>
        UXButtonType ConsentButtonType { get; set; }

        /// <summary>
        /// Gets or sets the command for the "Consent" button.
        /// </summary>
        ICommand ConsentCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to request navigation.
        /// </summary>
        ICommand RequestNavigateCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to mark the process as done.
        /// </summary>
        ICommand DoneCommand { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the error message.
        /// </summary>
        Visibility ErrorVisibility { get; set; }

        /// <summary>
        /// Gets the text for the header.
        /// </summary>
        string HeaderText { get; }

        /// <summary>
        /// Saves the user's telemetry preferences.
        /// </summary>
        void SaveTelemetryPreferences();

        /// <summary>
        /// Gets the user's telemetry preferences.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task GetTelemetryPreferences();

        /// <summary>
        /// Gets or sets the visibility of the header.
        /// </summary>
        Visibility HeaderVisibility { get; set; }
    }
}
