namespace Torritix.UUE.SystrayPopupPlugin.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Torritix.UUE.CoreCommon.Notification;
    using Torritix.UUE.SystrayPopupPlugin.Interfaces;
    using Torritix.UUE.SystrayPopupPlugin.Model;
    using BELVEDOR.Manager.Interfaces;
    using BELVEDOR.Systray.Interfaces;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using Torritix.Client.Framework.Common;
    using Torritix.UUE.CoreCommon.Common.Configuration;
    using Torritix.UUE.SystrayPlugin.Core.Interfaces;
    using Torritix.UUE.CoreInterfaces;
    using Torritix.UUE.CoreCommon;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// SystrayPopupViewModel class
    /// </summary>
    public partial class SystrayPopupViewModel : ObservableObject, ISystrayPopupViewModel
    {
        /// <summary>
        /// OnLooker Detection Settings instance
        /// </summary>
        private IOnLookerDetectionSettings? _onLookerDetectionSettings;

        /// <summary>
        /// ICommonConfiguration instance
        /// </summary>
        private ICommonConfiguration? _commonConfiguration;

        /// <summary>
        /// ITitanNotification instance
        /// </summary>
        private ITitanNotification? _titanNotificationPlugin;

        /// <summary>
        /// ILog instance
        /// </summary>
        private readonly ILog? _log;

        /// <summary>
        /// Gets or sets the _systrayPopupPlugin
        /// </summary>
        private ISystrayPopupPlugin? _systrayPopupPlugin { get; set; }

        /// <summary>
        /// The variable to store notification Id
        /// </summary>
        [ObservableProperty]
        private Guid _notificationId;

        /// <summary>
        /// The variable to store custom notificaiton message
        /// </summary>
        [ObservableProperty]
        private string? _customNotification;

        /// <summary>
        /// The variable to store timeout value
        /// </summary>
        [ObservableProperty]
        private int _timeout;

        /// <summary>
        /// The variable to store osd timer value
        /// </summary>
        [ObservableProperty]
        private double _genericOSDTimerValue;

        /// <summary>
        /// The variable to store osd type
        /// </summary>
        [ObservableProperty]
        private OSDType _oSDType;

        /// <summary>
        /// The variable to store privacy content
        /// </summary>
        [ObservableProperty]
        private string? _privacyContent;

        /// <summary>
        /// The variable to store friendly name
        /// </summary>
        [ObservableProperty]
        private string? _friendlyName;

        /// <summary>
        /// Gets or sets the  close button click command
        /// </summary>
        [ObservableProperty]
        private ICommand? _closeButtonClickCommand;

        /// <summary>
        /// Gets or sets the snooze button click command
        /// </summary>
        [ObservableProperty]
        private ICommand? _snoozeButtonClickCommand;

        /// <summary>
        /// Gets or sets the enable button click command
        /// </summary>
        [ObservableProperty]
        private ICommand? _enableButtonClickCommand;

        /// <summary>
        /// Gets or sets the body click command
        /// </summary>
        [ObservableProperty]
        private ICommand? _bodyClickCommand;

        /// <summary>
        /// Gets or sets the osd timeout command
        /// </summary>
        [ObservableProperty]
        private ICommand? _oSDTimoutCommand;

        /// <summary>
        /// Gets or sets the OnScreenDisplayType to toggle between different display types like PopupPrompt,Panel,PrivacyAlert,TrackSnooze
        /// </summary>
        [ObservableProperty]
        private NotificationEnums.OnScreenDisplayType? _screenDisplayType;

        /// <summary>
        /// Gets or sets the Visibility of OD Notification Panel
        /// </summary>
        [ObservableProperty]
        private Visibility _odNotificationPanelVisibility;

        /// <summary>
        /// Gets or sets the Visibility of OD Notification Prompt
        /// </summary>
        [ObservableProperty]
        private Visibility _odNotificationPromptVisibility;

        /// <summary>
        /// Gets or sets the Visibility of OD Notification Frequent popup
        /// </summary>
        [ObservableProperty]
        private Visibility _odNotificationFrequentVisibility;

        /// <summary>
        /// Gets or sets the Visibility of OD Notification snooze button
        /// </summary>
        [ObservableProperty]
        private Visibility _odSnoozeVisibility;

        /// <summary>
        /// Gets or sets the Content of OD Notification Prompt
        /// </summary>
        [ObservableProperty]
        private string? _odNotificationPromptContent;

        /// <summary>
        /// Gets or sets the Description of OD Notification
        /// </summary>
        [ObservableProperty]
        private string? _odNotificationDescription;

        /// <summary>
        /// Variable to enable screen effect
        /// </summary>
        private bool _enableScreenEffect;

        /// <summary>
        /// Gets or sets the cancellation token
        /// </summary>
        private CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The PopupInteractionData
        /// </summary>
        public event EventHandler<PopupInteractionData>? PopupInteractionData;

        /// <summary>
        /// Event for refreshing Popup View.
        /// </summary>
        public event EventHandler? PopupRefresh;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystrayPopupViewModel" /> class.
        /// </summary>
        /// <param name="oSDType">The OSD type</param>
        /// <param name="log">The ILog Instance</param>
        /// <param name="systrayPopupPlugin">The Systray popup plugin instance</param>
        /// <param name="titanNotificationPlugin">The Titan Notification plugin</param>
        /// <param name="onLookerDetectionSettings">The onLookerDetectionSettings</param>
        /// <param name="commonConfiguration">commonConfiguration instance</param>
        /// <param name="onScreenDisplayType">The onScreenDisplayType instance</param>
        /// <param name="title">The Title</param>
        /// <param name="description">The Description</param>
        /// <param name="enableScreenEffect">The enable screen effect</param>
        /// <param name="friendlyName">The friendly name</param>
        public SystrayPopupViewModel(
            OSDType oSDType,
            ILog? log = null,
            ISystrayPopupPlugin? systrayPopupPlugin = null,
            ITitanNotification? titanNotificationPlugin = null,
            IOnLookerDetectionSettings? onLookerDetectionSettings = null,
            ICommonConfiguration? commonConfiguration = null,
            NotificationEnums.OnScreenDisplayType? onScreenDisplayType = null,
            string? title = null,
            string? description = null,
            bool enableScreenEffect = false,
            string? friendlyName = null)
        {
            OSDType = oSDType;
            this._log = log;
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - Constructor - Enter - OnScreenDisplayType={onScreenDisplayType},title={title},description={description},enableScreenEffect={enableScreenEffect}");
            this._systrayPopupPlugin = systrayPopupPlugin;
            this._titanNotificationPlugin = titanNotificationPlugin;
            this._onLookerDetectionSettings = onLookerDetectionSettings;
            this._commonConfiguration = commonConfiguration;
            this._enableScreenEffect = enableScreenEffect;
            // Setting the backing field directly raises no change notification; this is fine here
            // because no view is bound yet during construction.
            this._friendlyName = friendlyName;
            // Body, close and timeout commands are created for every layout, so those interactions
            // always have a handler.
            this.BodyClickCommand = new RelayCommand<string>(this.OnBodyClick);
            this.CloseButtonClickCommand = new RelayCommand<string>(this.OnCloseButtonClick);
            this.OSDTimoutCommand = new RelayCommand<string>(this.OnOSDTimeout);
            this.ScreenDisplayType = onScreenDisplayType;

            // When no display type is given, none of the visibilities is set here and each stays
            // at the Visibility default, which is Visible. The snooze and enable commands also
            // stay null.
            if (onScreenDisplayType != null)
            {
                if (onScreenDisplayType == NotificationEnums.OnScreenDisplayType.PrivacyAlert)
                {
                    // PrivacyAlert
                    // Show -> OdNotificationFrequent:true; All other hide
                    this.OdNotificationFrequentVisibility = Visibility.Visible;
                    this.OdNotificationPromptVisibility = Visibility.Collapsed;
                    this.OdNotificationPanelVisibility = Visibility.Collapsed;
                    this.OdSnoozeVisibility = Visibility.Collapsed;
                    // Only PrivacyAlert and TrackSnooze get an enable command; the prompt and
                    // panel layouts leave it null.
                    this.EnableButtonClickCommand = new RelayCommand<string>(this.OnEnableButtonClick);
                }
                else if (onScreenDisplayType == NotificationEnums.OnScreenDisplayType.PopupPrompt)
                {
                    // PopUp Prompt
                    //Show-> OdNotificationPrompt:true, All other hide
                    this.OdNotificationPromptVisibility = Visibility.Visible;
                    this.OdNotificationFrequentVisibility = Visibility.Collapsed;
                    this.OdNotificationPanelVisibility = Visibility.Collapsed;
                    this.OdSnoozeVisibility = Visibility.Collapsed;
                }
                else if (onScreenDisplayType == NotificationEnums.OnScreenDisplayType.Panel)
                {
                    //Panel
                    //Show-> OdNotificationPanel:true, All other hide
                    this.OdNotificationPanelVisibility = Visibility.Visible;
                    this.OdNotificationPromptVisibility = Visibility.Collapsed;
                    this.OdNotificationFrequentVisibility = Visibility.Collapsed;
                    this.OdSnoozeVisibility = Visibility.Collapsed;
                }
                else if (onScreenDisplayType == NotificationEnums.OnScreenDisplayType.TrackSnooze)
                {
                    // On Screen Display Type Popup Track snooze- -> Snooze Icon
                    //Show-> OdSnooze:true All other hide
                    this.OdNotificationPanelVisibility = Visibility.Collapsed;
                    this.OdNotificationPromptVisibility = Visibility.Collapsed;
                    this.OdNotificationFrequentVisibility = Visibility.Collapsed;
                    this.OdSnoozeVisibility = Visibility.Visible;
                    // The snooze command exists only for the TrackSnooze layout.
                    this.SnoozeButtonClickCommand = new RelayCommand<string>(this.OnSnoozeButtonClick);
                    this.EnableButtonClickCommand = new RelayCommand<string>(this.OnEnableButtonClick);
                }
            }

            // A null or empty title leaves the prompt content at its default instead of replacing
            // it with an empty string.
            if (!string.IsNullOrEmpty(title))
            {
                this.OdNotificationPromptContent = title;
            }

            // The description follows the same rule, so an empty value never overwrites it.
            if (!string.IsNullOrEmpty(description))
            {
                this.OdNotificationDescription = description;
            }

            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - Constructor - Exit - OnScreenDisplayType={onScreenDisplayType},OdNotificationFrequentVisibility={this.OdNotificationFrequentVisibility},OdNotificationPromptVisibility={this.OdNotificationPromptVisibility},OdNotificationPanelVisibility={this.OdNotificationPanelVisibility},OdSnoozeVisibility={this.OdSnoozeVisibility},OdNotificationPromptContent={this.OdNotificationPromptContent} and OdNotificationDescription={this.OdNotificationDescription}");
        }

        /// <summary>
        /// Method to handle the OSD timeout
        /// </summary>
        /// <param name="param">event argument</param>
        private void OnOSDTimeout(string? param)
        {
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnOSDTimeout - Enter - {param}");
            // Every interaction carries the current NotificationId, so the host can match it to
            // the notification that raised it.
            var osdTimeoutData = new PopupInteractionData(this.NotificationId)
            {
                ActivationData = new Dictionary<string, string>(),
            };
            // A blank or whitespace parameter still raises the event, with an empty ActivationData
            // dictionary.
            if (!string.IsNullOrWhiteSpace(param))
            {
                // The key tells the host this was a timeout, and the value is the command
                // parameter from the view.
                osdTimeoutData.ActivationData.Add("OSDTimeout", param);
            }

            // With no subscriber, nothing is raised and the timeout is only logged.
            this.PopupInteractionData?.Invoke(this, osdTimeoutData);

            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnOSDTimeout - Exit");
        }

        /// <summary>
        /// Method to handle close click event
        /// </summary>
        /// <param name="param">event argument</param>
        private void OnCloseButtonClick(string? param)
        {
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnCloseButtonClick - Enter - {param}");
            // Only a close from the Panel layout of a presence-detection popup closes the noise form; other layouts
            // and OSD types just report the click.
            if (param == "OdNotificationPanel" && this.OSDType == OSDType.PresenceDetection)
            {
                this._systrayPopupPlugin?.CloseNoiseForm(true);
            }

            var closeButtonClickData = new PopupInteractionData(this.NotificationId)
            {
                ActivationData = new Dictionary<string, string>(),
            };
            // The close key is added only for a non-blank parameter, so the host must also handle
            // empty activation data.
            if (!string.IsNullOrWhiteSpace(param))
            {
                closeButtonClickData.ActivationData.Add("CloseButtonClicked", param);
            }

            this.PopupInteractionData?.Invoke(this, closeButtonClickData);

            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnCloseButtonClick - Exit");
        }

        /// <summary>
        /// Method to handle Snooze click event
        /// </summary>
        /// <param name="param">event argument</param>
        [ExcludeFromCodeCoverage]
        private void OnSnoozeButtonClick(string? param)
        {
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnSnoozeButtonClick - Enter - {param}");
            // Snooze has effect only on the presence-detection OSD type; elsewhere the click is logged and
            // nothing else happens.
            if (this.OSDType == OSDType.PresenceDetection)
            {
                // Snooze closes the noise form with false, while close and body clicks pass true.
                this._systrayPopupPlugin?.CloseNoiseForm(false);
                try
                {
                    this._onLookerDetectionSettings?.StartOdSnooze();

                    // The timestamp is only written when both settings and configuration are
                    // present. StartOdSnooze above still runs when only the settings exist.
                    if (this._onLookerDetectionSettings != null && this._commonConfiguration != null)
                    {
                        // The snooze end is local time plus the configured OdSnooze in minutes;
                        // for example, with OdSnooze 30 and a click at 10:00 the stored timestamp
                        // is 10:30.
                        var odSnoozedUntilTimeStamp = DateTime.Now.AddMinutes(this._onLookerDetectionSettings.OdSnooze);
                        this._commonConfiguration.ODSnoozedUntilTimeStamp = odSnoozedUntilTimeStamp;
                    }

                    // Regardless whether an OD event was detected or not, popup notification.
                    var faceKeysSnoozeXmlString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ActionCenterNotificationModel xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.datacontract.org/2004/07/Torritix.Enterprise.Client.Framework.Contract.Toast\"><Contract>IProximitySensor</Contract><FriendlyName>PresenceDetectionOverlayNotificationSnooze</FriendlyName><AttributionText>{SnoozeTime}</AttributionText></ActionCenterNotificationModel>".Replace(
                        "{SnoozeTime}", this._onLookerDetectionSettings?.OdSnooze.ToString());
                    using CancellationTokenSource cts = new();
                    this.CancellationToken = cts.Token;

                    // The custom popup's display window opens 5 seconds after the click and closes
                    // 15 minutes after it. The XML's AttributionText carries the OdSnooze value as
                    // text, and is empty when no settings instance was given.
                    this._titanNotificationPlugin?.NewCustomPopup(
                        NotificationConstants.SystrayPopupPluginId,
                        NotificationConstants.SystrayPopupPluginId,
                        faceKeysSnoozeXmlString,
                        new NotificationDuration(
                            new DateTimeOffset(DateTime.Now.AddSeconds(5)),
                            new DateTimeOffset(DateTime.Now.AddMinutes(15))),
                        string.Empty,
                        this.CancellationToken);
                }
                catch (Exception ex)
                {
                    this._log?.Error(
                        $"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - : Error occurred in  - OnSnoozeButtonClick",
                        ex.ToString());
                }
                finally
                {
                    // The host hears of the snooze click whether the snooze steps succeed or throw.
                    var snoozeButtonClickData = new PopupInteractionData(this.NotificationId)
                    {
                        ActivationData = new Dictionary<string, string>(),
                    };
                    if (!string.IsNullOrWhiteSpace(param))
                    {
                        snoozeButtonClickData.ActivationData.Add("SnoozeButtonClicked", param);
                    }

                    this.PopupInteractionData?.Invoke(this, snoozeButtonClickData);
                }
            }

            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnSnoozeButtonClick - Exit");
        }

        /// <summary>
        /// Method to handle enable button click event
        /// </summary>
        /// <param name="param">event argument</param>
        private void OnEnableButtonClick(string? param)
        {
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnEnableButtonClick - Enter - {param}");
            // On other OSD types an enable click only logs and reports nothing to the host.
            if (this.OSDType == OSDType.PresenceDetection)
            {
                // When screen effects are off, or ScreenEffect matches neither name, this data is
                // sent as built here.
                var enableButtonClickData = new PopupInteractionData(this.NotificationId);
                if (this._enableScreenEffect)
                {
                    // Texturize
                    if (this._onLookerDetectionSettings?.ScreenEffect == "Texturize")
                    {
                        // The noise form is shown with this notification's id, custom text and
                        // layout before the host is notified.
                        this._systrayPopupPlugin?.ShowNoiseForm(this.NotificationId, CustomNotification, ScreenDisplayType, true);

                        // Replacing enableButtonClickData with empty activationdata. This will help LC panel to load with user settings.
                        if (!string.IsNullOrWhiteSpace(param))
                        {
                            enableButtonClickData.ActivationData.Add("EnableButtonClicked", param);
                        }
                        else
                        {
                            // Without a parameter the data is rebuilt with an empty dictionary, so
                            // the host gets no button key and loads the panel with user settings.
                            enableButtonClickData = new PopupInteractionData(this.NotificationId) { ActivationData = new Dictionary<string, string>() };
                        }
                    }
                }

                // The two enable branches test ScreenEffect against different strings, so at most
                // one applies. SafeScreen sends a fixed action payload that replaces the default
                // data built above.
                if (this._enableScreenEffect)
                {
                    //SafeScreen
                    if (this._onLookerDetectionSettings?.ScreenEffect == "SafeScreen")
                    {
                        // The payload names the contract, friendly name and ApplyScreenEffect
                        // action, and passes this notification id as the toast id so the host can
                        // match the request.
                        enableButtonClickData = new PopupInteractionData(this.NotificationId)
                        {
                            ActivationData = new Dictionary<string, string> {
                                { "UIPluginId", string.Empty },
                                { "ContractName", "IProximitySensor" },
                                { "FriendlyName", "PresenceDetectionSafeScreenOverlayNotification" },
                                { "Action", "ApplyScreenEffect" },
                                { "ToastId", this.NotificationId.ToString() },
                            },
                        };

                    }

                }

                this.PopupInteractionData?.Invoke(this, enableButtonClickData);
            }

            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnEnableButtonClick - Exit");
        }

        /// <summary>
        /// Method to handle body click event
        /// </summary>
        /// <param name="param">event argument</param>
        [ExcludeFromCodeCoverage]
        private void OnBodyClick(string? param)
        {
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnBodyClick - Enter - {param}");
            if (this.OSDType == OSDType.PresenceDetection)
            {
                var protocolParameters = new ProtocolParameters(NotificationConstants.PresenceDetectionPluginId);
                string? protocolString = this._systrayPopupPlugin?.BuildProtocolString(protocolParameters);

                // An empty or missing protocol string is logged instead of launched, since
                // building a Uri from it would throw.
                if (!string.IsNullOrEmpty(protocolString))
                {
                    // Launch PresenceDetection Page
                    Windows.System.Launcher.LaunchUriAsync(new Uri(protocolString)).GetAwaiter().GetResult();
                }
                else
                {
                    this._log?.Error($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnBodyClick - Protocol is Empty/Null - {protocolString}");
                }

                // The noise form is closed whether or not the page was launched.
                this._systrayPopupPlugin?.CloseNoiseForm(true);
            }

            // The body click is reported for every OSD type, not only presence detection.
            var bodyClickData = new PopupInteractionData(this.NotificationId)
            {
                ActivationData = new Dictionary<string, string>(),
            };
            if (!string.IsNullOrWhiteSpace(param))
            {
                bodyClickData.ActivationData.Add("BodyClicked", param);
            }

            this.PopupInteractionData?.Invoke(this, bodyClickData);
            this._log?.Info($"{LoggerConstants.SystrayPopupPluginName} - {LoggerConstants.SystrayPopupViewModelName} - OnBodyClick - Exit");
        }

        /// <summary>
        /// Method to handle popup refresh to reset focus.
        /// </summary>
        public void ResetViewFocus()
        {
            // Raises PopupRefresh with empty arguments so the view can reset focus; nothing
            // happens with no subscriber.
            this.PopupRefresh?.Invoke(this, new EventArgs());
        }
    }
}
