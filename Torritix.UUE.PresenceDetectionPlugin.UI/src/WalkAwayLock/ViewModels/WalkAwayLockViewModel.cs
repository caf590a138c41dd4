/*
 * Backs the walk-away lock panel. It loads the lock toggle, lock timer, snooze timer and expander
 * state from settings and configuration, writes user edits back to them, and keeps the snooze
 * banner text in step with the stored snooze end time. After activation, refresh messages arrive
 * through the messenger; each names one setting and updates only the fields tied to that name.
 * Turning the toggle on can first go through the user consent plugin, whose answer comes back as a
 * presence detection payload. Most setters and refresh steps catch settings errors, log them and
 * broadcast them as exception payloads instead of throwing.
 */
#pragma warning disable
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using SensorType = Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.SensorType;
using Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Constants;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PresenceDetectionResources = Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages.Resources;
using WalkAwayLockResources = Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Languages.Resources;


namespace Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.ViewModels
{
    /// <summary>
    ///     View model for walk away lock
    /// </summary>
    public partial class WalkAwayLockViewModel : ObservableRecipient, IWalkAwayLockViewModel
    {

        #region private readonly variables
        /// <summary>
        /// Settings store read at startup and on refresh. The timer setters and the background
        /// toggle save write to it.
        /// </summary>
        private readonly IWalkAwayLockSettings _walkAwayLockSettings;
        private readonly ILog _log;
        /// <summary>
        /// Shared configuration holding the snooze end stamp, the expander state and the consent
        /// flag, all of which this view model reads and writes.
        /// </summary>
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;
        private readonly IShowPluginManager _showPluginManager;
        /// <summary>
        /// Shares the UPDFeature string with the consent flow so that a consent answer is applied
        /// only by the feature that asked for it.
        /// </summary>
        private readonly IUserConsentViewModel _userConsentViewModel;
        #endregion

        #region private/internal variables
        /// <summary>
        /// The generated public property raises change notification for the view; it is not
        /// assigned anywhere in this class.
        /// </summary>
        [ObservableProperty] private Visibility _walkAwayLockContentVisibility;

        [ObservableProperty] private Visibility _featureVisibility;

        /// <summary>
        /// The backing field is often written directly, followed by a manual OnPropertyChanged, so
        /// that the public setter's consent check and settings save are bypassed.
        /// </summary>
        private bool _walkAwayLockToggleOn;
        /// <summary>
        /// True while a positive snooze is in effect; it selects the snoozed banner instead of the
        /// normal one.
        /// </summary>
        private bool _isOnSnooze;
        private int _lockTimer;
        /// <summary>
        /// Snooze length in minutes, as AddMinutes below shows; zero means not snoozed.
        /// </summary>
        private int _snoozeTimer;
        private bool _isStopSnoozeButtonClicked;
        /// <summary>
        /// Bound to the snooze button; executing it only opens the duration drop-down.
        /// </summary>
        [ObservableProperty] private ICommand _snoozeButtonCommand;
        [ObservableProperty] private bool _isDropDownOpen;
        /// <summary>
        /// Banner text and its accessible variant, both rebuilt by UpdateSnoozedText from the
        /// stored end time.
        /// </summary>
        [ObservableProperty] private string _snoozedText;
        [ObservableProperty] private string _a11ySnoozedText;
        private bool _isWalkAwayLockExpanded;
        private bool _walkAwayLockToolTipEnabled;
        /// <summary>
        /// Initial tooltip text: the resource string with any periods at its start or end removed.
        /// </summary>
        private string _walkAwayLockToolTipContent = PresenceDetectionResources.PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION.Trim('.');
        #endregion

        /// <summary>
        ///     Constructor for WalkAwayLockViewModel
        /// </summary>
        public WalkAwayLockViewModel(IWalkAwayLockSettings walkAwayLockSettings, ILog log, IPresenceDetectionConfiguration presenceDetectionConfiguration, IShowPluginManager showPluginManager, IPresenceDetectionSettings presenceDetectionSettings, IUserConsentViewModel userConsentViewModel)
        {
            // The log is checked first because the next line uses it.
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Constructor - Enter");
            // Setting IsActive on an ObservableRecipient calls OnActivated, which registers the
            // message handlers. Handlers run only when messages arrive, so the fields assigned
            // below are set before they are used.
            IsActive = true;
            _walkAwayLockSettings = walkAwayLockSettings ?? throw new ArgumentNullException(nameof(walkAwayLockSettings));
            _presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _presenceDetectionSettings = presenceDetectionSettings ?? throw new ArgumentNullException(nameof(presenceDetectionSettings));
            _userConsentViewModel = userConsentViewModel ?? throw new ArgumentNullException(nameof(userConsentViewModel));
            // Initialize reads every dependency assigned above, so it must stay after the null
            // checks.
            Initialize();
            SnoozeButtonCommand = new RelayCommand(OnSnoozeButtonCommand);
            // Subscribes to a static system event so the snooze time format follows locale changes
            // while the view model lives.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Constructor - Exit");
        }

        #region Public property

        /// <summary>
        /// To determine toggle is enabled or disable
        /// </summary>
        public bool WalkAwayLockToggleOn
        {
            get => _walkAwayLockToggleOn;
            // The setter does not store the value directly. It either opens consent or starts an
            // asynchronous save, so the getter keeps returning the old value until the save
            // continuation updates the field.
            set => ShowUserConsentOrSetWalkAwayLockToggle(value);
        }

        /// <summary>
        /// To determine Snooze mode is enabled or disable
        /// </summary>
        public bool IsOnSnooze
        {
            get => _isOnSnooze;
            set
            {
                // SetProperty raises change notification only when the value differs from the
                // current one.
                SetProperty(ref _isOnSnooze, value, nameof(IsOnSnooze));
                _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Setting IsOnSnooze to - {value} ");
            }
        }
        /// <summary>
        ///To get and set WalkAwayLock time
        /// </summary>
        public int LockTimer
        {
            get => _lockTimer;
            set
            {
                try
                {
                    // The setting is written before the local field, so a failed write leaves the
                    // old value in place and raises no change notification.
                    _walkAwayLockSettings.LockTimer = value;
                    SetProperty(ref _lockTimer, value, nameof(LockTimer));
                    _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Setting LockTimer to - {value} ");
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - LockTimer - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (Exception ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - LockTimer - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }

        }
        /// <summary>
        /// TO get and set snooze time
        /// </summary>
        public int SnoozeTimer
        {
            get => _snoozeTimer;
            set
            {
                try
                {
                    // The setting is written first, just as the lock timer setter does, so a
                    // failed write leaves local state unchanged.
                    _walkAwayLockSettings.SnoozeTimer = value;
                    SetProperty(ref _snoozeTimer, value, nameof(SnoozeTimer));
                    _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Setting LockTimer to - {value} ");
                    // A positive value starts a snooze, while zero or a negative value is only
                    // stored. For example, setting 30 at 14:10 stores an end stamp of 14:40 and
                    // shows the toggle as off.
                    if (_snoozeTimer > 0)
                    {
                        IsOnSnooze = true;
                        // The field is written directly so that showing the toggle as off does not
                        // trigger a save or a consent request.
                        _walkAwayLockToggleOn = false;
                        OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                        var snoozedUntilTime = DateTime.Now.AddMinutes(value);
                        _presenceDetectionConfiguration.SnoozedUntilTimeStamp = snoozedUntilTime;
                        UpdateSnoozedText();
                    }
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - SnoozeTimer - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (Exception ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - SnoozeTimer - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }

        /// <summary>
        ///This will be toggled when 'Stop Snooze' hyperlink is clicked inside snoozed banner
        /// </summary>
        public bool IsStopSnoozeButtonClicked
        {
            get => _isStopSnoozeButtonClicked;
            set
            {
                try
                {
                    SetProperty(ref _isStopSnoozeButtonClicked, value, nameof(IsStopSnoozeButtonClicked));
                    _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Setting IsStopSnoozeButtonClicked to - {value} ");
                    // Set IsOnSnooze to false so the normal banner is shown and remove display of time
                    if (_isStopSnoozeButtonClicked)
                    {
                        IsOnSnooze = false;
                        // The field is reset directly so that the SnoozeTimer setter, which writes
                        // to settings, is not invoked.
                        _snoozeTimer = 0;
                        OnPropertyChanged(nameof(SnoozeTimer));
                        // Ending a snooze shows the toggle as on locally, without saving it.
                        _walkAwayLockToggleOn = true;
                        OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - IsStopSnoozeButtonClicked - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }
        /// <summary>
        /// To toggle walk away lock expander open/close
        /// </summary>
        public bool IsWalkAwayLockExpanded
        {
            get => _isWalkAwayLockExpanded;
            set
            {
                // The configuration is written before the field, with no catch; a failure here
                // propagates to the binding.
                _presenceDetectionConfiguration.WalkAwayLockExpanded = value;
                SetProperty(ref _isWalkAwayLockExpanded, value, nameof(IsWalkAwayLockExpanded));
                _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Setting IsWalkAwayLockExpanded to - {value} ");
            }
        }

        /// <summary>
        /// To toggle WalkAway toggle button's tool tip enabled state
        /// </summary>
        public bool WalkAwayLockToolTipEnabled
        {
            get => _walkAwayLockToolTipEnabled;
            set => SetProperty(ref _walkAwayLockToolTipEnabled, value, nameof(WalkAwayLockToolTipEnabled));
        }

        /// <summary>
        ///To change WalkAway toggle button's tool tip content
        /// </summary>
        public string WalkAwayLockToolTipContent
        {
            get => _walkAwayLockToolTipContent;
            set => SetProperty(ref _walkAwayLockToolTipContent, value, nameof(WalkAwayLockToolTipContent));
        }
        #endregion

        #region private methods

        /// <summary>
        ///     Initialize walk away lock, lock timer and snooze timer
        /// </summary>
        private void Initialize()
        {
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Initialize - Enter");
            // The tooltip refresh must run after the settings refresh, because it can override the
            // toggle to off when an external sensor is connected.
            RefreshSettings();
            RefreshTooltipOnExternalSensor();
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - Initialize - Exit");
        }

        /// <summary>
        /// To refresh settings
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RefreshSettings()
        {
            try
            {
                _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - RefreshSettings - Enter");
                _walkAwayLockToggleOn = _walkAwayLockSettings.WalkAwayLock;
                // Any nonzero stored snooze counts as snoozed at startup.
                _isOnSnooze = _walkAwayLockSettings.SnoozeTimer != 0;
                // A stored lock timer of zero falls back to 60 for display. That default is not
                // written back to settings.
                _lockTimer = _walkAwayLockSettings.LockTimer == 0
                                 ? 60
                                 : _walkAwayLockSettings.LockTimer;
                _snoozeTimer = _walkAwayLockSettings.SnoozeTimer;
                // The getter reads the field just assigned. The banner text uses the end stamp
                // already in configuration, so no new end time is computed here.
                if (IsOnSnooze)
                {
                    UpdateSnoozedText();
                }
                _isWalkAwayLockExpanded = _presenceDetectionConfiguration.WalkAwayLockExpanded;
                // Fields are assigned directly above, and then one notification is raised for each
                // field so bindings update together.
                OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                OnPropertyChanged(nameof(IsOnSnooze));
                OnPropertyChanged(nameof(LockTimer));
                OnPropertyChanged(nameof(SnoozeTimer));
                OnPropertyChanged(nameof(IsWalkAwayLockExpanded));
                _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - RefreshSettings - Exit - WalkAwayLockToggleOn={_walkAwayLockToggleOn},IsOnSnooze={_isOnSnooze},LockTimer={_lockTimer},SnoozeTimer={_snoozeTimer}");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - RefreshSettings - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
            catch (Exception ex)
            {
                _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - RefreshSettings - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Register messenger for WalkAwayLockRefreshSettings
        /// </summary>
        protected override void OnActivated()
        {
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - OnActivated - Enter");
            // The static lambdas receive the recipient as r, so no instance is captured. Two
            // different refresh message types are routed to the same RefreshSettings(string).
            Messenger.Register<WalkAwayLockViewModel, WalkAwayLockRefreshSettings>(this, static (r, m) => r.RefreshSettings(m.SettingName));
            // Consent answers arrive here. UpdateWalkAwayLockToggle applies the answer only when
            // this feature requested consent.
            Messenger.Register<WalkAwayLockViewModel, UserPresenceDetectionPayload>(this, static (r, m) => r.UpdateWalkAwayLockToggle(m));
            Messenger.Register<WalkAwayLockViewModel, PresenceDetectionRefreshSettings>(this, static (r, m) => r.RefreshSettings(m.SettingName));
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - OnActivated - Exit");
        }

        /// <summary>
        /// To refresh settings  when UI launch or settings change communicated by service
        /// </summary>
        public void RefreshSettings(string settingName)
        {
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - RefreshSettings - Enter");
            // Unknown setting names match no case, so nothing changes apart from the exit log.
            switch (settingName)
            {
                case "IProximitySensor.WalkAwayLock":
                    _walkAwayLockToggleOn = _walkAwayLockSettings.WalkAwayLock;
                    OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                    // When the lock setting changes while a snooze is active, the snooze is
                    // cleared locally without writing the snooze setting.
                    if (SnoozeTimer > 0)
                    {
                        IsOnSnooze = false;
                        _snoozeTimer = 0;
                        OnPropertyChanged(nameof(SnoozeTimer));
                    }
                    break;
                case "IProximitySensor.WalkAwayLockTimer":
                    _lockTimer = _walkAwayLockSettings.LockTimer;
                    OnPropertyChanged(nameof(LockTimer));
                    break;
                case "IProximitySensor.SnoozeTimer":
                    // A positive stored snooze recomputes the end stamp from now. For example, 15
                    // minutes read at 09:00 gives 09:15 in the banner.
                    if (_walkAwayLockSettings.SnoozeTimer > 0)
                    {
                        _snoozeTimer = _walkAwayLockSettings.SnoozeTimer;
                        OnPropertyChanged(nameof(SnoozeTimer));
                        IsOnSnooze = true;
                        _walkAwayLockToggleOn = _walkAwayLockSettings.WalkAwayLock;
                        OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                        var snoozedUntilTime = DateTime.Now.AddMinutes(SnoozeTimer);
                        _presenceDetectionConfiguration.SnoozedUntilTimeStamp = snoozedUntilTime;
                        UpdateSnoozedText();
                    }
                    else
                    {
                        // Only exactly zero ends the snooze; a negative stored value leaves the
                        // state unchanged.
                        if (_walkAwayLockSettings.SnoozeTimer == 0)
                        {
                            // Reuses the stop-snooze handling. Its reset block checks the field
                            // rather than whether the value changed, so it runs again even if the
                            // flag was already true.
                            IsStopSnoozeButtonClicked = true;
                        }
                    }
                    break;
                case "IProximitySensor.SensorCategory":
                    // A change of sensor category can connect or disconnect an external sensor,
                    // which changes the tooltip and the toggle state.
                    RefreshTooltipOnExternalSensor();
                    break;
            }
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - RefreshSettings - Exit - WalkAwayLockToggleOn={_walkAwayLockToggleOn},LockTimer={_lockTimer},SnoozeTimer={_snoozeTimer},IsStopSnoozeButtonClicked={IsStopSnoozeButtonClicked}");
        }

        public void UpdateWalkAwayLockToggle(UserPresenceDetectionPayload payload)
        {

            // UPDFeature is set to this string before consent is shown, so answers requested by
            // other features are ignored.
            if (_userConsentViewModel.UPDFeature == "WalkAwayLock")
            {
                SetWalkAwayLockToggle(payload.IsEnabled);
            }
        }

        /// <summary>
        /// To toggle snoozedropdown
        /// </summary>
        private void OnSnoozeButtonCommand()
        {
            // Only opens the drop-down; picking a duration sets SnoozeTimer through its binding.
            IsDropDownOpen = true;
        }

        /// <summary>
        ///  To update timestamp of snooze mode based on system time
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Only locale changes matter, and only while the snoozed banner is shown.
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.Locale && IsOnSnooze)
            {
                UpdateSnoozedText();
            }
        }

        /// <summary>
        /// To update timestamp based on system time format
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void UpdateSnoozedText()
        {
            // The stored end stamp is used, not a recomputed time, so the shown time stays fixed
            // across reformatting.
            var snoozedUntilTime = _presenceDetectionConfiguration.SnoozedUntilTimeStamp;
            // For dynamically changing time format when System preference is changed
            CultureInfo.CurrentCulture.ClearCachedData();
            // Creating a fresh CultureInfo with the same name and override flag makes the user's
            // changed regional settings take effect.
            CultureInfo.CurrentCulture = new CultureInfo(CultureInfo.CurrentCulture.Name, CultureInfo.CurrentCulture.UseUserOverride);
            string snoozedTime;
            // A "tt" designator in the short time pattern means a 12-hour clock. For example,
            // 14:40 becomes "02:40pm", while a 24-hour pattern gives "14:40". ToLower lowercases
            // the AM/PM designator.
            if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt"))
            {
                snoozedTime = snoozedUntilTime.ToString("hh:mmtt").ToLower();
            }
            else
            {
                snoozedTime = snoozedUntilTime.ToString("HH:mm").ToLower();
            }
            // The formatted time replaces the {%value%} placeholder in both the visible and the
            // accessible resource text.
            SnoozedText = WalkAwayLockResources.ProximitySensor_Snoozed_Text.Replace("{%value%}", snoozedTime);
            A11ySnoozedText = WalkAwayLockResources.A11y_Set_Snoozed.Replace("{%value%}", snoozedTime);
        }


        private void ShowUserConsentOrSetWalkAwayLockToggle(bool toggleValue)
        {
            // Consent is required only for a vision sensor, only while consent has not been
            // agreed, and only when turning the toggle on. Turning it off always saves directly.
            if (_presenceDetectionSettings.UpdSensorType == SensorType.Vision.ToString() && !_presenceDetectionConfiguration.UserConsentAgreed && toggleValue)
            {
                // Records the requesting feature so that the consent payload is routed back to
                // this view model.
                _userConsentViewModel.UPDFeature = "WalkAwayLock";
                // The toggle is not changed here; it is set later, if the consent payload arrives.
                ShowUserConsent();
            }
            else
            {
                SetWalkAwayLockToggle(toggleValue);
            }
        }

        private void ShowUserConsent()
        {
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - ShowUserConsent - Enter " +
                $"- Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
            // Opens the consent plugin by its fixed identifier.
            _showPluginManager.ShowPluginById("{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}");
            _log?.Info($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - ShowUserConsent - Exit " +
                $"- Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
        }

        /// <summary>
        ///     Sets walk away lock setting.
        /// </summary>
        /// <param name="toggleValue">Value to be set in the setting.</param>
        [ExcludeFromCodeCoverage]
        private void SetWalkAwayLockToggle(bool toggleValue)
        {
            // Becomes true only when the whole try body finishes, so a caught error leaves it
            // false and the continuation changes nothing.
            var settingSaved = false;
            // The settings write runs on a pool thread, bracketed by loading payloads that show
            // and then hide a busy indicator.
            Task.Run(() =>
            {
                try
                {
                    WeakReferenceMessenger.Default.Send(new ICSTServiceLoadingPayload(true));
                    // While an external sensor is connected, WalkAwayLockToolTipEnabled is true
                    // and the setting is not written. The continuation then keeps the local toggle
                    // off.
                    if (!WalkAwayLockToolTipEnabled)
                    {
                        _walkAwayLockSettings.WalkAwayLock = toggleValue;
                    }
                    else
                    {
                        toggleValue = false;
                    }
                    settingSaved = true;
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - WalkAwayLockToggleOn - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (Exception ex)
                {
                    _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - WalkAwayLockToggleOn - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                finally
                {
                    // Runs on success and on failure, so the loading indicator is always cleared.
                    WeakReferenceMessenger.Default.Send(new ICSTServiceLoadingPayload(false));
                }
            }).ContinueWith((result) =>
            {
                // The task body catches every exception, so the task normally completes
                // successfully; settingSaved is what tells a save apart from a failure.
                if (result.IsCompletedSuccessfully && settingSaved)
                {
                    // The lambdas capture the toggleValue parameter, so a reset to false inside
                    // the task is the value stored here.
                    SetProperty(ref _walkAwayLockToggleOn, toggleValue, nameof(SetWalkAwayLockToggle));
                    OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                    // Turning the lock on ends any active snooze locally. Turning it off leaves
                    // the snooze state unchanged.
                    if (_walkAwayLockToggleOn)
                    {
                        // Turn off snooze when 'Walk-away lock' is turned on.
                        IsOnSnooze = false;
                        _snoozeTimer = 0;
                        OnPropertyChanged(nameof(SnoozeTimer));
                    }
                }
            });
        }

        /// <summary>
        /// To refresh Tooltip for WalkAway Toggle button based on external sensor connection state
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RefreshTooltipOnExternalSensor()
        {
            try
            {
                var isExternalSensorConnected = _presenceDetectionSettings.IsExternalSensorConnected;
                // The tooltip is enabled exactly while an external sensor is connected;
                // SetWalkAwayLockToggle uses this flag to skip the settings write.
                _walkAwayLockToolTipEnabled = isExternalSensorConnected;
                // A connected external sensor forces the toggle off locally whatever the stored
                // setting is. For example, connected with the setting on gives the toggle off and
                // the tooltip enabled.
                _walkAwayLockToggleOn = !isExternalSensorConnected && _walkAwayLockSettings.WalkAwayLock;
                OnPropertyChanged(nameof(WalkAwayLockToolTipEnabled));
                OnPropertyChanged(nameof(WalkAwayLockToggleOn));
                _log?.Info($"{LogConstants.WalkAwayLockViewModelConstant} - {LogConstants.RefreshTooltipOnExternalSensorConstant} - IsExternalSensorConnected : {isExternalSensorConnected}");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - RefreshTooltipOnExternalSensor - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
            catch (Exception ex)
            {
                _log?.Error($"{LogConstants.PluginConstant} - {LogConstants.WalkAwayLockViewModelConstant} - : Error occurred in  - RefreshTooltipOnExternalSensor - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }
        #endregion
    }
}
