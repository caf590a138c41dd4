namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Torritix.Enterprise.Client.Framework.Contract.Monitor;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.Interfaces;
    using Torritix.UUE.CoreCommon.Monitor.Interfaces;
    using Torritix.UUE.CoreCommon.Power.Interfaces;
    using Torritix.UUE.CoreCommon.Utilities;

    /// <summary>
    /// Manage the view model for alert preference plugin.
    /// </summary>
    public class AlertPreferenceViewModel : ObservableObject, IAlertPreferenceViewModel
    {
        /// <summary>
        /// Defaults to Visible, the enum's zero value, until OnLoaded finishes its check.
        /// </summary>
        private Visibility _criticalAlertsVisibility;
        private readonly IBatteryRepository _batteryRepository;
        private readonly ILauncherWrapper _launcherWrapper;
        private readonly IPluginAvailableFinder _pluginAvailableFinder;
        private readonly IPreferencesConfiguration _preferencesConfiguration;
        private readonly IMonitorRepository _monitorRepository;

        private const string SystemNotificationSettingsUri = "ms-settings:notifications";

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertPreferenceViewModel"/> class.
        /// </summary>
        /// <param name="batteryRepository">  Battery repository. </param>
        /// <param name="launcherWrapper"> Wrapper class to launch uri in a process. </param>
        /// <param name="pluginAvailableFinder"> Search for required plugin available. </param>
        /// <param name="preferencesConfiguration"> Config for persist properties. </param>
        /// <param name="monitorRepository"> Monitor repository. </param>
        public AlertPreferenceViewModel(
            IBatteryRepository batteryRepository,
            ILauncherWrapper launcherWrapper,
            IPluginAvailableFinder pluginAvailableFinder,
            IPreferencesConfiguration preferencesConfiguration,
            IMonitorRepository monitorRepository)
        {
            this._batteryRepository = batteryRepository;
            this._launcherWrapper = launcherWrapper;
            this._pluginAvailableFinder = pluginAvailableFinder;
            this._preferencesConfiguration = preferencesConfiguration;
            this._monitorRepository = monitorRepository;
        }

        /// <summary>
        /// Gets a command to launch the Windows settings Notifications page.
        /// </summary>
        public ICommand OpenNotificationCommand => new RelayCommand(this.OpenNotification);

        /// <summary>
        /// Gets a command to restore the missed alerts.
        /// </summary>
        public ICommand RestoreCommand => new RelayCommand(this.Restore);

        /// <summary>
        /// Gets or sets the visibility state of the critical alerts control.
        /// </summary>
        public Visibility CriticalAlertsVisibility
        {
            get => this._criticalAlertsVisibility;
            set => this.SetProperty(ref this._criticalAlertsVisibility, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Critical Alerts control is expanded.
        /// </summary>
        public bool IsCriticalAlertsExpanded
        {
            get
            {
                return this._preferencesConfiguration.CriticalAlertsExpanded;
            }

            set
            {
                this._preferencesConfiguration.CriticalAlertsExpanded = value;
            }
        }

        /// <summary>
        /// Method to update the control visibility.
        /// </summary>
        public async void OnLoaded()
        {
            bool isBatteryPluginAvailable = await this._pluginAvailableFinder.IsPowerPluginAvailableAsync();

            // The availability check is awaited first, so the battery repository is queried only
            // after it completes.
            this.CriticalAlertsVisibility = (isBatteryPluginAvailable && this._batteryRepository.AnyBiosAlertsDisabled()) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Method call to launch the Windows settings Notifications page.
        /// </summary>
        private void OpenNotification()
        {
            this._launcherWrapper.Launch(SystemNotificationSettingsUri);
        }

        /// <summary>
        /// Method call to update the alert states in the bios settings and update the control visiblity.
        /// </summary>
        private void Restore()
        {
            // enable missed alerts
            this._batteryRepository.RestoreBiosAlerts();

            // hide the card
            this.CriticalAlertsVisibility = Visibility.Collapsed;
            this.SendUiEvent("appSettings.restoreMissedAlertsButton");
        }

        private void SendUiEvent(string clickOn)
        {
            // Telemetry failures are swallowed so a click never breaks the restore flow.
            try
            {
                // One timestamp is used for both first and last time, marking a single click with
                // Count 1.
                var current = DateTime.UtcNow;

                _monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.Clicked,
                    Count = 1,
                    FirstTime = current,
                    LastTime = current
                });
            }
            catch
            {
            }
        }
    }
}
