/*
 * Reads the camera-based and external monitor flags from the preferences settings, exposes them as
 * bindable properties, and writes user changes back on background tasks. The constructor checks
 * its dependencies and sets IsActive so the messenger registrations in OnActivated exist before
 * RefreshSettings loads the first values. Refresh messages reload every flag, and a presence
 * detection payload can apply the camera toggle once consent has been given. Turning the camera
 * option on without recorded consent opens a consent plugin instead of writing the setting.
 * Failures are logged and sent as ExceptionHandlingPayload messages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Torritix.UUE.CoreCommon;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using Torritix.UUE.UICommon;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.ViewModels
{
    using Constants = Torritix.UUE.PresenceDetectionPlugin.UI.Constants.PresenceDetectionPluginConstants;
    public class PreferencesViewModel : ObservableRecipient, IPreferencesViewModel
    {
        /// <summary>
        /// Reads and writes on these settings can throw SettingsNotFoundException, which every
        /// caller here catches and reports.
        /// </summary>
        private readonly IPreferencesSettings _specialUseCasesSettings;
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;
        private readonly IShowPluginManager _showPluginManager;
        private readonly IUserConsentViewModel _userConsentViewModel;
        private readonly ILog _log;

        /// <summary>
        /// RefreshSettings writes the four detection fields directly, bypassing their setters so
        /// loading never writes settings back or opens the consent prompt.
        /// </summary>
        private bool _isSupportPreferences, _isEnablePreferences, _isSupportCameraBased, _isEnableWithCameraBasedDetection, _isShownExternalMonitorOption, _enableWithExternalMonitor;

        public PreferencesViewModel(IPreferencesSettings specialUseCasesSettings, IPresenceDetectionSettings presenceDetectionSettings, IPresenceDetectionConfiguration presenceDetectionConfiguration, IShowPluginManager showPluginManager,
                                    IUserConsentViewModel userConsentViewModel, ILog log)
        {

            // The logger is the only dependency not checked for null; every use goes through ?. so
            // a null logger only disables logging.
            _log = log;
            _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Constructor - Enter");
            _specialUseCasesSettings = specialUseCasesSettings ??
                                  throw new ArgumentNullException(nameof(specialUseCasesSettings));
            _presenceDetectionSettings = presenceDetectionSettings ?? 
                                  throw new ArgumentNullException(nameof(presenceDetectionSettings));
            _presenceDetectionConfiguration = presenceDetectionConfiguration ??
                                throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            _showPluginManager = showPluginManager ??
                                 throw new ArgumentNullException(nameof(showPluginManager));
            _userConsentViewModel = userConsentViewModel ?? throw new ArgumentNullException(nameof(userConsentViewModel));
            // Setting IsActive on an ObservableRecipient calls OnActivated, so the messenger
            // handlers are registered before the first load.
            IsActive = true;
            RefreshSettings();
            _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Constructor - Exit");
        }

        public bool IsSupportPreferences
        {
            get => _isSupportPreferences;
            set
            {
                SetProperty(ref _isSupportPreferences, value);
                // SetProperty already raises PropertyChanged when the value changes; this call
                // raises it again, and also when the value is unchanged.
                OnPropertyChanged(nameof(IsSupportPreferences));
            }
        }

        public bool IsEnablePreferences
        {
            get => _isEnablePreferences;
            set
            {
                SetProperty(ref _isEnablePreferences, value);
                OnPropertyChanged(nameof(IsEnablePreferences));
            }

        }

        public bool IsSupportCameraBased
        {
            get => _isSupportCameraBased;
            set
            {
                SetProperty(ref _isSupportCameraBased, value);
                OnPropertyChanged(nameof(IsSupportCameraBased));
            }
        }

        public bool IsEnableWithCameraBasedDetection
        {
            get => _isEnableWithCameraBasedDetection;
            set
            {
                // The setter never stores the value itself: the backing field changes only after a
                // successful background write, and stays as it was while the consent prompt is
                // shown, so the binding reads back the old value until then.
                ShowUserConsentOrSetCheckBox(value);
            }
        }

        public bool IsShownExternalMonitorOption
        {
            get => _isShownExternalMonitorOption;
            set
            {
                SetProperty(ref _isShownExternalMonitorOption, value);
                OnPropertyChanged(nameof(IsShownExternalMonitorOption));
            }
        }

        public bool IsEnableWithExternalMonitor
        {
            get => _enableWithExternalMonitor;
            set
            {
                _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Setting IsEnableWithExternalMonitor to - {value} ");
                // The write runs on an unawaited thread-pool task, so its errors surface only as
                // messenger payloads.
                Task.Run(() =>
                {

                    try
                    {
                        _specialUseCasesSettings.EnableWithExternalMonitor = value;
                    }
                    catch (SettingsNotFoundException settingsException)
                    {
                        _log?.Error($" {Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Error occurred in  {nameof(IsEnableWithExternalMonitor)} - {settingsException}");
                        Messenger.Send
                            (new ExceptionHandlingPayload(settingsException.Message));
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($" {Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Error occurred in {nameof(IsEnableWithExternalMonitor)} - {ex}");
                        Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                    }
                });
                // Unlike the camera toggle, this flag is set at once, before the background write
                // has finished or failed.
                SetProperty(ref _enableWithExternalMonitor, value);

            }
        }

        /// <summary>
        /// Example: with consent not agreed, true opens the consent plugin and leaves the flag
        /// unchanged; false, or either value once consent is agreed, goes to
        /// SetPreferencesCheckBox.
        /// </summary>
        private void ShowUserConsentOrSetCheckBox(bool checkBoxValue)
        {
            if (!_presenceDetectionConfiguration.UserConsentAgreed &&
                checkBoxValue)
            {
                // Records which feature asked for consent; Receive checks this value before
                // applying a later enable payload.
                _userConsentViewModel.UPDFeature = Constants.UserConsent_CamBasedDetection;
                ShowUserConsent();
            }
            else
            {
                SetPreferencesCheckBox(checkBoxValue);
            }
        }

        /// <summary>
        /// Writes the camera flag on a background task and updates the bound property only in the
        /// continuation, so the check box follows the stored setting rather than the click.
        /// </summary>
        private void SetPreferencesCheckBox(bool checkBoxValue)
        {
            // Every exception is caught inside the task, so the task itself still completes
            // successfully; this captured flag is what tells the continuation that the write
            // failed.
            bool isExceptionRaised = false;
            Task.Run(() =>
            {
                try
                {
                    _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Setting IsEnableWithCameraBasedDetection to - {checkBoxValue} ");
                    _specialUseCasesSettings.EnableWithCameraBasedDetection = checkBoxValue;
                }
                catch (SettingsNotFoundException settingsException)
                {
                    _log?.Error($" {Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Error occurred in  {nameof(IsEnableWithCameraBasedDetection)} - {settingsException}");
                    isExceptionRaised = true;
                    Messenger.Send
                        (new ExceptionHandlingPayload(settingsException.Message));
                }
                catch (ServiceResultException sre)
                {
                    isExceptionRaised = true;
                    // A firmware password blocks the change. Instead of the generic error message,
                    // the password prompt plugin is shown. Any other service failure is logged
                    // and reported.
                    if (sre.FailureCode == FailCode.BIOSPassword)
                    {
                        _log?.Error($"{Constants.ApplicationNameForLog} - {Constants.LookAwayDetectViewModel} - Setting OdToggleOn raised an exception as BIOS Password is set. - {sre}");
                        // The failure flag is already set, so the camera flag stays unchanged
                        // after the plugin with this id is shown.
                        _showPluginManager.ShowPluginById("{563E9739-EBD8-4806-BD4C-1E562D7C35B8}");
                    }
                    else
                    {
                        _log?.Error($" {Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Error occurred in {nameof(IsEnableWithCameraBasedDetection)} - {sre}");
                        Messenger.Send(new ExceptionHandlingPayload(sre.Message));
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($" {Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - Error occurred in {nameof(IsEnableWithCameraBasedDetection)} - {ex}");
                    isExceptionRaised = true;
                    Messenger.Send(new ExceptionHandlingPayload(ex.Message));
                }
            }).ContinueWith(result =>
            {
                // The continuation runs on the default scheduler, so PropertyChanged is raised
                // from a thread-pool thread rather than the UI thread.
                if (result.IsCompletedSuccessfully && !isExceptionRaised)
                {
                    SetProperty(ref _isEnableWithCameraBasedDetection, checkBoxValue);
                    OnPropertyChanged(nameof(IsEnableWithCameraBasedDetection));
                }
            }, TaskScheduler.Default);
        }

        private void ShowUserConsent()
        {
            _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - {nameof(ShowUserConsent)} - Enter - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
            _showPluginManager.ShowPluginById("{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}");
            _log?.Info($"{Constants.ApplicationNameForLog} - {Constants.PreferencesViewModel} - {nameof(ShowUserConsent)} - Exit - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
        }
        /// <summary>
        /// Only SettingsNotFoundException is caught here; any other exception from the settings
        /// reaches the caller, including the constructor.
        /// </summary>
        private void RefreshSettings()
        {
            try
            {
                // Example: camera unsupported but external monitor option shown gives true; the
                // section is supported when either option exists.
                IsSupportPreferences = _specialUseCasesSettings.IsSupportCameraBased || _specialUseCasesSettings.IsShownExternalMonitorOption;
                RefreshPreferencesSectionsState();
                _log?.Info($" {Constants.ApplicationNameForLog} -  {Constants.PreferencesViewModel} - {nameof(RefreshSettings)} - Enter");
                _isSupportCameraBased = _specialUseCasesSettings.IsSupportCameraBased;
                _isEnableWithCameraBasedDetection = _specialUseCasesSettings.EnableWithCameraBasedDetection;
                _isShownExternalMonitorOption = _specialUseCasesSettings.IsShownExternalMonitorOption;
                _enableWithExternalMonitor = _specialUseCasesSettings.EnableWithExternalMonitor;
                // The fields were set directly above, so each property is announced by name for
                // the bindings to pick up the new values.
                OnPropertyChanged(nameof(IsSupportCameraBased));
                OnPropertyChanged(nameof(IsEnableWithCameraBasedDetection));
                OnPropertyChanged(nameof(IsShownExternalMonitorOption));
                OnPropertyChanged(nameof(IsEnableWithExternalMonitor));
                _log?.Info($" {Constants.ApplicationNameForLog} -  {Constants.PreferencesViewModel} - {nameof(RefreshSettings)} - Exit - EnableSensorWithExtMonitor = {_enableWithExternalMonitor}");
            }
            catch (SettingsNotFoundException ex)
            {
                _log?.Error($" {Constants.ApplicationNameForLog} -  {Constants.PreferencesViewModel} - Error occurred in  {nameof(RefreshSettings)} - {ex}");
                Messenger.Send
                    (new ExceptionHandlingPayload(ex.Message));
            }

        }
        [ExcludeFromCodeCoverage]
        protected override void OnActivated()
        {
            // The static lambdas receive the recipient as r, so no closure captures this; the
            // message's SettingName is passed on but not used.
            Messenger.Register<PreferencesViewModel, SpecialUseCaseRefreshSettings>(this, static (r, m) => r.RefreshSettings(m.SettingName));
            Messenger.Register<PreferencesViewModel, UserPresenceDetectionPayload>(this, static (r, m) => r.Receive(m));
        }
        /// <summary>
        /// The argument is ignored, so any refresh message reloads all flags.
        /// </summary>
        public void RefreshSettings(string settings)
        {
            RefreshSettings();
        }
        public void Receive(UserPresenceDetectionPayload payload)
        {
            // Fire and forget: the check runs on the thread pool and the sender does not wait for
            // it.
            _ = Task.Run(delegate
            {
                // The toggle is applied only when the consent flow was started for the camera
                // feature, the payload enables detection and the flag is still off; a disabling
                // payload never changes it here.
                if (_userConsentViewModel.UPDFeature == Constants.UserConsent_CamBasedDetection && payload.IsEnabled && !IsEnableWithCameraBasedDetection)
                {
                    SetPreferencesCheckBox(payload.IsEnabled);
                }
            });
        }
        private void RefreshPreferencesSectionsState()
        {
            // Example: service running and no external sensor gives true; a connected external
            // sensor disables the section even while the service runs.
            IsEnablePreferences = _presenceDetectionSettings.IsIcstServiceRunning && !_presenceDetectionSettings.IsExternalSensorConnected;
            _log?.Info($"{Constants.PreferencesViewModel} - {nameof(RefreshPreferencesSectionsState)} - IsExternalSensorConnected : {_presenceDetectionSettings.IsExternalSensorConnected}");
        }


    }
}
