/*
 * Backs the onlooker detection settings panel: settings are read into backing fields at
 * construction, user edits are written back through property setters, and single values are
 * re-read when refresh messages name a changed setting. Turning detection on needs user consent;
 * without it a consent plugin is shown and the change waits for a UserPresenceDetectionPayload.
 * The toggle write runs on a background task, and the bound value changes only after it finishes
 * without error. A connected external sensor forces the toggle off, and snooze text is rebuilt
 * from a time stamp. Failures are logged and sent as ExceptionHandlingPayload messages.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Common.Configuration;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using Microsoft.Win32;
using PresenceDetectionResources = Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Languages.Resources;
using StickyBannerResource = Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages.Resources;
using Torritix.Enterprise.Client.Framework.Contract;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.ViewModels
{
    public partial class OnLookerDetectionViewModel : ObservableRecipient, IOnLookerDetectionViewModel
    {
        private readonly IOnLookerDetectionSettings _onLookerDetectionSettings;
        private readonly ILog _log;
        private readonly ICommonConfiguration _configuration;
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;
        private readonly IShowPluginManager _showPluginManager;
        private readonly IUserConsentViewModel _userConsentViewModel;
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;
        private Visibility _featureVisibility;
        /// <summary>
        /// Shown state of the detection toggle; it is only changed after a successful write, a
        /// settings re-read or an external sensor check, never directly by the setter.
        /// </summary>
        private bool _odToggleOn;
        /// <summary>
        /// Default used only until ReadAndRefreshSettings replaces it with the stored effect.
        /// </summary>
        private string _screenEffect = "Texturize";
        private bool _isOdSnoozeEnabled;
        private int _odSnoozeTimer;
        private bool? _isOdNotification;
        /// <summary>
        /// Starts collapsed and is recalculated from the screen effect during initialization.
        /// </summary>
        private Visibility _odPromptVisibility = Visibility.Collapsed;
        /// <summary>
        /// The nullable flags can hold null from the view, but null is written to settings as false
        /// while the field keeps null.
        /// </summary>
        private bool? _isOdPrompt;
        private bool? _isOdFrequent;
        [ObservableProperty]
        private string _snoozedText;
        [ObservableProperty]
        private string _a11ySnoozedText;
        private bool _isODExpanded;
        private bool _onLookerToolTipEnabled;
        /// <summary>
        /// Tooltip text comes from the banner resources with leading and trailing periods trimmed,
        /// so "Sensor in use." becomes "Sensor in use".
        /// </summary>
        private string _onLookerToolTipContent = StickyBannerResource.PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION.Trim('.');

        public OnLookerDetectionViewModel(
            IOnLookerDetectionSettings onLookerDetectionSettings,
            ILog log,
            ICommonConfiguration configuration,
            IPresenceDetectionConfiguration presenceDetectionConfiguration,
            IShowPluginManager showPluginManager,
            IPresenceDetectionSettings presenceDetectionSettings,
            IUserConsentViewModel userConsentViewModel
            )
        {
            // Every dependency is required; a null argument fails at construction instead of at
            // first use.
            _onLookerDetectionSettings = onLookerDetectionSettings ?? throw new ArgumentNullException(nameof(onLookerDetectionSettings));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _userConsentViewModel = userConsentViewModel ?? throw new ArgumentNullException(nameof(userConsentViewModel));
            _presenceDetectionSettings = presenceDetectionSettings ?? throw new ArgumentNullException(nameof(presenceDetectionSettings));
            try
            {
                // Setting IsActive calls OnActivated, which registers the message handlers before
                // Initialize reads any settings.
                IsActive = true;
                Initialize();
            }
            catch (SettingsNotFoundException ex)
            {
                // Only SettingsNotFoundException is caught here; it is logged and forwarded so the
                // view can show the error while the view model stays usable.
                _log.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} Constructor raised an exception - {ex}");
                Messenger.Send(new ExceptionHandlingPayload(ex.Message));
            }

            // Subscribed whether or not initialization succeeded, so a locale change can still
            // reformat the snooze text.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        public Visibility FeatureVisibility
        {
            get => _featureVisibility;
            set => SetProperty(ref _featureVisibility, value);
        }

        public bool OdToggleOn
        {
            get => _odToggleOn;
            // The setter never writes the field itself; it either opens the consent flow or starts
            // the asynchronous write, so a binding reading back at once still sees the old value.
            set => ShowUserConsentOrSetODToggle(value);
        }

        public string ScreenEffect
        {
            get => _screenEffect;
            set
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting ScreenEffect to - {value} ");
                    // The setting is written first; if that write throws, the field, change
                    // notification and prompt visibility all keep their previous state.
                    _onLookerDetectionSettings.ScreenEffect = value;
                    SetProperty(ref _screenEffect, value);
                    // The prompt option only matters when some effect is applied, so it is hidden
                    // for "NoEffect" and shown for any other value, including an unknown one.
                    OdPromptVisibility = _screenEffect == "NoEffect" ? Visibility.Collapsed : Visibility.Visible;
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting ScreenEffect Setting raised an exception. - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        public bool IsOdSnoozeEnabled
        {
            get => _isOdSnoozeEnabled;
            set => SetProperty(ref _isOdSnoozeEnabled, value);
        }

        public int OdSnoozeTimer
        {
            get => _odSnoozeTimer;
            set
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdSnoozeTimer to - {value} ");
                    // Written before the field, so a failed write leaves the shown timer at its
                    // previous value; both the service error and any other exception are reported
                    // the same way.
                    _onLookerDetectionSettings.OdSnooze = value;
                    SetProperty(ref _odSnoozeTimer, value);
                }
                catch (ServiceUnavailableException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - OdSnoozeTimer Setting raised an exception. - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (Exception ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - OdSnoozeTimer raised an exception. - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        public bool? IsOdNotification
        {
            get => _isOdNotification;
            set
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting IsOdNotification to - {value} ");
                    // A null (indeterminate) value is stored as false, while the field keeps null
                    // for the view.
                    _onLookerDetectionSettings.OdNotification = value ?? false;
                    SetProperty(ref _isOdNotification, value);
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdNotification preference raised an exception. - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        public Visibility OdPromptVisibility
        {
            get => _odPromptVisibility;
            set
            {
                _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdPromptVisibility to - {value} ");
                // Not persisted; the value is only derived from the screen effect, so it can be
                // set freely from either the setter or a refresh.
                SetProperty(ref _odPromptVisibility, value);
            }
        }

        public bool? IsOdPrompt
        {
            get => _isOdPrompt;
            set
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting IsOdPrompt to - {value} ");
                    // Null becomes false in settings; the field keeps the value as given.
                    _onLookerDetectionSettings.OdPrompt = value ?? false;
                    SetProperty(ref _isOdPrompt, value);
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - ODPrompt preference Setting raised an exception. - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        public bool? IsOdFrequent
        {
            get => _isOdFrequent;
            set
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting IsOdFrequent to - {value} ");
                    // Same pattern as the other flags: persist first, so a missing setting leaves
                    // the field untouched.
                    _onLookerDetectionSettings.OdNotificationFrequent = value ?? false;
                    SetProperty(ref _isOdFrequent, value);
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Error occured in RefreshSettings - {ex}");
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        public bool IsODExpanded
        {
            get => _isODExpanded;
            set
            {
                // Unlike the settings-backed properties, the field is updated before the
                // configuration write, so the view changes even if that write fails.
                SetProperty(ref _isODExpanded, value);
                _presenceDetectionConfiguration.ODExpanded = value;
            }
        }

        public bool IsSupportSafeScreen
        {
            get
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - getting SupportSafeScreen value");
                    // Read live on every get rather than cached, and reported as false when the
                    // setting cannot be found.
                    return _onLookerDetectionSettings.SupportSafeScreen;
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Error occured while getting SupportSafeScreen - {ex}");
                    return false;
                }
            }
        }

        public bool OnLookerToolTipEnabled
        {
            get => _onLookerToolTipEnabled;
            set => SetProperty(ref _onLookerToolTipEnabled, value);
        }

        public string OnLookerToolTipContent
        {
            get => _onLookerToolTipContent;
            set => SetProperty(ref _onLookerToolTipContent, value);
        }

        private void Initialize()
        {
            try
            {
                _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Initializing Enter ");
                // The panel is shown only when the settings say onlooker detection can be shown.
                FeatureVisibility = _onLookerDetectionSettings.CanShowOnLookerDetection ? Visibility.Visible : Visibility.Collapsed;
                // Settings are read before the tooltip check because
                // RefreshTooltipOnExternalSensor overwrites the toggle value that
                // ReadAndRefreshSettings sets.
                ReadAndRefreshSettings();
                RefreshTooltipOnExternalSensor();
                _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Initializing Exit ");
            }
            catch (ServiceUnavailableException ex)
            {
                _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Initializing raised an exception - {ex}");
                Messenger.Send(new ExceptionHandlingPayload(ex.Message));
            }
            catch (Exception ex)
            {
                // Any other failure is handled the same way, so construction does not fail because
                // of an unexpected settings error.
                _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Initializing raised an exception - {ex}");
                Messenger.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Fills the backing fields directly and raises change notifications by hand, so the
        /// setters' side effects of writing each value back to settings and logging are skipped
        /// during loading.
        /// </summary>
        private void ReadAndRefreshSettings()
        {
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - ReadAndRefreshSettings Enter ");

            // The toggle shows as on only when IsODEnabled is false and OnlookerDetect is true;
            // for example IsODEnabled false and OnlookerDetect true gives on, and any other
            // combination gives off.
            _odToggleOn = !_onLookerDetectionSettings.IsODEnabled && _onLookerDetectionSettings.OnlookerDetect;
            OnPropertyChanged(nameof(OdToggleOn));
            _log?.Info($"ODToggleValue = {_odToggleOn}");

            _screenEffect = _onLookerDetectionSettings.ScreenEffect;
            OnPropertyChanged(nameof(ScreenEffect));
            _log?.Info($"Screen Effect Value = {_screenEffect}");

            _isOdNotification = _onLookerDetectionSettings.OdNotification;
            OnPropertyChanged(nameof(IsOdNotification));
            _log?.Info($"OD Notification Value = {_isOdNotification}");

            _isOdPrompt = _onLookerDetectionSettings.OdPrompt;
            OnPropertyChanged(nameof(IsOdPrompt));
            _log?.Info($"ODPrompt Value = {_isOdPrompt}");

            // Set through the property because visibility has no stored setting to write back.
            OdPromptVisibility = _screenEffect == "NoEffect" ? Visibility.Collapsed : Visibility.Visible;
            _log?.Info($"ODPrompt Visibility Value = {OdPromptVisibility}");

            _isOdFrequent = _onLookerDetectionSettings.OdNotificationFrequent;
            OnPropertyChanged(nameof(IsOdFrequent));
            _log?.Info($"OD frequent Notification Value = {_isOdFrequent}");

            _odSnoozeTimer = _onLookerDetectionSettings.OdSnooze;
            OnPropertyChanged(nameof(OdSnoozeTimer));
            _log?.Info($"OD Snooze Timer Value = {_odSnoozeTimer}");

            _isODExpanded = _presenceDetectionConfiguration.ODExpanded;
            OnPropertyChanged(nameof(IsODExpanded));
            _log?.Info($"IsODExpanded Value = {_isODExpanded}");

            // Loaded last so the timer value above is already in place; when snoozed, the text
            // uses the stored snoozed-until time stamp.
            _isOdSnoozeEnabled = _onLookerDetectionSettings.IsOdSnoozeEnabled;
            OnPropertyChanged(nameof(IsOdSnoozeEnabled));
            if (IsOdSnoozeEnabled)
            {
                UpdateSnoozedText();
            }

            _log?.Info($"IsOdSnoozeEnabled Value = {_isOdSnoozeEnabled}");
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - RefreshSettings Exit ");
        }

        private void ShowUserConsentOrSetODToggle(bool toggleValue)
        {
            // Consent is needed only to turn detection on; turning it off, or turning it on once
            // consent is agreed, goes straight to the write.
            if (!_presenceDetectionConfiguration.UserConsentAgreed && toggleValue)
            {
                // Records which feature asked for consent so Receive can tell that the consent
                // result belongs to this toggle.
                _userConsentViewModel.UPDFeature = "OnLookerDetect";
                ShowUserConsent();
            }
            else
            {
                SetODToggle(toggleValue);
            }
        }

        private void ShowUserConsent()
        {

            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - ShowUserConsent - Enter - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
            // Opens the consent plugin by its fixed identifier; the toggle stays unchanged until a
            // consent payload arrives.
            _showPluginManager.ShowPluginById("{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}");
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - ShowUserConsent - Exit - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");

        }

        private void SetODToggle(bool toggleValue)
        {
            // Captured by both lambdas; the worker sets it when it catches an error, and the
            // continuation reads it after the worker finishes.
            bool isExceptionRaised = false;
            //The below logic sends commands to cst driver using a different thread
            //and then defines a continuation task which sets the property value only if Cst driver
            //doesnt give any exceptions
            Task.Run(() =>
            {
                try
                {
                    _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdToggleOn to - {toggleValue} ");
                    // A loading indicator is raised before the write and cleared in the finally
                    // block, so it is cleared on success and on every caught error.
                    Messenger.Send(new ICSTServiceLoadingPayload(true));
                    // While an external sensor is connected the toggle is forced off and the
                    // setting is not written, so the continuation below keeps the view off too.
                    if (!OnLookerToolTipEnabled)
                    {
                        _onLookerDetectionSettings.OnlookerDetect = toggleValue;
                    }
                    else
                    {
                        toggleValue = false;
                    }
                }
                catch (ServiceUnavailableException ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdToggleOn raised an exception. - {ex}");
                    isExceptionRaised = true;
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (ServiceResultException ex)
                {
                    isExceptionRaised = true;
                    if (ex.FailureCode == FailCode.BiosPasswordSet)
                    {
                        _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdToggleOn raised an exception as BIOS Password is set. - {ex}");
                        // A BIOS password blocks the change; a dedicated plugin is shown instead
                        // of the generic error message. Other failure codes are logged and reported.
                        _showPluginManager.ShowPluginById("{563E9739-EBD8-4806-BD4C-1E562D7C35B8}");
                    }
                    else
                    {
                        _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdToggleOn raised an exception. - {ex}");
                        Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - Setting OdToggleOn raised an exception. - {ex}");
                    isExceptionRaised = true;
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
                finally
                {
                    Messenger.Send(new ICSTServiceLoadingPayload(false));
                }
            }).ContinueWith(result =>
            {
                // Every exception is caught inside the task, so the flag rather than the task
                // state decides whether the change applies; IsCompletedSuccessfully covers a fault
                // outside the try.
                if (result.IsCompletedSuccessfully && !isExceptionRaised)
                {
                    // The change is raised under the method's name, so the explicit notification
                    // below is what tells bindings that OdToggleOn changed.
                    SetProperty(ref _odToggleOn, toggleValue, nameof(SetODToggle));
                    _log?.Info($"_odToggleOn - {_odToggleOn}");
                    OnPropertyChanged(nameof(OdToggleOn));
                    // Turning detection on clears the shown snooze state; this only updates the
                    // property and writes nothing to settings.
                    if (toggleValue)
                    {
                        IsOdSnoozeEnabled = false;
                    }
                }
            });
        }

        protected override void OnActivated()
        {
            // Both refresh message types carry a setting name and are handled the same way.
            Messenger.Register<OnLookerDetectionViewModel, OnLookerDetectRefreshSettings>(this, (r, m) =>
            {
                r.RefreshSettings(m.SettingName);
            });
            Messenger.Register<OnLookerDetectionViewModel, PresenceDetectionRefreshSettings>(this, (r, m) =>
            {
                r.RefreshSettings(m.SettingName);
            });
            // Consent results arrive as UserPresenceDetectionPayload and are routed to Receive.
            Messenger.Register<OnLookerDetectionViewModel, UserPresenceDetectionPayload>(this, (r, m) => r.Receive(m));
        }
        public void Receive(UserPresenceDetectionPayload payload)
        {
            // Consent payloads for any other feature are ignored, so only a consent started from
            // this toggle applies its result.
            if (_userConsentViewModel.UPDFeature == "OnLookerDetect")
            {
                // Consent is not checked again here; the payload's value goes straight to the
                // background write.
                SetODToggle(payload.IsEnabled);
            }
        }
        public void RefreshSettings(string settingName)
        {
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - RefreshSettings from ClientAnnunciator Enter");

            // Each case re-reads only the named setting; an unknown name changes nothing apart
            // from the log lines.
            switch (settingName)
            {
                case "IProximitySensor.OnlookerDetection":
                    IsOdSnoozeEnabled = _onLookerDetectionSettings.IsOdSnoozeEnabled;
                    if (IsOdSnoozeEnabled)
                    {
                        // A fresh snooze ends the timer length from now; for example at 14:00 with
                        // a 30 minute timer the text shows 14:30 (or 02:30pm).
                        DateTime odSnoozeTime = DateTime.Now.AddMinutes(OdSnoozeTimer);
                        UpdateSnoozedText(odSnoozeTime);
                    }
                    // Same combination as at load time, so the toggle shows on only while
                    // IsODEnabled is false and OnlookerDetect is true.
                    _odToggleOn = !_onLookerDetectionSettings.IsODEnabled && _onLookerDetectionSettings.OnlookerDetect;
                    OnPropertyChanged(nameof(OdToggleOn));
                    break;
                case "IProximitySensor.ODSnoozeTimer":
                    _odSnoozeTimer = _onLookerDetectionSettings.OdSnooze;
                    OnPropertyChanged(nameof(OdSnoozeTimer));
                    break;
                case "IProximitySensor.ODScreenEffect":
                    _screenEffect = _onLookerDetectionSettings.ScreenEffect;
                    OnPropertyChanged(nameof(ScreenEffect));
                    // Prompt visibility follows the new effect exactly as in the ScreenEffect
                    // setter.
                    OdPromptVisibility = _screenEffect == "NoEffect" ? Visibility.Collapsed : Visibility.Visible;
                    break;
                case "IProximitySensor.ODPrompt":
                    _isOdPrompt = _onLookerDetectionSettings.OdPrompt;
                    OnPropertyChanged(nameof(IsOdPrompt));
                    break;
                case "IProximitySensor.ODNotification":
                    _isOdNotification = _onLookerDetectionSettings.OdNotification;
                    OnPropertyChanged(nameof(IsOdNotification));
                    break;
                case "IProximitySensor.ODNotificationFrequent":
                    _isOdFrequent = _onLookerDetectionSettings.OdNotificationFrequent;
                    OnPropertyChanged(nameof(IsOdFrequent));
                    break;
                case "IProximitySensor.SensorCategory":
                    // A sensor category change may connect or remove an external sensor, which
                    // changes both the tooltip and the toggle.
                    RefreshTooltipOnExternalSensor();
                    break;
            }
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(OnLookerDetectionViewModel)} - RefreshSettings from ClientAnnunciator Exit");
        }

        [ExcludeFromCodeCoverage]
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only locale changes while snoozed matter, because the snooze text depends on the
            // culture's time format.
            if (e.Category == UserPreferenceCategory.Locale && IsOdSnoozeEnabled)
            {
                UpdateSnoozedText();
            }
        }
        private void UpdateSnoozedText(DateTime? ODSnoozeTime = default)
        {
            // An explicit time wins; without one the stored snoozed-until time stamp is used, and
            // if both are null the texts stay as they were.
            DateTime? odSnoozeUntilTime = ODSnoozeTime ?? _configuration.ODSnoozedUntilTimeStamp;
            if (odSnoozeUntilTime is not null)
            {
                DateTime odSnoozeTime = (DateTime)odSnoozeUntilTime;
                // Cached culture data is cleared and the culture rebuilt from its name so a
                // changed regional time format is picked up instead of the format cached at
                // startup.
                CultureInfo.CurrentCulture.ClearCachedData();
                CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(CultureInfo.CurrentCulture.Name, CultureInfo.CurrentCulture.UseUserOverride);
                // A 12-hour short time pattern (one containing "tt") gives "hh:mmtt" lower-cased,
                // so 14:05 shows as "02:05pm"; any other pattern gives "14:05".
                string timeValueString = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt") ? odSnoozeTime.ToString("hh:mmtt").ToLower() : odSnoozeTime.ToString("HH:mm").ToLower();
                // The formatted time replaces the {%value%} placeholder in both the visible and
                // the accessibility text.
                SnoozedText = PresenceDetectionResources.ProximitySensor_OD_Snoozed_Text.Replace("{%value%}", timeValueString);
                A11ySnoozedText = PresenceDetectionResources.A11y_PresenceDetectionSet_OD_Snoozed_Text.Replace("{%value%}", timeValueString);
            }
        }

        private void RefreshTooltipOnExternalSensor()
        {
            // The tooltip is enabled only when the feature can be shown and an external sensor is
            // connected.
            OnLookerToolTipEnabled = _onLookerDetectionSettings.CanShowOnLookerDetection && _presenceDetectionSettings.IsExternalSensorConnected;

            if (OnLookerToolTipEnabled)
            {
                // While the tooltip is enabled the toggle shows off whatever is stored, matching
                // SetODToggle, which then refuses to write.
                _odToggleOn = false;
            }
            else
            {
                // Without an external sensor the toggle shows OnlookerDetect directly, without the
                // IsODEnabled check used elsewhere, and this runs last during initialization so
                // its value is the one shown.
                _odToggleOn = _onLookerDetectionSettings.OnlookerDetect;
            }
            OnPropertyChanged(nameof(OdToggleOn));
            OnPropertyChanged(nameof(OnLookerToolTipEnabled));
            _log?.Info($"{nameof(OnLookerDetectionViewModel)} - {nameof(RefreshTooltipOnExternalSensor)} - IsExternalSensorConnected : {_presenceDetectionSettings.IsExternalSensorConnected}");
        }
    }
}
