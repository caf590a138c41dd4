/*
 * Keeps the application color panel in step with the application color service. It mirrors the
 * color-profile and application-color switches between the service, the video configuration and
 * the monitor repository. It also maintains AppList, a list of per-application mode rows. The
 * constructor seeds every flag from the service, then subscribes to three service callbacks that
 * re-sync the switches, rebuild the list or re-check the add limit. Adding an application goes
 * from a file dialog, through the local-drive check and the service's AddNewApp, into
 * AddApplication, which picks a mode, shows it and pushes it as a setting. Changes to AppList go
 * through the WPF dispatcher, so they happen on the UI thread whichever thread triggers them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.ApplicationColor.Interfaces;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Torritix.UUE.VideoPlugin.UI.ApplicationColor.ViewModels
{
    public class ApplicationColorViewModel : ObservableObject, IApplicationColorViewModel
    {
        private readonly IApplicationColorService _applicationColorService;
        private readonly IColorProfileService _colorProfileService;
        private readonly IVideoConfiguration _configuration;
        private readonly ILog _log;
        private readonly IMonitorRepository _monitorRepository;
        /// <summary>
        /// Backing field for AddApplicationEnabled. It is recomputed from the profile count at
        /// construction, after each service removal and after each successful add.
        /// </summary>
        private bool addApplicationEnabled;
        private bool _isColorProfileEnabled;

        /// <summary>
        /// True while the service holds fewer than 32 app profiles: a count of 31 gives true and a
        /// count of 32 gives false.
        /// </summary>
        public bool AddApplicationEnabled
        {
            get
            {
                return addApplicationEnabled;
            }
            set
            {
                addApplicationEnabled = value;
                OnPropertyChanged(nameof(AddApplicationEnabled));
            }
        }

        /// <summary>
        /// Every set pushes an unlocked, visible "appColor" setting under the "display" category,
        /// even when the value is unchanged. This includes the set in the constructor and each
        /// EnableDisableApplicationColor call.
        /// </summary>
        public bool IsColorProfileEnabled
        {
            get { return _isColorProfileEnabled; }
            set
            {
                _isColorProfileEnabled = value;

                var colorProfilesSetting = new SettingData
                {
                    Name = "appColor",
                    Value = value,
                    Source = SettingSource.UWP,
                    Locked = false,
                    Visible = true
                };
                _monitorRepository.PushSettingData(colorProfilesSetting, "display");

                OnPropertyChanged(nameof(IsColorProfileEnabled));
            }
        }

        /// <summary>
        /// Reads the service's current display on each access, so CurrentDisplay must be set or the
        /// Id access throws.
        /// </summary>
        public int CurrentDisplay => _applicationColorService.CurrentDisplay.Id;

        public bool IsApplicationColorEnabled
        {
            get
            {
                return _applicationColorService.IsApplicationColorEnabled;
            }
            set
            {
                // Sync this value with Color Profiles mode enabled value, this is because the initial PC boot the application 
                // color update takes some time
                if (_applicationColorService.IsColorProfileEnabled)
                {
                    // The configuration is written only while color profiles are on. So when they
                    // are off, the constructor's forced false leaves the stored preference intact,
                    // and EnableDisableApplicationColor can restore it once they come back on.
                    _configuration.ApplicationColorEnabled = value;
                }
                // The service receives the value whatever the color profile state.
                _applicationColorService.IsApplicationColorEnabled = value;
                OnPropertyChanged(nameof(IsApplicationColorEnabled));
            }
        }

        public bool ApplicationColorExpanded
        {
            // Held only in the configuration rather than in a field of this class.
            get { return _configuration.ApplicationColorExpanded; }
            set
            {
                _configuration.ApplicationColorExpanded = value;
                OnPropertyChanged(nameof(ApplicationColorExpanded));
            }
        }

        public RelayCommand AddApplicationCommand { get; private set; }

        /// <summary>
        /// Rebuilt whole by RefreshAppList and appended to by AddApplication. Each row is also
        /// handed this collection itself.
        /// </summary>
        public ObservableCollection<AppProfileViewModel> AppList { get; set; } = new ObservableCollection<AppProfileViewModel>();

        public ApplicationColorViewModel(
            IApplicationColorService applicationColorService,
            IColorProfileService colorProfileService,
            IVideoConfiguration configuration,
            IMonitorRepository monitorRepository,
            ILog log)
        {
            _applicationColorService = applicationColorService;
            _colorProfileService = colorProfileService;
            _configuration = configuration;
            _monitorRepository = monitorRepository;
            _log = log; 
            AddApplicationEnabled = _applicationColorService.ColorDisplayProfile.AppProfilesList.Count < 32;

            // Writes the current display's id and name into the display profile, provided both
            // exist.
            UpdateConnectedDisplay();
            AddApplicationCommand = new RelayCommand(AddApplicationFromFileDialog);
            // Goes through the setter, so construction itself pushes the "appColor" setting to the
            // monitor repository.
            IsColorProfileEnabled = _applicationColorService.IsColorProfileEnabled;
            // Forced to false when color profiles are off; otherwise it takes the saved
            // configuration value.
            IsApplicationColorEnabled = _applicationColorService.IsColorProfileEnabled ? _configuration.ApplicationColorEnabled : false;

            // Handlers are attached before AddDefaultApp runs, so any callback it raises already
            // reaches this instance. They are not detached in this class, so the service's events
            // keep referencing this view model.
            _applicationColorService.ColorProfileOnOffCallBack += EnableDisableApplicationColor;
            _applicationColorService.RefreshCallback += RefreshAppList;
            _applicationColorService.RemoveApplicationCallback += RemoveApplicationFromList;

            if (colorProfileService.IsAdvanceMode)
            {
                // The service is asked to add its default app only in advance mode.
                _applicationColorService?.AddDefaultApp();
            }
        }

        [ExcludeFromCodeCoverage]
        private void RemoveApplicationFromList(object sender, EventArgs e)
        {
            // Re-evaluates the 32-profile limit after the service removes an app, so the add
            // button can become enabled again. The row itself is not removed by this handler.
            AddApplicationEnabled = _applicationColorService.ColorDisplayProfile.AppProfilesList.Count < 32;
        }

        [ExcludeFromCodeCoverage]
        private void EnableDisableApplicationColor(object? sender, EventArgs? e)
        {
            // Applies the same rule as the constructor: the application color switch is false
            // whenever color profiles are off.
            IsColorProfileEnabled = _applicationColorService.IsColorProfileEnabled;
            IsApplicationColorEnabled = _applicationColorService.IsColorProfileEnabled ? _configuration.ApplicationColorEnabled : false;
        }

        /// <summary>
        /// Rebuilds AppList from scratch: it clears the list, resolves a mode per app profile in
        /// parallel, sorts by display name and re-adds the rows on the UI thread. If the service
        /// reports no available modes, the list stays empty.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RefreshAppList(object sender, EventArgs e)
        {
            // Clear existingapps
            Application.Current.Dispatcher.Invoke(() => { AppList.Clear(); });

            // Temp list to populate application profiles
            ConcurrentDictionary<string, ColorProfileMode> appList = new ConcurrentDictionary<string, ColorProfileMode>();

            // Get all the modes which can be assigned to application
            IList<ColorProfileMode> availableModeList = _applicationColorService.GetAvailableModes();

            if (availableModeList != null && availableModeList.Any())
            {
                ObservableCollection<ColorProfileMode> availableModes = new ObservableCollection<ColorProfileMode>(availableModeList);

                // Both display checks are made once, before the loop, and shared by every parallel
                // iteration.
                bool isUP3221 = _colorProfileService.IsUP3221Q_Display();
                bool isHDROn = _colorProfileService.IsHDRON(_colorProfileService.CurrentSelectedDisplay.Id);
                // Loop through each app profile and update the suitable mode
                bool result = Parallel.ForEach(_applicationColorService.ColorDisplayProfile.AppProfilesList, (app) =>
                {
                    // Profiles with the same display name share one key, so only one of them
                    // survives into the list.
                    ColorProfileMode mode = _applicationColorService.GetModeForApplication(app, availableModes, isUP3221, isHDROn);

                    // Add a new record to the app list
                    appList[app.AppDisplayName] = mode;
                }).IsCompleted;

                // Sort the application list based on name
                var sortedAppList = appList.OrderBy(entry => entry.Key).ToDictionary(entry => entry.Key, entry => entry.Value);

                // IsCompleted is true when the loop ran every iteration without a Break; only then
                // is the UI list refilled.
                if (result)
                {
                    // Update the UI with the new list of apps
                    Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        foreach (var entry in sortedAppList)
                        {
                            // Every row shares the same availableModes collection built above.
                            AppList.Add(new AppProfileViewModel(AppList, _applicationColorService, _monitorRepository, _log, entry.Key, entry.Value, availableModes));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Invoked when a user hits AddApplication button, launches a file dialog to browse for files (executables) to add an application
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void AddApplicationFromFileDialog()
        {
            // Any exception from the dialog, the version lookup or the service calls is logged and
            // swallowed.
            try
            {
                var openFileDlg = new OpenFileDialog();
                openFileDlg.Filter = "application execution(.exe)|*.exe";

                if (openFileDlg.ShowDialog() == true)
                {
                    var filename = openFileDlg.FileName;
                    _log.Info("AddApplicationFromFileDialog filename " + filename);

                    // Executables that are not on a fixed local drive are ignored without a
                    // message.
                    if (IsExeFromLocalPC(filename))
                    {
                        var versionInfo = FileVersionInfo.GetVersionInfo(filename);
                        if (versionInfo != null)
                        {
                            var description = versionInfo.FileDescription;

                            // Check if the description is available, else use the first part of the file name
                            if (description == string.Empty || description == null)
                            {
                                // For a path such as C:\Tools\viewer.exe with no file description,
                                // the name becomes "viewer".
                                description = Path.GetFileNameWithoutExtension(versionInfo.FileName);
                            }

                            // Still empty only when the file name without extension is empty; then
                            // nothing is added.
                            if (description != string.Empty && description != null)
                            {
                                AppProfile app = _applicationColorService.AddNewApp(filename, description, null);
                                // A null result from the service means neither the list nor the
                                // add limit changes.
                                if (app != null)
                                {
                                    AddApplication(app);
                                    AddApplicationEnabled = _applicationColorService.ColorDisplayProfile.AppProfilesList.Count < 32;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Exception in AddApplicationFromFileDialog.");
            }
        }

        /// <summary>
        /// Adds one new profile without rebuilding the list. It picks the mode with the same rule
        /// as RefreshAppList, appends a row on the UI thread, records the mode in the service, and
        /// pushes it as a setting named after the app under the "appColor" category. When no modes
        /// are available, the profile returned by AddNewApp gets no row here.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void AddApplication(AppProfile app)
        {                    
            // Get all the available modes from the core service
            IList<ColorProfileMode> availableModeList = _applicationColorService.GetAvailableModes();

            if (availableModeList != null && availableModeList.Any())
            {
                ObservableCollection<ColorProfileMode> availableModes = new ObservableCollection<ColorProfileMode>(availableModeList);

                // Get the default mode which needs to be assigned to the application
                bool isUP3221 = _colorProfileService.IsUP3221Q_Display();
                bool isHDROn = _colorProfileService.IsHDRON(_colorProfileService.CurrentSelectedDisplay.Id);
                ColorProfileMode mode = _applicationColorService.GetModeForApplication(app, availableModes, isUP3221, isHDROn);

                #region Update application profile UI and save it to the host
                Application.Current.Dispatcher.Invoke(() => { AppList.Add(new AppProfileViewModel(AppList, _applicationColorService, _monitorRepository, _log, app.AppDisplayName, mode, availableModes)); }); //Inovke on UI thread
                _applicationColorService.UpdateAppProfile(app.AppDisplayName, mode);

                SettingData setting = new SettingData
                {
                    Name = app.AppDisplayName,
                    Value = mode,
                    Source = SettingSource.UWP,
                    Locked = false,
                    Visible = true
                };
                // The push result is only logged, not acted on.
                bool pushSettingReturn = _monitorRepository.PushSettingData(setting, "appColor");
                _log.Info($"PushSettingData [{app.AppDisplayName}] [{mode}] [{pushSettingReturn}]");
                #endregion
            }            
        }

        private void UpdateConnectedDisplay()
        {
            // Does nothing when the service, its current display or its display profile is null.
            if (_applicationColorService?.CurrentDisplay != null &&
                _applicationColorService?.ColorDisplayProfile != null)
            {
                // Set the system's identifier for the monitor to the values in the profile
                _applicationColorService.ColorDisplayProfile.CurrentDisplay = _applicationColorService.CurrentDisplay.Id;

                // Saving the friendly name (example: \\.\DISPLAY1) along with the identifier as older Windows build may not work well with display ID and a mitigation to this is still under investigation
                _applicationColorService.ColorDisplayProfile.CurrentDisplayDeviceName = _applicationColorService.CurrentDisplay.Name;
            }
        }
        /// <summary>
        /// Treats the file as local only when its path root maps to a fixed drive. For
        /// C:\Apps\tool.exe the root is C:\, and a removable, network or optical drive yields
        /// false. Any exception, such as DriveInfo rejecting the root, is logged at info level and
        /// also yields false.
        /// </summary>
        private bool IsExeFromLocalPC(string exePath)
        {
            try
            {
                // Get the drive root of the path
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(exePath));

                // Check if the drive is a local hard drive
                return drive.DriveType == DriveType.Fixed;
            }
            catch (Exception ex)
            {
                // Handle exceptions such as invalid file paths or permissions        
                _log.Info("IsExeFromLocalPC An error occurred: " + ex.Message);
                return false;
            }
        }
    }
}
