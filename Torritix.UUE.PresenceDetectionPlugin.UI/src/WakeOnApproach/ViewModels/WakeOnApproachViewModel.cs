/*
 * Presents and saves the Wake on Approach switch, the setup-facial-recognition link, the expanded
 * state and the external-sensor tooltip for one settings card. The constructor reads the current
 * values from the settings services, registers for refresh messages through OnActivated, and
 * starts a registry watcher that updates content visibility when Windows Hello face enrollment
 * changes. A user switching the toggle on goes through ShowUserConsentOrSetWakeOnApproachToggle,
 * which may open a consent screen first; the consent result returns as a
 * UserPresenceDetectionPayload and reaches SetWakeOnApproachToggle. Writes run on a background
 * task, and the bound property only changes after the write succeeds. Unloading the panel runs a
 * command that stops the watcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages;
using Microsoft.VisualStudio.Threading;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.ViewModels
{
    /// <summary>
    /// This class defines the View Model for Wake On Approach
    /// </summary>
    public class WakeOnApproachViewModel : ObservableRecipient, IWakeOnApproachViewModel
    {
        /// <summary>
        /// Source of the saved Wake on Approach value and of the Windows Hello face enrollment
        /// flag; both reads can throw SettingsNotFoundException.
        /// </summary>
        private readonly IWakeOnApproachSettings _wakeOnApproachSettings;
        private readonly ILog _log;
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;
        private readonly IShowPluginManager _showPluginManager;
        private readonly IUserConsentViewModel _userConsentViewModel;
        /// <summary>
        /// Static, so every instance shares one watcher; each call to
        /// RefreshWindowsHelloEnrollmentStatus assigns a new one to this field.
        /// </summary>
        private static ManagementEventWatcher windowsHelloEnrolledFactorsWatcher;
        /// <summary>
        /// The getter recomputes this from the enrollment flag on each read, so a value stored here
        /// lasts only until the next read.
        /// </summary>
        private Visibility _wakeOnApproachContentVisibility;
        private bool _wakeOnApproachToggleOn;
        private bool _isSetupFacialRecognitionClicked;
        private bool _wakeOnApproachExpanded;
        private bool _wakeOnApproachToolTipEnabled;
        /// <summary>
        /// Trim removes leading and trailing periods from the shared resource text before it is
        /// used as the toggle tooltip.
        /// </summary>
        private string _wakeOnApproachToolTipContent = Resources.PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION.Trim('.');

        /// <summary>
        /// Initializes the instance of <see cref="WakeOnApproachViewModel"/>.
        /// </summary>
        /// <param name="wakeOnApproachSettings">Wake On Approach Settings instance.</param>
        /// <param name="log">Log Instance.</param>
        /// <param name="presenceDetectionConfiguration">Presence Detection Configuration Instance</param>
        /// <param name="showPluginManager">Show PluginManager</param>
        /// <param name="presenceDetectionSettings">Presence Detection Settings</param>
        /// <param name="userConsentViewModel">User Consent View Model</param>
        /// <exception cref="ArgumentNullException">Raised when a required argument is null.</exception>
        public WakeOnApproachViewModel(IWakeOnApproachSettings wakeOnApproachSettings, ILog log, IPresenceDetectionConfiguration presenceDetectionConfiguration, IShowPluginManager showPluginManager, IPresenceDetectionSettings presenceDetectionSettings, IUserConsentViewModel userConsentViewModel)
        {
            // The log is checked and assigned first, so the Enter message can be written before
            // the other arguments are validated.
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _log?.Info($"PresenceDetectionPlugin - WakeOnApproachViewModel - Constructor - Enter");
            _wakeOnApproachSettings = wakeOnApproachSettings ?? throw new ArgumentNullException(nameof(wakeOnApproachSettings));
            _presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _presenceDetectionSettings = presenceDetectionSettings ?? throw new ArgumentNullException(nameof(presenceDetectionSettings));
            _userConsentViewModel = userConsentViewModel ?? throw new ArgumentNullException(nameof(userConsentViewModel));
            // Setting IsActive to true makes ObservableRecipient call OnActivated, so the refresh
            // message handlers exist before the initial reads below.
            IsActive = true;
            _wakeOnApproachContentVisibility = Visibility.Collapsed;
            // Order matters: RefreshTooltipOnExternalSensor rewrites the toggle field, so its
            // result wins. Example: saved value on and an external sensor connected gives toggle
            // off and tooltip enabled.
            RefreshWoaSettings();
            RefreshTooltipOnExternalSensor();
            RefreshWindowsHelloEnrollmentStatus();
            OnWakeOnApproachStackPanelUnloadedCommand = new RelayCommand(OnWakeOnApproachStackPanelUnloaded);
            // Goes through the setter, which writes the same value back to configuration; the
            // expanded state therefore carries over between view model instances.
            WakeOnApproachExpanded = _presenceDetectionConfiguration.WakeOnApproachExpanded;
            _log?.Info($"PresenceDetectionPlugin - WakeOnApproachViewModel - Constructor - Exit");
        }

        /// <summary>
        /// Gets or sets WakeOn Approach Content Visibility.
        /// </summary>
        public Visibility WakeOnApproachContentVisibility
        {
            get
            {
                // Face enrolled gives Collapsed and not enrolled gives Visible, so the setup
                // prompt only shows while no face is enrolled.
                _wakeOnApproachContentVisibility = _wakeOnApproachSettings.IsWindowsHelloFaceEnrolled ? Visibility.Collapsed : Visibility.Visible;
                return _wakeOnApproachContentVisibility;
            }
            set
            {
                SetProperty(ref _wakeOnApproachContentVisibility, value);
            }
        }

        /// <summary>
        /// Gets or sets Wake On Approach Toggle.
        /// </summary>
        public bool WakeOnApproachToggleOn
        {
            get
            {
                return _wakeOnApproachToggleOn;
            }
            set
            {
                // The value is not stored here; it only reaches the field after consent and a
                // successful write, and may end up false even when true was requested.
                ShowUserConsentOrSetWakeOnApproachToggle(value);
            }
        }

        /// <summary>
        /// Gets or sets Is Setup Facial Recognition is clicked.
        /// </summary>
        public bool IsSetupFacialRecognitionClicked
        {
            get
            {
                return _isSetupFacialRecognitionClicked;
            }
            set
            {
                try
                {
                    SetProperty(ref _isSetupFacialRecognitionClicked, value);
                    // Tests the field rather than the SetProperty result, so each assignment of
                    // true opens Settings again, even when the flag was already true.
                    if (_isSetupFacialRecognitionClicked)
                    {
                        // Run blocks the calling thread until the launch call completes.
                        new JoinableTaskFactory(new JoinableTaskContext()).Run(async () =>
                        {
                            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:signinoptions"));
                        });
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occured in {nameof(IsSetupFacialRecognitionClicked)} - {ex}");
                    // Failures are not rethrown; they are logged and forwarded as an
                    // ExceptionHandlingPayload for whoever handles that message.
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }
        }
        /// <summary>
        /// Gets or sets if the control area is Expanded or not.
        /// </summary>
        public bool WakeOnApproachExpanded
        {
            get { return _wakeOnApproachExpanded; }
            set
            {
                SetProperty(ref _wakeOnApproachExpanded, value);
                // Persists the new state so the next constructor run starts from it.
                _presenceDetectionConfiguration.WakeOnApproachExpanded = _wakeOnApproachExpanded;
                // Raised even when SetProperty found no change and sent no notification.
                OnPropertyChanged("WakeOnApproachExpanded");
            }
        }

        /// <summary>
        /// Gets or sets is WakeOnApproach Tool tip enabled or not.
        /// </summary>
        public bool WakeOnApproachToolTipEnabled
        {
            get
            {
                return _wakeOnApproachToolTipEnabled;
            }
            set
            {
                SetProperty(ref _wakeOnApproachToolTipEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the content to be displayed with ToolTip for WOA Toggle.
        /// </summary>
        public string WakeOnApproachToolTipContent
        {
            get
            {
                return _wakeOnApproachToolTipContent;
            }
            set
            {
                SetProperty(ref _wakeOnApproachToolTipContent, value);
            }
        }

        /// <summary>
        /// Gets or sets the OnWakeOnApproachStackPanelUnloadedCommand.
        /// </summary>
        public ICommand OnWakeOnApproachStackPanelUnloadedCommand { get; set; }

        /// <summary>
        /// Refreshes the Wake On Approach toggle from the settings.
        /// </summary>
        private void RefreshWoaSettings()
        {
            try
            {
                // Writes the field directly instead of going through the setter, so a refresh
                // never triggers the consent check or a save.
                _wakeOnApproachToggleOn = _wakeOnApproachSettings.WakeOnApproach;
                OnPropertyChanged("WakeOnApproachToggleOn");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Proximity: Refreshing Wake On Approach Settings failed. - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Method to check the user consent before setting the Wake On Approach toggle value
        /// </summary>
        /// <param name="toggleValue">The intended new value for the Wake On Approach setting</param>
        private void ShowUserConsentOrSetWakeOnApproachToggle(bool toggleValue)
        {
            // Consent is needed only when all three hold: sensor type "Vision", consent not yet
            // agreed, and turning the feature on. Turning it off, or any other sensor type, saves
            // at once.
            if (_presenceDetectionSettings.UpdSensorType == "Vision" && _presenceDetectionConfiguration.UserConsentAgreed == false && toggleValue == true)
            {
                // Marks the pending consent as belonging to this feature;
                // UpdateWakeOnApproachToggle checks this mark when the consent result message
                // arrives.
                _userConsentViewModel.UPDFeature = "WakeOnApproach";
                // The toggle keeps its old value here; it changes only if the consent screen later
                // sends a payload.
                ShowUserConsent();
            }
            else
            {
                SetWakeOnApproachToggle(toggleValue);
            }            
        }

        private void SetWakeOnApproachToggle(bool toggleValue)
        {
            var settingSaved = false;
            // The settings write runs on a thread-pool thread, and its continuation updates the
            // bound value afterwards, also off the UI thread.
            Task.Run(() =>
            {
                try
                {
                    // Signals a loading state to listeners; the finally block always sends the
                    // matching false, whether the write succeeded or threw.
                    WeakReferenceMessenger.Default.Send(new ICSTServiceLoadingPayload(true));
                    // While an external sensor is attached the tooltip is enabled and the write is
                    // skipped, and the continuation keeps the local toggle off.
                    if (!WakeOnApproachToolTipEnabled) {
                        _wakeOnApproachSettings.WakeOnApproach = toggleValue;
                    }
                    else {
                        // The lambda captures the parameter itself, so the continuation sees
                        // false. Example: external sensor connected and user turns the toggle on,
                        // nothing is saved and the toggle goes back to off.
                        toggleValue = false;
                    }
                    // Reached only when no exception occurred in the block above.
                    settingSaved = true;
                }
                catch (SettingsNotFoundException ex)
                {
                    _log?.Error($" {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occured in  {nameof(WakeOnApproachToggleOn)} - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                catch (Exception ex)
                {
                    _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occured in {nameof(WakeOnApproachToggleOn)} - {ex}");
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                }
                finally
                {
                    WeakReferenceMessenger.Default.Send(new ICSTServiceLoadingPayload(false));
                }
            }).ContinueWith((result) =>
            {
                // Both catch blocks swallow failures, so the task completes successfully even when
                // the write threw; the flag keeps the toggle from showing the requested value then.
                if (result.IsCompletedSuccessfully && settingSaved)
                {
                    // The property name passed here is the method name, so SetProperty's own
                    // notification does not match the bound property; the next line raises the
                    // right one.
                    SetProperty(ref _wakeOnApproachToggleOn, toggleValue, nameof(SetWakeOnApproachToggle));
                    OnPropertyChanged("WakeOnApproachToggleOn");
                }
            });
        }

        private void ShowUserConsent()
        {
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - {nameof(ShowUserConsent)} - Enter - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
            // Opens the plugin with this id through the plugin manager; its answer comes back as a
            // UserPresenceDetectionPayload handled in OnActivated.
            _showPluginManager.ShowPluginById("{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}");
            _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - {nameof(ShowUserConsent)} - Exit - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
        }
        /// <summary>
        /// When Wake On Approach Activated, Messenger registered for Refresh Settings.
        /// </summary>
        protected override void OnActivated()
        {
            // Handlers receive the recipient as r, so the lambdas do not capture this; both
            // refresh message types share RefreshSettings.
            Messenger.Register<WakeOnApproachViewModel, WakeOnApproachRefreshSettings>(this, (r, m) =>
            {
                r.RefreshSettings(m.SettingName);
            });
            // Carries the result from the consent screen; see UpdateWakeOnApproachToggle.
            Messenger.Register<WakeOnApproachViewModel, UserPresenceDetectionPayload>(this, (r, m) =>
            {
                r.UpdateWakeOnApproachToggle(m);
            });
            Messenger.Register<WakeOnApproachViewModel, PresenceDetectionRefreshSettings>(this, (r, m) =>
            {
                r.RefreshSettings(m.SettingName);
            });
        }

        /// <summary>
        /// Refreshes settings based on setting name
        /// </summary>
        /// <param name="SettingName">The name of the setting to be refreshed</param>
        public void RefreshSettings(string SettingName)
        {
            // Names must match exactly; any other setting name is ignored without an error.
            switch (SettingName)
            {
                case "IProximitySensor.WakeOnApproach":
                    RefreshWoaSettings();
                    break;
                case "IProximitySensor.SensorCategory":
                    RefreshTooltipOnExternalSensor();
                    break;
            }
        }

        /// <summary>
        /// Method to update the WOA toggle from user consent screen
        /// </summary>
        /// <param name="payload">The payload containing the WOA Toggle value</param>
        public void UpdateWakeOnApproachToggle(UserPresenceDetectionPayload payload)
        {
            // Ignores payloads sent for another feature's consent, so a consent given elsewhere
            // does not change this toggle.
            if (_userConsentViewModel.UPDFeature == "WakeOnApproach")
            {
                // Saves directly without a new consent check, since this payload is the consent
                // result.
                SetWakeOnApproachToggle(payload.IsEnabled);
            }            
        }
        /// <summary>
        /// Method to refresh the WakeOnApproachToggleButton based on External sensor connectivity
        /// </summary>
        private void RefreshTooltipOnExternalSensor()
        {
            try
            {
                var isExternalSensorConnected = _presenceDetectionSettings.IsExternalSensorConnected;
                // A connected external sensor enables the tooltip and forces the toggle off
                // whatever is saved; without one the toggle shows the saved value.
                WakeOnApproachToolTipEnabled = isExternalSensorConnected;
                _wakeOnApproachToggleOn = !isExternalSensorConnected && _wakeOnApproachSettings.WakeOnApproach;
                OnPropertyChanged("WakeOnApproachToggleOn");
                OnPropertyChanged("WakeOnApproachToolTipEnabled");
                _log?.Info($"{nameof(WakeOnApproachViewModel)} - {nameof(RefreshTooltipOnExternalSensor)} - IsExternalSensorConnected : {isExternalSensorConnected}");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occurred in {nameof(RefreshTooltipOnExternalSensor)} function - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Method to refresh the windows hello enrolled status
        /// </summary>
        public void RefreshWindowsHelloEnrollmentStatus()
        {
            try
            {
                _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} -  {nameof(RefreshWindowsHelloEnrollmentStatus)} - Enter");
                // Watches registry changes under the Windows Hello account info key in
                // HKEY_LOCAL_MACHINE. Backslashes are doubled because WQL string literals treat a
                // backslash as an escape, so SOFTWARE\Microsoft becomes SOFTWARE\\Microsoft in the
                // query.
                windowsHelloEnrolledFactorsWatcher = new ManagementEventWatcher(
                new WqlEventQuery($"SELECT * FROM RegistryTreeChangeEvent WHERE " +
                                $"Hive='HKEY_LOCAL_MACHINE' AND " +
                                $"RootPath='{"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WinBio\\AccountInfo".Replace("\\", "\\\\")}'")
                );
                // The handler must be attached before Start so no event is missed; on any failure
                // the error is reported and no watcher runs.
                windowsHelloEnrolledFactorsWatcher.EventArrived += new EventArrivedEventHandler(OnWindowsHelloEnrolledFactorsChanged);
                windowsHelloEnrolledFactorsWatcher.Start();
                _log?.Info($"{nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} -  {nameof(RefreshWindowsHelloEnrollmentStatus)} - Exit");
            }
            catch (Exception ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occurred in {nameof(RefreshWindowsHelloEnrollmentStatus)} function - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Called for any change in the watched key, not only face enrollment, so it recomputes
        /// visibility from the enrollment flag each time.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void OnWindowsHelloEnrolledFactorsChanged(object sender, EventArrivedEventArgs e)
        {
            try
            {
                WakeOnApproachContentVisibility = _wakeOnApproachSettings.IsWindowsHelloFaceEnrolled ? Visibility.Collapsed : Visibility.Visible;
                // Sent again because SetProperty notifies only when the value changed.
                OnPropertyChanged("WakeOnApproachContentVisibility");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occurred in {nameof(OnWindowsHelloEnrolledFactorsChanged)} function - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Method to stop watching windows hello enrollment
        /// </summary>
        public void StopWatchingWindowsHelloEnrollment()
        {
            try
            {
                // Skips cleanup when the watcher was never created, for example when
                // RefreshWindowsHelloEnrollmentStatus failed.
                if (windowsHelloEnrolledFactorsWatcher != null)
                {
                    // The handler is removed before Stop and Dispose so no further callback
                    // reaches this view model.
                    windowsHelloEnrolledFactorsWatcher.EventArrived -= OnWindowsHelloEnrolledFactorsChanged;
                    windowsHelloEnrolledFactorsWatcher.Stop();
                    windowsHelloEnrolledFactorsWatcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occurred in {nameof(StopWatchingWindowsHelloEnrollment)} function - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

        /// <summary>
        /// Run through OnWakeOnApproachStackPanelUnloadedCommand when the panel unloads; it only
        /// stops the registry watcher and leaves the message registrations in place.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void OnWakeOnApproachStackPanelUnloaded()
        {
            try
            {
                _log?.Info($"PresenceDetectionPlugin - WakeOnApproachViewModel -  OnWakeOnApproachStackPanelUnloaded - Enter");
                StopWatchingWindowsHelloEnrollment();
                _log?.Info($"PresenceDetectionPlugin - WakeOnApproachViewModel -  OnWakeOnApproachStackPanelUnloaded - Exit");
            }
            catch (Exception ex)
            {
                _log?.Error($"PluginName - {nameof(PresenceDetectionPlugin)} - {nameof(WakeOnApproachViewModel)} - Error occurred in  {nameof(OnWakeOnApproachStackPanelUnloaded)} function - {ex}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
            }
        }

    }
}
