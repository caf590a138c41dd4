/*
 * Declares what a systray popup view model must expose: notification id, timeout and text,
 * commands for close, snooze, enable, body click and OSD timeout, display and OSD types, and
 * visibility switches for the Od notification panels.
 */
namespace Torritix.UUE.SystrayPopupPlugin.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using static global::Torritix.UUE.CoreCommon.Notification.NotificationEnums;
    using global::Torritix.UUE.SystrayPopupPlugin.Model;
    using BELVEDOR.Systray.Interfaces;

    public interface ISystrayPopupViewModel
    {
        /// <summary>
        /// Carries user interactions out to the host, like the audio view model's event of the same
        /// name.
        /// </summary>
        event EventHandler<PopupInteractionData> PopupInteractionData;

        string PrivacyContent { get; set; }

        Guid NotificationId { get; set; }
        int Timeout { get; set; }
        ICommand CloseButtonClickCommand { get; set; }
        ICommand SnoozeButtonClickCommand { get; set; }
        ICommand EnableButtonClickCommand { get; set; }
        ICommand BodyClickCommand { get; set; }
        /// <summary>
        /// OSD Timout Command;
        /// </summary>
        ICommand OSDTimoutCommand { get; set; }
        global::Torritix.UUE.CoreCommon.Notification.NotificationEnums.OnScreenDisplayType? ScreenDisplayType { get; set; }
        string CustomNotification { get; set; }
        double GenericOSDTimerValue { get; set; }

        /// <summary>
        /// A plain EventHandler, so it carries no payload beyond the sender.
        /// </summary>
        event EventHandler PopupRefresh;

        public OSDType OSDType { get; set; }

        Visibility OdNotificationPanelVisibility { get; set; }
        Visibility OdNotificationPromptVisibility { get; set; }
        Visibility OdNotificationFrequentVisibility { get; set; }
        Visibility OdSnoozeVisibility { get; set; }
        string OdNotificationPromptContent { get; set; }
        string OdNotificationDescription { get; set; }
        void ResetViewFocus();
        string FriendlyName { get; set; }
    }
}
