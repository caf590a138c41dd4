/*
 * Backs the home page with device details and two launch commands. The constructor stores its
 * services and starts a background task. That task fills in the model ID, a display model name,
 * the product image path and the service tag, raising PropertyChanged after each one so bindings
 * update as values arrive. The about-device command opens the Windows settings About page. The
 * support command opens the installed support app, first showing an in-app notification when a
 * matching plugin is found, and opens a web page instead when the registry shows no installed
 * version. Both commands then record a click event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Constants;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Interfaces;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Views;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using UiEventData = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData;
using UiEventAction = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventAction;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin.ViewModels
{
    public class HomePageViewModel : ObservableRecipient, IHomePageViewModel
    {
        private readonly IDeviceInfoProvider _deviceInfoProvider;
        /// <summary>
        /// Created on first access by the command properties and reused after that.
        /// </summary>
        private ICommand? _aboutMyDeviceLaunchCommand;
        private ICommand? _getSupportLaunchCommand;
        private const string SystemSettingsUri = "ms-settings:about";
        private const string SupportAssistUri = "torritix-supportassist://";
        private const string SupportAssistHomePageUrl = "https://support.example/supportassist-for-home";
        private const string SupportAssistRegKey = @"SOFTWARE\Torritix\SupportAssistAgent";
        private readonly ILog? _log;
        private readonly IPluginManager? _pluginManager;
        private readonly IMonitorRepository _monitorRepository;
        private readonly ILauncherWrapper _launchWrapper;

        // Backing fields for properties
        private string? _modelName;
        private string? _modelId;
        private string? _lobImageSourcePath;
        private string? _serviceTag;

        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
        /// </summary>
        public HomePageViewModel(IDeviceInfoProvider deviceInfoProvider, ILog? log, IPluginManager? pluginManager, IMonitorRepository monitorRepository, ILauncherWrapper LauncherWrapper)
        {
            _log = log;
            _pluginManager = pluginManager;
            _log?.Info("HomePagePlugin - HomePageViewModel - Constructor - Enter");
            // Only the device info provider is checked for null; the log and plugin manager are
            // optional, and the monitor repository and launcher are stored as passed.
            _deviceInfoProvider = deviceInfoProvider ?? throw new ArgumentNullException(nameof(deviceInfoProvider));
            _monitorRepository = monitorRepository;
            _launchWrapper = LauncherWrapper;
            // Must run after the fields above are set, because the background task reads the
            // device info provider and the log.
            Initialize();
            _log?.Info("HomePagePlugin - HomePageViewModel - Constructor - Exit");
        }

        /// <summary>
        /// Gets the model name of the device.
        /// </summary>
        public string? ModelName => _modelName;

        /// <summary>
        /// Gets the model identifier of the device.
        /// </summary>
        public string? ModelId => _modelId;

        /// <summary>
        /// Gets the LOB image source path.
        /// </summary>
        public string? LOBImageSourcePath => _lobImageSourcePath;

        /// <summary>
        /// Gets the service tag of the device.
        /// </summary>
        public string? ServiceTag => _serviceTag;

        /// <summary>
        /// Gets the command to launch 'About My Device'.
        /// </summary>
        public ICommand AboutMyDeviceLaunchCommand => _aboutMyDeviceLaunchCommand ??= new RelayCommand(ExecuteAboutMyDeviceLaunchCommand);

        /// <summary>
        /// Gets the command to launch 'Get Support'.
        /// </summary>
        public ICommand GetSupportLaunchCommand => _getSupportLaunchCommand ??= new RelayCommand(ExecuteGetSupportLaunchCommand);

        private void Initialize()
        {
            // The constructor returns before these values exist, so bindings first see null and
            // pick up each value when its PropertyChanged fires; those notifications are raised on
            // a thread-pool thread.
            _ = Task.Run(() =>
            {
                // Run this in background to avoid blocking the UI thread
                _modelId ??= _deviceInfoProvider.GetModelId(_log);
                OnPropertyChanged(nameof(ModelId));

                // The model ID is fetched first because GetModelName removes it from the platform
                // name.
                _modelName ??= GetModelName();
                OnPropertyChanged(nameof(ModelName));

                _lobImageSourcePath ??= GetLobImagePath();
                OnPropertyChanged(nameof(LOBImageSourcePath));

                _serviceTag ??= _deviceInfoProvider.GetServiceTag();
                OnPropertyChanged(nameof(ServiceTag));
            });
        }

        /// <summary>
        /// Drops the model ID word from the platform name. For example, "Torritix 7420 Pro" with ID
        /// "7420" gives "Torritix Pro". Remove deletes only the first exact word match. When the ID
        /// sits inside a longer word, Contains is true but nothing is removed.
        /// </summary>
        private string GetModelName()
        {
            string modelName = _deviceInfoProvider.GetPlatformName();
            if (_modelId != null && modelName.Contains(_modelId))
            {
                // Splitting on a single space keeps the empty entries left by doubled spaces, and
                // Join puts them back, so the spacing stays as it was apart from the removed word.
                var modelNameParts = modelName.Split(" ").ToList();
                modelNameParts.Remove(_modelId);
                modelName = string.Join(" ", modelNameParts);
            }
            return modelName;
        }

        private string GetLobImagePath()
        {
            string path = HomePagePluginConstants.LightThemePath;
            // Example: a TorritixTower device gives the light-theme path followed by
            // TorritixTower.png.
            string imageName = CommonPlugins.Helpers.ImagePathHelper.GetPlatformImageName(_deviceInfoProvider) + ".png";
            return path + imageName;
        }

        private void ExecuteAboutMyDeviceLaunchCommand()
        {
            _launchWrapper.LaunchAsync(SystemSettingsUri);
            SendUiEvent("home.aboutMyDeviceButton");
        }

        private async void ExecuteGetSupportLaunchCommand()
        {
            // A "Version" value under the support agent key is taken to mean the app is installed.
            if (RegValueExists(SupportAssistRegKey, "Version"))
            {
                await LaunchSupportAssistApp();
            }
            else
            {
                // With UseShellExecute set, the shell opens the URL with its registered handler
                // instead of trying to run it as a file.
                _launchWrapper.Start(new ProcessStartInfo(SupportAssistHomePageUrl)
                {
                    UseShellExecute = true
                });
            }
            
            // Runs after either branch; in the installed case it runs only after the awaited
            // launch finishes.
            SendUiEvent("home.getSupportButton");
        }

        [ExcludeFromCodeCoverage]
        protected virtual bool RegValueExists(string regKey, string valueName)
        {
            return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + regKey, valueName, null) != null;
        }

        private void SendUiEvent(string clickOn)
        {
            try
            {
                var now = DateTime.UtcNow;
                // With no repository, the ?. operator leaves success null, and null is what gets
                // logged. One click is recorded, with the same first and last time.
                var success = _monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.Click,
                    Count = 1,
                    FirstTime = now,
                    LastTime = now
                });
                _log?.Info($"SendUiEvent [{UiEventAction.Click} {clickOn}]: {success}");
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so a telemetry error never stops the
                // command that called this method.
                _log?.Error(e, $"SendUiEvent [{UiEventAction.Click} {clickOn}]: failed");
            }
        }
        private async Task LaunchSupportAssistApp()
        {
            // If there is no plugin manager or no notification plugin is found, the popup is
            // skipped and the app is launched directly.
            var supportAssistInApp = _pluginManager != null ? await _pluginManager.FindPluginByTypeAsync<IInAppNotificationPlugin>() : null;
            if (supportAssistInApp != null)
            {
                _log?.Info("Showing Support Assist In Notification Popup");
                await supportAssistInApp.OpenAsync(new NotificationContent(), NotificationClosedCallback);
            }

            // Runs whether or not the notification was shown, once OpenAsync's task completes.
            _launchWrapper.LaunchAsync(SupportAssistUri);
        }

        /// <summary>
        /// Only logs why the notification closed; the launch does not wait on this callback.
        /// </summary>
        private void NotificationClosedCallback(InAppNotificationCloseReason reason)
        {
            _log?.Info($"Notification closed due to: {reason}");
        }
    }
}
