/*
 * Backs an audio on-screen notification popup. The constructor uses the display type to choose
 * between a text-only layout and a layout with Yes and No buttons, and it wires commands for
 * button, body and choice clicks. Each user action and each close becomes a PopupInteractionData
 * whose ActivationData dictionary records the notification, contract, action and value. One helper
 * raises it through the PopupInteractionData event and also sets IsCloseCalled. A body click first
 * asks the systray plugin for a protocol URI and launches it before raising the event. For the
 * voice quality monitoring choice, closing the popup is reported as a Yes answer.
 */
namespace Torritix.UUE.SystrayPopupPlugin.Audio.ViewModel
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;
    using global::Torritix.UUE.CoreCommon.Notification;
    using global::Torritix.UUE.CoreCommon.Notification.Models;
    using global::Torritix.UUE.SystrayPopupPlugin.Audio.Interfaces;
    using global::Torritix.UUE.SystrayPopupPlugin.Interfaces;
    using global::Torritix.UUE.SystrayPopupPlugin.Model;
    using BELVEDOR.Manager.Interfaces;
    using BELVEDOR.Systray.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Windows.Foundation;
    using Windows.System;

    /// <summary>
    /// GenericAudioOsdViewModel class.
    /// </summary>
    public class GenericAudioOsdViewModel : ObservableObject, IGenericAudioOsdViewModel
    {
        // ViewModel console instance
        private IConsole _console;

        // ViewModel logger instance
        private ILog _log;

        // Button click command
        private ICommand _buttonClickCommand;

        // Body click command
        private ICommand _bodyClickCommand;

        /// <summary>
        /// Bound to the Yes button of the two-button layout; the constructor assigns it only for
        /// VoiceQualityMonitoringOption and VoiceIsolationOption, so for other types it stays null.
        /// </summary>
        private ICommand _yesClickCommand;

        /// <summary>
        /// No-button counterpart of _yesClickCommand, assigned under the same two display types.
        /// </summary>
        private ICommand _noClickCommand;

        /// <summary>
        /// Action center notification
        /// </summary>
        private readonly ActionCenterNotificationModel _actionCenterNotification;

        /// <summary>
        /// CancellationToken property.
        /// </summary>
        private CancellationToken CancellationToken { get; }

        /// <summary>
        /// PopupInteractionData event.
        /// </summary>
        public event EventHandler<PopupInteractionData> PopupInteractionData;

        /// <summary>
        /// Gets or sets the SystrayPopupPlugin object
        /// </summary>
        private ISystrayPopupPlugin _systrayPopupPlugin { get; set; }

        /// <summary>
        /// RemoveMyBackgroundnoiseNotificationId
        /// </summary>
        public Guid RemoveMyBackgroundnoiseNotificationId { get; set; }

        /// <summary>
        /// Notification Id
        /// </summary>
        public Guid NotificationId { get; set; }

        /// <summary>
        /// Body click command
        /// </summary>
        public ICommand BodyClickCommand
        {
            get
            {
                return _bodyClickCommand;
            }
            set
            {
                // SetProperty stores the command and raises PropertyChanged only when the new
                // value differs from the stored one.
                SetProperty(ref _bodyClickCommand, value);
            }
        }

        /// <summary>
        /// Runs VoiceQualityMonitorPopupYesButton_Click or VoiceIsolationPopupYesButton_Click,
        /// depending on which option type the constructor received.
        /// </summary>
        public ICommand YesClickCommand
        {
            get
            {
                return _yesClickCommand;
            }
            set
            {
                SetProperty(ref _yesClickCommand, value);
            }
        }

        /// <summary>
        /// Runs the matching No handler; both No handlers report the value "No" under their own
        /// option action.
        /// </summary>
        public ICommand NoClickCommand
        {
            get
            {
                return _noClickCommand;
            }
            set
            {
                SetProperty(ref _noClickCommand, value);
            }
        }


        /// <summary>
        /// GenericAudioOsdViewModel constructor
        /// </summary>
        /// <param name="console">The console instance.</param>
        /// <param name="log">The log instance.</param>
        /// <param name="systrayPopupPlugin">The ISystrayPopupPlugin instance.</param>
        /// <param name="actionCenterNotification"></param>
        /// <param name="onScreenDisplayType"></param>
        public GenericAudioOsdViewModel(IConsole console, ILog log, ISystrayPopupPlugin systrayPopupPlugin, ActionCenterNotificationModel actionCenterNotification, OnScreenDisplayType? onScreenDisplayType = null, string title = null, string description = null)
        {
            _actionCenterNotification = actionCenterNotification;
            _console = console;
            _log = log;
            _systrayPopupPlugin = systrayPopupPlugin;
            // Kept so that CloseCustomOSD and GetUserClosedData can later decide whether a close
            // counts as a Yes answer.
            OnScreenDisplay = onScreenDisplayType;
            // The button and body commands are created for every display type; the Yes/No commands
            // are created only in the two option branches below.
            ButtonClickCommand = new RelayCommand<string>(OnButtonClick);
            BodyClickCommand = new RelayCommand<string>(OnBodyClick);
            // Description and title go into fields whose setters raise no PropertyChanged, so
            // later changes to them are not announced to bindings.
            NotificationDescription = description;
            NotificationContent = title;
            // A null type counts as a plain notification: the text layout is shown and the button
            // layout collapsed. Example: VoiceIsolationOff matches here and leaves YesClickCommand
            // and NoClickCommand null.
            if (onScreenDisplayType == null ||
               onScreenDisplayType == OnScreenDisplayType.RemoveMyBackgroundNoise
               || onScreenDisplayType == OnScreenDisplayType.RemoveMyBackgroundNoiseAndVoiceIsolation
               || onScreenDisplayType == OnScreenDisplayType.VoiceQualityMonitoring
               || onScreenDisplayType == OnScreenDisplayType.VoiceQualityMonitoringConfirm
               || onScreenDisplayType == OnScreenDisplayType.VoiceIsolationOff)
            {
                BasicNotificationVisibility = Visibility.Visible;
                NotificationWithButtonsVisibility = Visibility.Collapsed;
            }
            // The two option types are the only ones that show the Yes/No layout; each binds its
            // own pair of handlers, which differ only in the action string they report.
            if (onScreenDisplayType == OnScreenDisplayType.VoiceQualityMonitoringOption)
            {
                BasicNotificationVisibility = Visibility.Collapsed;
                NotificationWithButtonsVisibility = Visibility.Visible;
                YesClickCommand = new RelayCommand(VoiceQualityMonitorPopupYesButton_Click);
                NoClickCommand = new RelayCommand(VoiceQualityMonitorPopupNoButton_Click);

            }
            if (onScreenDisplayType == OnScreenDisplayType.VoiceIsolationOption)
            {
                BasicNotificationVisibility = Visibility.Collapsed;
                NotificationWithButtonsVisibility = Visibility.Visible;
                YesClickCommand = new RelayCommand(VoiceIsolationPopupYesButton_Click);
                NoClickCommand = new RelayCommand(VoiceIsolationPopupNoButton_Click);
            }
        }

        /// <summary>
        /// Gets or sets the onscreendisplay type.
        /// </summary>
        public OnScreenDisplayType? OnScreenDisplay { get; set; }

        /// <summary>
        /// Holds the constructor's title argument; the plain setter raises no change notification.
        /// </summary>
        private string _notificationContent;
        /// <summary>
        /// Gets or sets the notificationcontent.
        /// </summary>
        public string NotificationContent
        {
            get
            {
                return _notificationContent;
            }
            set
            {
                _notificationContent = value;
            }
        }

        private string _NotificationDescription;
        /// <summary>
        /// Gets or sets the NotificationDescription.
        /// </summary>
        public string NotificationDescription
        {
            get
            {
                return _NotificationDescription;
            }
            set
            {
                _NotificationDescription = value;
            }
        }

        /// <summary>
        /// Together with NotificationWithButtonsVisibility this switches between the two layouts;
        /// each constructor branch sets the pair to opposite values.
        /// </summary>
        private Visibility _basicNotificationVisibility;
        /// <summary>
        /// Gets or sets the  BasicNotificationVisibility visibility.
        /// </summary>
        public Visibility BasicNotificationVisibility
        {
            get
            {
                return _basicNotificationVisibility;
            }
            set
            {
                this._basicNotificationVisibility = value;
            }
        }

        private Visibility _notificationWithButtonsVisibility;
        /// <summary>
        /// Gets or sets the NotificationWithButtonsVisibility
        /// </summary>
        public Visibility NotificationWithButtonsVisibility
        {
            get
            {
                return this._notificationWithButtonsVisibility;
            }
            set
            {
                this._notificationWithButtonsVisibility = value;
            }
        }

        /// <summary>
        /// Gets or sets the button click command.
        /// </summary>
        public ICommand ButtonClickCommand
        {
            get
            {
                return _buttonClickCommand;
            }
            set
            {
                SetProperty(ref _buttonClickCommand, value);
            }
        }

        private bool removebackground;
        

        // Is close called
        /// <summary>
        /// Is close called
        /// </summary>
        public bool IsCloseCalled { get; set; } = false;

        /// <summary>
        /// OnButtonClick
        /// </summary>
        /// <param name="param">param value</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void OnButtonClick(string param)
        {
            // The button's command parameter is forwarded under the key "ButtonClicked"; a null,
            // empty or whitespace parameter leaves the dictionary empty. Example: parameter
            // "Close" gives one entry, ButtonClicked = Close.
            PopupInteractionData eventData = new PopupInteractionData(NotificationId)
            {
                ActivationData = new Dictionary<string, string>(),
            };

            if (!string.IsNullOrWhiteSpace(param))
            {
                eventData.ActivationData.Add("ButtonClicked", param);
            }
            InvokePopupInteraction(eventData);
        }

        /// <summary>
        /// OnBodyClick
        /// </summary>
        /// <param name="param">param value</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void OnBodyClick(string param)
        {
            // When the notification has no Contract or FriendlyName, these fall back to "IAudio"
            // and "BodyClicked"; Action and Value are fixed to "BodyClicked".
            var eventData = new PopupInteractionData(NotificationId)
            {
                ActivationData = new Dictionary<string, string>
                {
                    { "NotificationId", _actionCenterNotification.Id.ToString() },
                    { "Contract", _actionCenterNotification.Contract ?? "IAudio" },
                    { "FriendlyName", _actionCenterNotification.FriendlyName ?? "BodyClicked" },
                    { "Action", "BodyClicked" },
                    { "Value", "BodyClicked" }
                }
            };
            const string pluginParameter = "1";
            // The plugin turns the audio plugin id and parameter "1" into a protocol string; if
            // the plugin reference is null the result is null, so the else branch only logs.
            var uri = _systrayPopupPlugin?.BuildProtocolString(new ProtocolParameters(NotificationConstants.AudioPluginId)
            {
                PluginParamter = pluginParameter
            });
            if (!string.IsNullOrEmpty(uri))
            {
                // GetAwaiter().GetResult() blocks the calling thread until the launch operation
                // completes, and its bool result is discarded. If the Uri constructor throws on
                // the string, the event below is not raised.
                Windows.Foundation.IAsyncOperation<bool> launchUriAsync = Launcher.LaunchUriAsync(new Uri(uri));
                launchUriAsync.GetAwaiter().GetResult();
            }
            else
            {
                _log?.Error(($"{"SystrayPopupPlugin"} - {nameof(GenericAudioOsdViewModel)} - OnBodyClick - Protocol is Empty/Null - {uri}"));

            }
            // The event is raised whether or not a launch happened, so subscribers learn of the
            // body click even when the URI was empty.
            InvokePopupInteraction(eventData);

        }


        /// <summary>
        /// The voice quality monitoring handlers report Action "VoiceQualityMonitoringOption" with
        /// Value "No" or "Yes".
        /// </summary>
        private void VoiceQualityMonitorPopupNoButton_Click()
        {
            InvokePopupInteraction(GetPopupInteractionData("VoiceQualityMonitoringOption", "No"));
        }

        private void VoiceQualityMonitorPopupYesButton_Click()
        {
            InvokePopupInteraction(GetPopupInteractionData("VoiceQualityMonitoringOption", "Yes"));
        }

        /// <summary>
        /// Builds the activation data for Yes/No answers, keyed by the NotificationId property.
        /// Contract falls back to "IAudio" and FriendlyName to the action when the notification
        /// leaves them null. Example: ("VoiceIsolationOption", "No") with a null FriendlyName gives
        /// FriendlyName and Action "VoiceIsolationOption" and Value "No".
        /// </summary>
        private PopupInteractionData GetPopupInteractionData(string action, string value)
        {
            return new PopupInteractionData(NotificationId)
            {
                ActivationData = new Dictionary<string, string>
                {
                    { "NotificationId", _actionCenterNotification.Id.ToString() },
                    { "Contract", _actionCenterNotification.Contract ?? "IAudio" },
                    { "FriendlyName", _actionCenterNotification.FriendlyName ?? action },
                    { "Action", action },
                    { "Value", value }
                }
            };
        }

        /// <summary>
        /// The voice isolation handlers mirror the voice quality ones, using Action
        /// "VoiceIsolationOption".
        /// </summary>
        private void VoiceIsolationPopupYesButton_Click()
        {
            InvokePopupInteraction(GetPopupInteractionData("VoiceIsolationOption", "Yes"));
        }

        private void VoiceIsolationPopupNoButton_Click()
        {
            InvokePopupInteraction(GetPopupInteractionData("VoiceIsolationOption", "No"));

        }

        /// <summary>
        /// CloseCustomOSD
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void CloseCustomOSD()
        {
            // Exceptions from logging or from event subscribers are caught below and logged, so
            // they do not reach the caller of the close.
            try
            {
                _log.Info($"Close called -- DisplayType: {OnScreenDisplay} -- NotificationId: {NotificationId}");
                // Closing the voice quality monitoring choice is reported as a Yes answer; every
                // other type reports an empty dictionary.
                if (OnScreenDisplay == OnScreenDisplayType.VoiceQualityMonitoringOption)
                {
                    InvokePopupInteraction(GetPopupInteractionData("VoiceQualityMonitoringOption", "Yes"));
                }
                else
                {
                    PopupInteractionData eventData = new PopupInteractionData(NotificationId)
                    {
                        ActivationData = new Dictionary<string, string>(),
                    };

                    InvokePopupInteraction(eventData);
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Get user closed data
        /// </summary>
        /// <param name="notificationId"></param>
        /// <returns></returns>
        public PopupInteractionData GetUserClosedData(Guid notificationId)
        {
            // Uses the same close-as-Yes rule as CloseCustomOSD, but returns the data instead of
            // raising it and leaves IsCloseCalled unchanged. The Yes branch uses the
            // NotificationId property; only the other branch uses the argument.
            if (OnScreenDisplay == OnScreenDisplayType.VoiceQualityMonitoringOption)
            {         
                return GetPopupInteractionData("VoiceQualityMonitoringOption","Yes");               
            }
            // No ActivationData initializer is given here, unlike the empty dictionary
            // CloseCustomOSD sends.
            return new PopupInteractionData(notificationId);
        }

        /// <summary>
        /// Invoke popupinteraction
        /// </summary>
        /// <param name="popupInteractionData"></param>
        private void InvokePopupInteraction(PopupInteractionData popupInteractionData)
        {
            // Set before raising, so it is true even when no handler is subscribed; every click
            // handler and CloseCustomOSD pass through here.
            IsCloseCalled = true;
            // The null-conditional invoke means nothing is raised when there are no subscribers.
            PopupInteractionData?.Invoke(this, popupInteractionData);
        }
    }
}
