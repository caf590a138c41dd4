/*
 * Holds the consent-choice state behind the telemetry consent views: two mutually exclusive toggle
 * buttons, an error flag, and a Done command whose enablement depends on both. The privacy
 * statement source is chosen once, preferring an existing local HTML file over a resource URL.
 * GetTelemetryPreferences reads the plugin condition and stored consent to preselect a button, and
 * the service's condition event later toggles the error state. OnDoneCommand saves through the
 * service only when the user clicked a button and no error is shown. UI-bound changes go through
 * the dispatcher wrapper, and saves are serialized by a one-slot semaphore.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using Microsoft;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    public class TelemetryConsentViewModelBase : ObservableObject, ITelemetryConsentViewModel
    {
        private readonly ILog _log;
        private string _webViewSource;
        /// <summary>
        /// Overlapping Done clicks save one at a time. The second caller waits, finds _saveChanges
        /// already cleared, and returns without saving again.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly ITelemetryConsentService _telemetryConsentService;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly string _applicationName;

        private UXButtonType _noConsentButtonType;
        private UXButtonType _consentButtonType;
        private ICommand _noConsentCommand;
        private ICommand _consentCommand;
        private ICommand _requestNavigateCommand;
        private ICommand _doneCommand;
        private Visibility _errorVisibility;
        private Visibility _headerVisibility;
        /// <summary>
        /// Set only by the two click handlers. Values loaded in GetTelemetryPreferences leave it
        /// false, so a preselected choice on its own is never written back.
        /// </summary>
        private bool _saveChanges;

        public TelemetryConsentViewModelBase(ILog log,
          IPrivacyHtmlStorage privacyHTMLStorage,
          ITelemetryConsentService telemetryConsentService,
          IDispatcherWrapper dispatcherWrapper)
        {
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(privacyHTMLStorage, nameof(privacyHTMLStorage));
            Requires.NotNull(telemetryConsentService, nameof(telemetryConsentService));
            Requires.NotNull(dispatcherWrapper, nameof(dispatcherWrapper));
            _log = log;
            _telemetryConsentService = telemetryConsentService;
            _dispatcherWrapper = dispatcherWrapper;
            // May be null when no localization resource is available; string.Format then inserts
            // an empty string into HeaderText.
            _applicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");

            // A blank path and a missing file both fall back to the resource URL. The check runs
            // once, so a file that appears later is not picked up.
            if (string.IsNullOrWhiteSpace(privacyHTMLStorage.FilePath) || !File.Exists(privacyHTMLStorage.FilePath))
            {
                _webViewSource = BELVEDOR.Resources.Resources.Url_Torritix;
            }
            else
            {
                _webViewSource = privacyHTMLStorage.FilePath;
            }

            // Both buttons start unselected, so Done stays disabled until a choice is made or
            // loaded.
            _noConsentButtonType = UXButtonType.togglebutton;
            _consentButtonType = UXButtonType.togglebutton;

            _noConsentCommand = new RelayCommand(OnNoConsentCommand);
            _consentCommand = new RelayCommand(OnConsentCommand);
            _requestNavigateCommand = new RelayCommand<string>(OnRequestNavigateCommand);

            _errorVisibility = Visibility.Hidden;
            _headerVisibility = Visibility.Visible;
            // Done is enabled only when no error is shown and at least one button is selected. For
            // example, Hidden error with Consent selected enables it, while a Visible error
            // disables it whatever the buttons show.
            _doneCommand = new RelayCommand(OnDoneCommand, () => ErrorVisibility != Visibility.Visible && (NoConsentButtonType == UXButtonType.selected || ConsentButtonType == UXButtonType.selected));
            // Condition changes reported later by the service update ErrorVisibility, and through
            // it the Done command and saving.
            _telemetryConsentService.TelemetryConsentPluginConditionEvent += TelemetryConsentService_TelemetryConsentPluginConditionEvent;
        }

        public string WebViewSource
        {
            get => _webViewSource;
            set => SetProperty(ref _webViewSource, value);
        }
        /// <summary>
        /// Computed on each read and never raised as changed, so it always uses the application
        /// name captured in the constructor.
        /// </summary>
        public string HeaderText => string.Format(BELVEDOR.Resources.Resources.Preferences_Title, _applicationName);

        public UXButtonType NoConsentButtonType
        {
            get => _noConsentButtonType;
            set
            {
                // Setters feeding the Done predicate re-raise CanExecuteChanged so bound buttons
                // re-evaluate. The cast requires DoneCommand to still be a RelayCommand; assigning
                // another ICommand type makes these setters throw.
                SetProperty(ref _noConsentButtonType, value);
                ((RelayCommand)_doneCommand).NotifyCanExecuteChanged();
            }
        }

        public ICommand NoConsentCommand
        {
            get => _noConsentCommand;
            set => SetProperty(ref _noConsentCommand, value);
        }
        public UXButtonType ConsentButtonType
        {
            get => _consentButtonType;
            set
            {
                SetProperty(ref _consentButtonType, value);
                ((RelayCommand)_doneCommand).NotifyCanExecuteChanged();
            }
        }

        public ICommand ConsentCommand
        {
            get => _consentCommand;
            set => SetProperty(ref _consentCommand, value);
        }

        public ICommand RequestNavigateCommand
        {
            get => _requestNavigateCommand;
            set => SetProperty(ref _requestNavigateCommand, value);
        }

        public ICommand DoneCommand
        {
            get => _doneCommand;
            set => SetProperty(ref _doneCommand, value);
        }

        public Visibility ErrorVisibility
        {
            get => _errorVisibility;
            set
            {
                SetProperty(ref _errorVisibility, value);
                ((RelayCommand)_doneCommand).NotifyCanExecuteChanged();
            }
        }

        public Visibility HeaderVisibility
        {
            get => _headerVisibility;
            set
            {
                SetProperty(ref _headerVisibility, value);
                ((RelayCommand)_doneCommand).NotifyCanExecuteChanged();
            }
        }

        private void OnNoConsentCommand()
        {
            // Selecting one button always resets the other to a plain toggle, so a click leaves
            // exactly one selected.
            NoConsentButtonType = UXButtonType.selected;
            ConsentButtonType = UXButtonType.togglebutton;
            _saveChanges = true; 
        }

        private void OnConsentCommand()
        {
            NoConsentButtonType = UXButtonType.togglebutton;
            ConsentButtonType = UXButtonType.selected;
            _saveChanges = true; 
        }

        /// <summary>
        /// A null parameter is ignored. Any other string must be an absolute URI, or the Uri
        /// constructor throws; the URI is then opened by the shell.
        /// </summary>
        private static void OnRequestNavigateCommand(string commandParameter)
        {
            if (commandParameter == null)
            {
                return;
            }

            Uri uri = new(commandParameter);
            Process.Start(new ProcessStartInfo() { FileName = uri.AbsoluteUri, UseShellExecute = true });
        }

        /// <summary>
        /// Virtual so derived views can act after starting the save. SaveTelemetryPreferences is
        /// async void, so this returns before the save finishes, and its errors are only logged.
        /// </summary>
        public virtual void OnDoneCommand()
        {
            SaveTelemetryPreferences();
        }

        public async void SaveTelemetryPreferences()
        {
            await _lock.WaitAsync();
            try
            {
                // If there are no changes to save, return.
                if (!_saveChanges)
                {
                    _log.Trace($"SaveTelemetryPreferences invoked, but user did not touch any consent button(s)");
                    return;
                }
                // If telemetry plugin condition is not running, return.
                if (ErrorVisibility == Visibility.Visible)
                {
                    _log.Trace("SaveTelemetryPreferences invoked, detected consent change but preference plugin is not available");
                    return;
                }

                // Anything other than Consent selected, including neither button selected, is
                // saved as no consent.
                if (ConsentButtonType == UXButtonType.selected)
                {
                    await _telemetryConsentService.UpdateTelemetryConsentValueUnelevatedAsync(true, CancellationToken.None);
                    _log.Trace("SaveTelemetryPreferences saving Telemetry user preference consent as yes");
                }
                else
                {
                    await _telemetryConsentService.UpdateTelemetryConsentValueUnelevatedAsync(false, CancellationToken.None);
                    _log.Trace("SaveTelemetryPreferences saving Telemetry user preference consent as no");
                }

                // Cleared only after a successful save. If the service throws, the flag stays set,
                // so the next Done retries.
                _saveChanges = false;
            }
            catch (Exception ex)
            {
                var msg = $"SaveTelemetryPreferences failed: {ex.Message}";
                _log.Error(ex, msg);
            }
            finally 
            { 
                _lock.Release(); 
            }
        }

        /// <summary>
        /// May run on any thread, so the property change is marshalled through the dispatcher
        /// wrapper. Any condition other than PluginRunningCondition shows the error, which disables
        /// Done and makes saves return early.
        /// </summary>
        private void TelemetryConsentService_TelemetryConsentPluginConditionEvent(object sender, PluginCondition pluginCondition)
        {
            _log.Info("TelemetryConsentService_TelemetryConsentPluginConditionEvent Received plugin condition changed");
            if (pluginCondition == null)
            {
                _log.Info("TelemetryConsentService_TelemetryConsentPluginConditionEvent Plugin condition is null");
                return;
            }

            _dispatcherWrapper.Invoke(() =>
            {
                if (pluginCondition is not PluginRunningCondition)
                {
                    ErrorVisibility = Visibility.Visible;
                }
                else
                {
                    ErrorVisibility = Visibility.Hidden;
                }
            });
        }

        public async Task GetTelemetryPreferences()
        {
            try
            {
                _log.Trace("GetTelemetryPreferences has been invoked to get initial telemetry preferences");
                var results = await _telemetryConsentService.GetTelemetryConsentPluginConditionAsync();
                // A non-running condition clears both buttons and shows the error, so Done stays
                // disabled.
                if (results is not PluginRunningCondition)
                {
                    _log.Error($"{nameof(GetTelemetryPreferences)} TelelmetryConsent PluginCondition is {results}");
                    SetResetState(Visibility.Visible);
                    return;
                }
                var telemetryPreferences = await _telemetryConsentService.GetTelemetryConsentValueAsync();
                _log.Trace($"{nameof(GetTelemetryPreferences)} Telemetry Preference is {telemetryPreferences}");
                // These assignments do not set _saveChanges, so pressing Done without a click
                // saves nothing.
                if (telemetryPreferences)
                {
                    _dispatcherWrapper.Invoke(() =>
                    {
                        ConsentButtonType = UXButtonType.selected;
                        NoConsentButtonType = UXButtonType.togglebutton;
                    });
                }
                else
                {
                    _dispatcherWrapper.Invoke(() =>
                    {
                        ConsentButtonType = UXButtonType.togglebutton;
                        NoConsentButtonType = UXButtonType.selected;
                    });
                }
            }
            catch (GetTelemetryConsentException ex)
            {
                // This exception clears both buttons but keeps the error hidden, so Done waits for
                // the user to pick an option. Other exceptions are only logged and leave the state
                // unchanged.
                SetResetState(Visibility.Hidden);
                var msg = "GetTelemetryConsentException oocured in GetTelemetryPreferences";
                _log.Error(ex, msg);
            }
            catch (Exception ex)
            {
                var msg = "Exception occurred in  GetTelemetryPreferences";
                _log.Error(ex, msg);
            }
        }

        /// <summary>
        /// Clears both selections and sets the error flag in a single dispatcher call; by default
        /// it shows the error.
        /// </summary>
        private void SetResetState(Visibility errorVisibility = Visibility.Visible)
        {
            _dispatcherWrapper.Invoke(() =>
            {
                ConsentButtonType = UXButtonType.togglebutton;
                NoConsentButtonType = UXButtonType.togglebutton;
                ErrorVisibility = errorVisibility;
            });
        }
    }
}
