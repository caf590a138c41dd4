/*
 * Keeps the look-away detection toggle in step with the device settings and routes every change
 * through consent and a background write. The toggle value lives in one field. Startup and refresh
 * messages read it from ILookAwayDetectSettings and force it off when the feature is unavailable
 * or an external sensor is attached. Turning the toggle on opens the consent plugin when consent
 * is missing; otherwise it broadcasts UserPresenceDetectionPayload, which this instance receives
 * and turns into a background write that runs only if UPDFeature still names this feature. Turning
 * it off writes directly. A missing setting is logged and reported as ExceptionHandlingPayload,
 * and the code carries on with a fallback value.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
using Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages;
using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
using System.Threading.Tasks;
using Torritix.UUE.PresenceDetectionPlugin.UI.Constants;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.ViewModels
{
    /// <summary>
    /// LookAwayDetectViewModel is the core of the MV design pattern for LookAwayDetect. 
    /// </summary>
    public class LookAwayDetectViewModel : ObservableRecipient, ILookAwayDetectViewModel
    {
        #region Private Fields

        /// <summary>
        /// Instance of ILookAwayDetectSettings
        /// </summary>
        private readonly ILookAwayDetectSettings _lookAwayDetectSettings;

        /// <summary>
        /// Uses IPresenceDetectionConfiguration
        /// </summary>
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;

        /// <summary>
        /// Instance of ILog
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Instance of IShowPluginManager
        /// </summary>
        private readonly IShowPluginManager _showPluginManager;

        /// <summary>
        /// Instance of IUserConsentViewModel
        /// </summary>
        private readonly IUserConsentViewModel _userConsentViewModel;

        /// <summary>
        /// Shows status of LookAwayDetect Toggle
        /// </summary>
        private bool _lookAwayDetectToggleOn;

        /// <summary>
        /// Shows the enabling and disabling of tooltip
        /// </summary>
        private bool _lookAwayDetectToolTipEnabled;

        /// <summary>
        /// Trim('.') strips periods from both ends of the resource text, so "Text." becomes "Text".
        /// </summary>
        private string _lookAwayDetectToolTipContent = Resources.PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION.Trim('.');

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor injections for LookAwayDetectViewModel
        /// </summary>
        /// <param name="lookAwayDetectSettings">Uses ILookAwayDetectSettings</param>
        /// <param name="log">Instance of ILog</param>
        /// <param name="presenceDetectionConfiguration">Instance of IPresenceDetectionConfiguration</param>
        /// <param name="showPluginManager">Instance of IShowPluginManager</param>
        /// <param name="userConsentViewModel">Instance of IUserConsentViewModel</param>
        public LookAwayDetectViewModel(ILookAwayDetectSettings lookAwayDetectSettings,
            ILog log,
            IPresenceDetectionConfiguration presenceDetectionConfiguration,
            IShowPluginManager showPluginManager,
            IUserConsentViewModel userConsentViewModel)
        {
            // The log is assigned first so that the logging line below can run before the other
            // arguments are checked.
            _log = log ?? throw new ArgumentNullException(nameof(log));

            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - Constructor - Enter");

            // Always keep this active
            IsActive = true;

            // Each dependency is checked before Initialize runs, because Initialize reads the
            // settings straight away.
            _lookAwayDetectSettings = lookAwayDetectSettings ?? throw new ArgumentNullException(nameof(lookAwayDetectSettings));
            _presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _userConsentViewModel = userConsentViewModel ?? throw new ArgumentNullException(nameof(userConsentViewModel));

            // This runs after IsActive was set, so the message handlers are already registered,
            // but no refresh message can reach the instance until the constructor returns.
            Initialize();

            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel -  Constructor - Exit");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// For expanding and collapsing the Look Away Detect Card
        /// </summary>
        public bool LADExpanded
        {
            // There is no local field: the value is read from and written to the configuration
            // object, so change notification has to be raised by hand after the write.
            get => _presenceDetectionConfiguration.LADExpanded;
            set
            {
                _presenceDetectionConfiguration.LADExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets whether the feature should be shown on the UI or not
        /// </summary>
        public bool FeatureVisibility
        {
            get
            {
                #region Logic
               
                try
                {
                    // The card is shown only when the device reports camera vision support.
                    return _lookAwayDetectSettings.IsSupportCameraVision; 
                }
                catch (SettingsNotFoundException exc)
                {
                    _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in FeatureVisibility - {exc}");

                    // When the setting is missing, the failure is reported through the messenger
                    // and the card is hidden by returning false.
                    WeakReferenceMessenger.Default.Send(
                        new ExceptionHandlingPayload(exc.Message));
                    return false;
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets or sets Look Away Detect Toggle On value.
        /// </summary>
        public bool LookAwayDetectToggleOn
        {
            get => _lookAwayDetectToggleOn;
            // The setter never stores the value. The field changes later, in the write
            // continuation or on a refresh, so a binding keeps showing the old value until then,
            // or for good if consent is shown or the write fails.
            set => ShowUserConsentOrSetLookAwayDetectToggle(value);
        }

        /// <summary>
        /// To disable toggle button 
        /// </summary>
        public bool? LookAwayDetectLocked
        {
            get
            {
                #region Logic

                try
                {
                    // The setting is passed through as a nullable value; when it is missing, false
                    // is returned, so the toggle is not treated as locked.
                    return _lookAwayDetectSettings.LookAwayDetectLocked;
                }
                catch (SettingsNotFoundException exc)
                {
                    _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occurred in LookAwayDetectLocked - {exc}");

                    WeakReferenceMessenger.Default.Send(
                        new ExceptionHandlingPayload(exc.Message));
                    return false;
                }

                #endregion
            }
        }

        /// <summary>
        /// To determine the LookAwayDetect feature is supported or not
        /// </summary>
        public bool IsLADEnabled
        {
            get
            {
                #region Logic

                try
                {
                    // The feature counts as available only while no external webcam is flagged. A
                    // missing setting yields false, which makes every refresh path force the
                    // toggle off.
                    return !_lookAwayDetectSettings.IsExternalWebCamConnectedOnAdl;
                }
                catch (SettingsNotFoundException exc)
                {
                    _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in IsLADEnabled - {exc}");

                    WeakReferenceMessenger.Default.Send(
                        new ExceptionHandlingPayload(exc.Message));
                    return false;
                }

                #endregion
            }           
        }

        /// <summary>
        /// To determine the Toggle button is enabled or disabled
        /// </summary>
        public bool LookAwayDetectToolTipEnabled
        {
            get => _lookAwayDetectToolTipEnabled;
            // SetProperty raises PropertyChanged only when the value actually changes.
            set => SetProperty(ref _lookAwayDetectToolTipEnabled, value);
        }

        /// <summary>
        /// gets the ToolTip content
        /// </summary>
        public string LookAwayDetectToolTipContent
        {
            get => _lookAwayDetectToolTipContent;
            set => SetProperty(ref _lookAwayDetectToolTipContent, value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the LookAwayDetect View Model 
        /// </summary>
        private void Initialize()
        {
            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - Initialize - Enter");
            // The order matters: RefreshSettings sets the toggle from availability and the stored
            // setting, then the tooltip refresh can override it to false when an external sensor
            // is attached.
            RefreshSettings();
            RefreshTooltipOnExternalSensor();
            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - Initialize - Exit");
        }

        /// <summary>
        /// Refreshes ILookAwayDetectSettings
        /// </summary>
        private void RefreshSettings()
        {
            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - RefreshSettings - Enter");

            try
            {
                if (_lookAwayDetectSettings != null)
                {
                    if (!IsLADEnabled)
                    {
                        _lookAwayDetectToggleOn = false;
                    }
                    else
                    {
                        _lookAwayDetectToggleOn = _lookAwayDetectSettings.LookAwayDetect;
                    }
                }

                // Notification is raised directly because the field was written without
                // SetProperty.
                OnPropertyChanged(nameof(LookAwayDetectToggleOn));
                _log?.Info($" PresenceDetectionPlugin - LookAwayDetectViewModel -  RefreshSettings - Exit - IsLADEnabled- {IsLADEnabled} -  LookAwayDetectToggleOn - {LookAwayDetectToggleOn}");
            }
            catch (SettingsNotFoundException exc)
            {
                _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in RefreshSettings - {exc}");

                WeakReferenceMessenger.Default.Send(
                    new ExceptionHandlingPayload(exc.Message));
            }

        }

        /// <summary>
        /// Displays the Privacy Pane or Sets the Look Away Detect Toggle depending on the toggle value sent
        /// </summary>
        /// <param name="toggleValue"></param>
        private void ShowUserConsentOrSetLookAwayDetectToggle(bool toggleValue)
        {
            // The non-short-circuit & reads UserConsentAgreed even when toggleValue is false. The
            // consent branch is taken only for turning on without consent, so turning off never
            // asks for consent.
            if (!_presenceDetectionConfiguration.UserConsentAgreed & toggleValue)
            {
                _userConsentViewModel.UPDFeature = PresenceDetectionPluginConstants.LOOK_AWAY_DETECT_FEATURE;
                ShowUserConsent();
            }
            else
            {
                if (toggleValue)
                {
                    // UPDFeature is set before sending, so that UpdateLookAwayDetectToggle in the
                    // receiving handler matches it. The WeakReferenceMessenger default instance
                    // delivers synchronously, so the write starts inside this call.
                    _userConsentViewModel.UPDFeature = PresenceDetectionPluginConstants.LOOK_AWAY_DETECT_FEATURE;
                    WeakReferenceMessenger.Default.Send(
                   new UserPresenceDetectionPayload(toggleValue));
                }
                else
                {
                    // Turning off skips the messenger and goes straight to the background write.
                    SetLookAwayDetectToggle(toggleValue);
                }               
            }
        }

        /// <summary>
        /// Displays the Privacy Pane
        /// </summary>
        private void ShowUserConsent()
        {
            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - ShowUserConsent - Enter - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");

            // This opens the plugin with this fixed ID in place of changing anything, so the
            // toggle field keeps its earlier value.
            _showPluginManager.ShowPluginById("{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}");

            _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - ShowUserConsent - Exit - Already Displayed UserConsentDisplayed - {_presenceDetectionConfiguration.UserConsentAgreed}");
        }

        /// <summary>
        /// Set Look Away Detect Toggle
        /// </summary>
        /// <param name="toggleValue"></param>
        private void SetLookAwayDetectToggle(bool toggleValue)
        {
            // Every exception is caught inside the task, so the task itself still completes
            // successfully; this flag, captured by both lambdas, is what tells the continuation
            // that the write failed.
            bool isExceptionRaised = false;
            Task.Run(() =>
            {
                try
                {
                    _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - Setting OdToggleOn to - {toggleValue} ");
                    // This switches a loading indicator on for the duration of the write; the
                    // finally block switches it off on every path.
                    WeakReferenceMessenger.Default.Send(
                new ICSTServiceLoadingPayload(true));

                    // While an external sensor is attached the write is skipped, and the
                    // continuation keeps the displayed value off.
                    if (!LookAwayDetectToolTipEnabled)
                    {
                        _lookAwayDetectSettings.LookAwayDetect = toggleValue;
                    }
                    else
                    {
                        // toggleValue is a captured parameter, so the continuation sees this
                        // false. For example, a request to turn on while a sensor is attached
                        // writes nothing and leaves the toggle showing off.
                        toggleValue = false;
                    }
                }
                catch (SettingsNotFoundException exc)
                {
                    _log?.Error($" PresenceDetectionPlugin -  LookAwayDetectViewModel - Error occured in  LookAwayDetectToggleOn - {exc}");
                    isExceptionRaised = true;

                    WeakReferenceMessenger.Default.Send(
                        new ExceptionHandlingPayload(exc.Message));
                }
                catch (ServiceResultException exc)
                {
                    isExceptionRaised = true;

                    // Only a firmware-password failure shows a dedicated pane. Other service
                    // failures are logged and reported, and they still leave the
                    // toggle unchanged.
                    if (exc.FailureCode == FailCode.BiosPasswordSet)
                    {
                        _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Setting OdToggleOn raised an exception as BIOS Password is set. - {exc}");

                        // This opens the plugin with this fixed ID in place of the general error
                        // report.
                        _showPluginManager.ShowPluginById("{563E9739-EBD8-4806-BD4C-1E562D7C35B8}");
                    }
                    else
                    {
                        _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in LookAwayDetectToggleOn - {exc}");

                        WeakReferenceMessenger.Default.Send(
                            new ExceptionHandlingPayload(exc.Message));
                    }
                }
                catch (Exception exc)
                {
                    // Any other failure is reported the same way as a missing setting, and the
                    // flag keeps the displayed toggle unchanged.
                    _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in LookAwayDetectToggleOn - {exc}");
                    isExceptionRaised = true;

                    WeakReferenceMessenger.Default.Send(
                        new ExceptionHandlingPayload(exc.Message));
                }
                finally
                {
                    WeakReferenceMessenger.Default.Send(new ICSTServiceLoadingPayload(false));

                }

            }).ContinueWith((result) =>
             
                        {
                            // IsCompletedSuccessfully alone would be true even after a caught
                            // exception, so the flag check is what keeps a failed write from
                            // changing the displayed value.
                            if (result.IsCompletedSuccessfully && !isExceptionRaised)
                            {
                                // SetProperty stores the value and raises change under the name
                                // passed, so the next line raises it under the bound property's
                                // name to make the view re-read.
                                SetProperty(ref _lookAwayDetectToggleOn, toggleValue, nameof(SetLookAwayDetectToggle));
                                OnPropertyChanged(nameof(LookAwayDetectToggleOn));
                            }
                        });
        }

        /// <summary>
        /// Registers the handlers for the refresh settings and user presence detection messages.
        /// </summary>
        protected override void OnActivated()
        {

            // Because the constructor sets IsActive, these handlers are registered on the
            // recipient's messenger. Both refresh message types lead to the same RefreshSettings
            // overload.
            Messenger.Register<LookAwayDetectViewModel, LookAwayDetectRefreshSettings>(
            this,
            (r, m) =>
                {
                    // The handler receives the recipient as r, so the lambda captures no instance.
                    r.RefreshSettings(m.SettingName);
                });

            Messenger.Register<LookAwayDetectViewModel, PresenceDetectionRefreshSettings>(
            this,
            (r, m) =>
                {
                    r.RefreshSettings(m.SettingName);
                });

            Messenger.Register<LookAwayDetectViewModel, UserPresenceDetectionPayload>(
            this,
            (r, m) =>
                {
                    // Every registered recipient receives this payload, so the filtering by
                    // feature happens in UpdateLookAwayDetectToggle.
                    r.UpdateLookAwayDetectToggle(m);
                });
        }

        /// <summary>
        /// This method is triggered when a PresenceDetectionRefreshSettings message is broadcasted from other classes.
        /// </summary>
        /// <param name="settingName">String denotes the specific Setting to be refreshed</param>
        public void RefreshSettings(string settingName)
        {
            // Only the two names below are handled; any other setting name is ignored.
            switch(settingName)
            {
                case "IProximitySensor.LookAwayDetect":
                    _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - ReceiveMessage_RefreshSettings - Enter");
                    // Like the startup refresh, this path forces the toggle off when the
                    // feature is unavailable or an external sensor is attached.
                    try
                    {
                        // This is on only if all three hold, for example available, no sensor
                        // tooltip and stored true. If either earlier test is false, && skips the
                        // settings read and the value is false.
                        _lookAwayDetectToggleOn = IsLADEnabled && !LookAwayDetectToolTipEnabled && _lookAwayDetectSettings.LookAwayDetect;
                    }
                    catch (SettingsNotFoundException exc)
                    {
                        _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in RefreshSettings - {exc}");

                        WeakReferenceMessenger.Default.Send(
                            new ExceptionHandlingPayload(exc.Message));
                    }
                    // This is raised even after a caught failure, with the field left at its
                    // previous value.
                    OnPropertyChanged(nameof(LookAwayDetectToggleOn));
                    _log?.Info($"PresenceDetectionPlugin - LookAwayDetectViewModel - ReceiveMessage_RefreshSettings - Exit- LookAwayDetectToggleOn - {LookAwayDetectToggleOn}");
                    break;

                case "IProximitySensor.SensorCategory":
                    // A change of sensor category can attach or detach an external sensor, so the
                    // tooltip and the toggle are recomputed together.
                    RefreshTooltipOnExternalSensor();
                    break;
            }
        }

        /// <summary>
        /// Sets the toggle value
        /// </summary>
        /// <param name="payload"></param>
        private void UpdateLookAwayDetectToggle(UserPresenceDetectionPayload payload)
        {
            // Payloads raised for another feature's consent flow leave this toggle alone.
            if (_userConsentViewModel.UPDFeature == PresenceDetectionPluginConstants.LOOK_AWAY_DETECT_FEATURE)
            {
                SetLookAwayDetectToggle(payload.IsEnabled);
            }
        }

        /// <summary>
        /// To enable and disable ToolTip and Toggle button
        /// </summary>
        private void RefreshTooltipOnExternalSensor()
        {
            try
            {
                // The tooltip is enabled only when camera vision is supported and an external
                // sensor is connected; the ternary gives the same result as the && alone.
                LookAwayDetectToolTipEnabled = (_lookAwayDetectSettings.IsSupportCameraVision && _lookAwayDetectSettings.IsExternalSensorConnected  ? true : false);
            }
            catch (SettingsNotFoundException exc)
            {
                _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in RefreshTooltipOnExternalSensor - {exc}");

                WeakReferenceMessenger.Default.Send(
                    new ExceptionHandlingPayload(exc.Message));
            }

            // If the read above failed, this uses the previous tooltip state, and a missing
            // LookAwayDetect setting below is reported rather than thrown.
            try
            {
                if (LookAwayDetectToolTipEnabled || !IsLADEnabled)
                {
                    _lookAwayDetectToggleOn = false;
                }
                else
                {
                    // With no sensor tooltip and the feature available, the stored setting is
                    // shown as it is.
                    _lookAwayDetectToggleOn = _lookAwayDetectSettings.LookAwayDetect;
                }
            }
            catch (SettingsNotFoundException exc)
            {
                _log?.Error($"PresenceDetectionPlugin - LookAwayDetectViewModel - Error occured in RefreshTooltipOnExternalSensor - {exc}");

                WeakReferenceMessenger.Default.Send(
                    new ExceptionHandlingPayload(exc.Message));
            }

            // Both notifications are raised even when nothing changed, so bindings re-read after
            // every sensor refresh.
            OnPropertyChanged(nameof(LookAwayDetectToggleOn));
            OnPropertyChanged(nameof(LookAwayDetectToolTipEnabled));

            // This read sits outside both try blocks, so a missing setting here is not caught in
            // this method.
            _log?.Info($"LookAwayDetectViewModel - RefreshTooltipOnExternalSensor - IsExternalSensorConnected : {_lookAwayDetectSettings.IsExternalSensorConnected}");
        }
        #endregion
    }
}
