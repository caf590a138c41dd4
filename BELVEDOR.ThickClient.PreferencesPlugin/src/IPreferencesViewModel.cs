using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.Controls;
using Microsoft;
using BELVEDOR.Resources;
using BELVEDOR.ThickClient.PreferencesPlugin;
using BELVEDOR.ThickClient.PreferencesPlugin.Interfaces;

/// <summary>
/// Interface of PreferencesViewModel
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interface for the Preferences ViewModel.
    /// </summary>
    public interface IPreferencesViewModel : IDisposable
    {
        /// <summary>
        /// Gets or sets the description text for the Privacy Notice.
        /// </summary>
        string PrivacyCopyText { get; set; }

        /// <summary>
        /// Gets or sets the description text for Notifications.
        /// </summary>
        string NotificationsCopyText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Data Collection is checked.
        /// </summary>
        bool? IsPrivacyNoticeChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Toast Notifications is checked.
        /// </summary>
        bool IsNotificationsChecked { get; set; }

        /// <summary>
        /// Gets or sets the command to handle the Privacy Notice action.
        /// </summary>
        ICommand PrivacyNoticeCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Notice panel is expanded.
        /// </summary>
        bool PrivacyNoticeIsExpanded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Notifications panel is expanded.
        /// </summary>
        bool NotificationsIsExpanded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Notifications option is visible.
        /// </summary>
        bool IsNotificationsVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the Interface Theme option.
        /// </summary>
        bool IsInterfaceThemeVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Interface Theme panel is expanded.
        /// </summary>
        bool InterfaceThemeIsExpanded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Light theme is checked.
        /// </summary>
        bool IsLightThemeChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Dark theme is checked.
        /// </summary>
        bool IsDarkThemeChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the System Default theme is checked.
        /// </summary>
        bool IsSystemDefaultChecked { get; set; }

        /// <summary>
        /// Gets the image for the Light theme.
        /// </summary>
        ImageSource LightThemeImage { get; }

        /// <summary>
        /// Gets the image for the Dark theme.
        /// </summary>
        ImageSource DarkThemeImage { get; }

        /// <summary>
        /// Gets the image for the System Default theme.
        /// </summary>
        ImageSource SystemDefaultImage { get; }

        /// <summary>
        /// Retrieves the current user selections for preferences.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task RetrieveUserSelection();

        /// <summary>
        /// Gets the UI content for custom preferences.
        /// </summary>
        FrameworkElement PreferencesCustomContentUI { get; }

        /// <summary>
        /// Unloads the UI content for custom preferences.
        /// </summary>
        void UnloadPreferencesCustomContentUI();

        /// <summary>
        /// Gets or sets the state of Notifications Helper Tooltip.
        /// </summary>
        bool IsNotificationsTooltipVisible { get; set; }

        /// <summary>
        /// Gets or sets the tooltip text for Notifications.
        /// </summary>
        string NotificationsToolTip { get; set; }
    }
}
