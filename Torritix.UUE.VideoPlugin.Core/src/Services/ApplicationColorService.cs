/*
 * Assigns a color mode to each listed application and switches the display to it when that
 * application takes the foreground window. The shared ColorDisplayProfile holds the app list, the
 * on/off flag and display details. Changes are serialized as JSON to COLOR_PROFILE_FILE, and a
 * FileSystemWatcher on that file reloads the profile and starts or stops the window trigger. App
 * modes come from a name-based preset table with fallbacks, or from a per-display default, picked
 * from the color profile service's mode lists. StartBackgroundService must run before foreground
 * changes are tracked; Dispose stops both the watcher and the trigger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Client.Framework.Common;
using Torritix.UUE.VideoPlugin.Core.Helpers;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;

namespace Torritix.UUE.VideoPlugin.Core.Services
{
    public class ApplicationColorService : IApplicationColorService, IDisposable
    {
        /// <summary>
        /// Shared JSON file under the all-users application data folder. SaveColorAndDisplayProfile
        /// writes it and StartBackgroundService watches it, creating its directory if missing.
        /// </summary>
        public static readonly string COLOR_PROFILE_FILE = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Torritix.UserMode\RalveZa\Components\AppConfig\", "AppsProfiles.json");

        #region private fields

        /// <summary>
        /// Foreground-window source. It is created on the first enable in UpdateActiveWindowTrigger
        /// and reused after Stop rather than recreated.
        /// </summary>
        private ActiveWindowTrigger _activeWindowTrigger;

        /// <summary>
        /// Apps with preset modes. Members are matched by their string names (ToString and
        /// Enum.IsDefined) against GetAppName's result, so renaming one changes which apps get
        /// presets. NETFLIX, HULU, PRIMEVIDEO and PSEXPRESS are never produced by GetAppName; they
        /// reach their presets only when GetPresetMode is called directly with that name.
        /// </summary>
        private enum RecommendedApps
        {
            CHROME,
            FIREFOX,
            MSEDGE,
            OPERA,
            MSPAINT,
            MSPHOTOS,
            PSEXPRESS,
            PHOTOSHOP,
            NETFLIX,
            HULU,
            PRIMEVIDEO,
            LIGHTROOM,
            CINEMA_4D,
            POWERDIRECTOR,
            FILMORA
        }

        /// <summary>
        /// Watches COLOR_PROFILE_FILE for writes; set by StartBackgroundService and disposed in
        /// Dispose.
        /// </summary>
        private FileSystemWatcher _jsonFileWatcher;

        private IColorProfileService _colorProfileService;

        private ILog _log;

        #endregion private fields. 

        #region constructor

        /// <summary>
        /// The profile is loaded from the service only when the platform is supported and advance
        /// mode is on. Otherwise ColorDisplayProfile stays the empty instance from its initializer.
        /// </summary>
        public ApplicationColorService(IColorProfileService colorProfileService, ILog log)
        {
            _colorProfileService = colorProfileService ?? throw new ArgumentNullException(nameof(colorProfileService));
            _log = log;

            if (_colorProfileService.IsPlatformSupported())
            {
                if (_colorProfileService.IsAdvanceMode)
                {
                    ColorDisplayProfile = _colorProfileService.LoadColorAndDisplayProfile();
                    _colorProfileService.GetStoredDefaultMode();
                }
            }
        }

        #endregion constructor

        #region Public methods
        /// <summary>
        /// Seeds the list with Microsoft Edge at its Program Files (x86) path only when the list is
        /// empty, then raises RefreshCallback either way. AddNewApp saves the profile, so the seed
        /// is persisted.
        /// </summary>
        public void AddDefaultApp()
        {
            if (ColorDisplayProfile.AppProfilesList.Count == 0)
            {
                string appFullName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), @"Microsoft\Edge\Application\msedge.exe");
                AddNewApp(appFullName, "Microsoft Edge");
            }

            RefreshCallback?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Brings every app's stored mode in line with the current display's modes and persists the
        /// display's current mode. Modes are loaded synchronously first if the list is empty; when
        /// Modes itself is null the comparison is false and nothing is loaded. An empty app list
        /// only gets the Edge seed, without the per-app pass or UpdateCurrentModeInColorProfile.
        /// </summary>
        public void Refresh()
        {
            _log.Info("ApplicationColorService Refresh");
            // load the color modes supported by display.
            if(_colorProfileService.Modes?.Count == 0)
            {
                // Wait for the modes to load so the code below reads the full list.
                Task.Run(() => _colorProfileService.GetColorModesAsync(true)).GetAwaiter().GetResult();
            }

            // If App profile list is empty, Add one default app (Microsoft edge).
            if (ColorDisplayProfile.AppProfilesList.Count == 0)
            {
                string appFullName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), @"Microsoft\Edge\Application\msedge.exe");
                AddNewApp(appFullName, "Microsoft Edge");
            }
            else
            {
                // filter the supported app profile based on available color mode in device.
                bool IsUp3221StatusFlag;
                // Read once before the parallel loop so each iteration uses the same answer.
                IsUp3221StatusFlag = _colorProfileService.IsUP3221Q_Display();
                // Each iteration writes only its own app's Mode, so iterations share nothing
                // beyond reading the list.
                Parallel.ForEach(ColorDisplayProfile.AppProfilesList, (app) =>
                {
                    // an up3221 special handling, to save the mode aligned with the oem json
                    // as UP3221 has 8bit/10bit mode
                    if (IsUp3221StatusFlag)
                    {
                        // Takes the mode of the first profile with this display name. With unique
                        // names that is this app, so its stored mode is kept instead of being
                        // replaced by a preset.
                        app.Mode = ColorDisplayProfile.AppProfilesList.FirstOrDefault(x => x.AppDisplayName == app.AppDisplayName).Mode;
                    }
                    else
                    {
                        // Recomputes from the preset table or the display default; this can be
                        // null when the display has no matching mode.
                        app.Mode = GetAppDefaultMode(app.AppDisplayName, _colorProfileService.IsInternalPanel);
                    }
                });
                // Persists the updated list, but only if the display's current mode is valid.
                UpdateCurrentModeInColorProfile();
            }

            RefreshCallback?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Example: "Google Chrome" is upper-cased to GOOGLE CHROME, maps to CHROME, and gets the
        /// browser preset. A name matching nothing maps to an empty string, which is not an enum
        /// name, so the display default is used.
        /// </summary>
        public ColorProfileMode GetAppDefaultMode(string appDispalyName, bool isInternalPanel)
        {
            string appName = GetAppName(appDispalyName.ToUpper());

            if (Enum.IsDefined(typeof(RecommendedApps), appName))
            {
                return GetPresetMode(appName, isInternalPanel);
            }
            else
            {
                return GetDefaultMode(isInternalPanel);
            }
        }

        /// <summary>
        /// Writes the display's current mode, queried with true, as the profile's DefaultMode via
        /// UpdateProfile. Nothing is saved when the current display has no mode list, when the
        /// query returns null (the lifted comparison is then false), or when its Id is negative.
        /// </summary>
        public void UpdateCurrentModeInColorProfile()
        {
            if (_colorProfileService.Modes.TryGetValue(_colorProfileService.CurrentSelectedDisplay.Id, out var deviceModes))
            {
                if (deviceModes != null)
                {
                    ColorProfileMode currentMode = _colorProfileService.GetCurrentMode(true);

                    // Update App profiles.json, when found valid mode.
                    if (currentMode?.Id >= 0)
                    {
                        _log.Info($"Update AppProfiles.json: New Mode: {currentMode?.Id}, Old Mode: {ColorDisplayProfile.DefaultMode?.Id}");
                        UpdateProfile(currentMode);
                    }
                }
            }
        }

        /// <summary>
        /// Expects upper-case input and returns the first matching enum name, or an empty string.
        /// Order decides overlaps: "ADOBE PHOTOSHOP LIGHTROOM" yields PHOTOSHOP because that check
        /// comes before LIGHTROOM, and any name containing EDGE wins over all later checks.
        /// </summary>
        private string GetAppName(string appDisplayName)
        {
            var appName = string.Empty;
            if (appDisplayName.Contains("EDGE"))
            {
                appName = RecommendedApps.MSEDGE.ToString();
            }
            else if (appDisplayName.Contains("CHROME"))
            {
                appName = RecommendedApps.CHROME.ToString();
            }
            else if (appDisplayName.Contains("FIREFOX"))
            {
                appName = RecommendedApps.FIREFOX.ToString();
            }
            else if (appDisplayName.Contains("OPERA"))
            {
                appName = RecommendedApps.OPERA.ToString();
            }
            else if (appDisplayName.Contains("PAINT"))
            {
                appName = RecommendedApps.MSPAINT.ToString();
            }
            else if (appDisplayName.Contains("PHOTOSHOP"))
            {
                appName = RecommendedApps.PHOTOSHOP.ToString();
            }
            else if(appDisplayName.Contains("LIGHTROOM"))
            {
                appName = RecommendedApps.LIGHTROOM.ToString();
            }
            else if (appDisplayName.Contains("MICROSOFT.PHOTOS"))
            {
                appName = RecommendedApps.MSPHOTOS.ToString();
            }
            else if (appDisplayName.Contains("CINEMA 4D"))
            {
                appName = RecommendedApps.CINEMA_4D.ToString();
            }
            else if (appDisplayName.Contains("POWERDIRECTOR"))
            {
                appName = RecommendedApps.POWERDIRECTOR.ToString();
            }
            else if (appDisplayName.Contains("FILMORA"))
            {
                appName = RecommendedApps.FILMORA.ToString();
            }

            return appName;
        }

        /// <summary>
        /// Chooses by mode: outside advance mode, the mode with Id 11; on an internal panel, the
        /// panel default; otherwise, whatever mode the service reports for external displays. Each
        /// branch can still return null if that Id is absent from the list. Only a missing or null
        /// mode list reaches the error log.
        /// </summary>
        private ColorProfileMode GetDefaultMode(bool isInternalPanel)
        {
            _log.Info("ApplicationColorService GetDefaultMode");
            if (_colorProfileService.Modes.TryGetValue(_colorProfileService.CurrentSelectedDisplay.Id, out var deviceModes))
            {
                if (deviceModes != null)
                {
                    _log.Debug("In GetDefaultMode(): isInternalPanel = " + isInternalPanel.ToString());
                    if (!_colorProfileService.IsAdvanceMode)
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == 11);
                    }
                    else if (isInternalPanel)
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_DEFAULT_MODE);
                    }
                    else
                    {
                        // External display.
                        // Check for KC/ CC modes in order
                        var defaultExternalMode = _colorProfileService.GetDefaultModeForExternalDisplay();
                        return deviceModes.FirstOrDefault(m => m.Id == (int)defaultExternalMode);
                    }
                }
            }
            _log.Error("Error in GetDefaultMode()");
            return null;
        }

        public ColorProfileMode GetPresetMode(string appName, bool isInternalPanel)
        {
            // Requires a non-empty mode list for the current display; otherwise it logs an error
            // and returns null.
            if (_colorProfileService.Modes.TryGetValue(_colorProfileService.CurrentSelectedDisplay.Id, out var deviceModes) &&
                deviceModes != null &&
                deviceModes.Any())
            {
                // Browsers get text mode on an internal panel. On external displays they get true
                // color, else the display default.
                if (appName.Equals(RecommendedApps.CHROME.ToString()) ||
                    appName.Equals(RecommendedApps.MSEDGE.ToString()) ||
                    appName.Equals(RecommendedApps.FIREFOX.ToString()) ||
                    appName.Equals(RecommendedApps.OPERA.ToString()))
                {
                    if (isInternalPanel)
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_TEXT);
                    }
                    else
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_TRUE_COLOR) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_DEFAULT_MODE);
                    }
                }
                else if (appName.Equals(RecommendedApps.MSPHOTOS.ToString()) ||
                    appName.Equals(RecommendedApps.PSEXPRESS.ToString()) ||
                    appName.Equals(RecommendedApps.PHOTOSHOP.ToString()) ||
                    appName.Equals(RecommendedApps.MSPAINT.ToString()) ||
                    appName.Equals(RecommendedApps.LIGHTROOM.ToString()))
                {
                    // Photo and image editors get color accuracy, else text mode, on an internal
                    // panel. Externally they get the first of Adobe RGB, UHD THX, true color and
                    // default that the display offers; for example, a monitor without Adobe RGB
                    // but with UHD THX gets UHD THX.
                    if (isInternalPanel)
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_COLORACCURACY) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_TEXT);
                    }
                    else
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_ADOBE_RGB) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_UHD_THX) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_TRUE_COLOR) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_DEFAULT_MODE);
                    }
                }
                else if (appName.Equals(RecommendedApps.NETFLIX.ToString()) ||
                    appName.Equals(RecommendedApps.HULU.ToString()) ||
                    appName.Equals(RecommendedApps.PRIMEVIDEO.ToString()) ||
                    appName.Equals(RecommendedApps.CINEMA_4D.ToString()) ||
                    appName.Equals(RecommendedApps.POWERDIRECTOR.ToString()) ||
                    appName.Equals(RecommendedApps.FILMORA.ToString()))
                {
                    // Video and media apps get cinema, else movie mode, on an internal panel.
                    // Externally they get color vivid, then OLED vivid, then the default.
                    if (isInternalPanel)
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_CINEMA) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.PANELMODE.ARM_INTERNALPANEL_MOVIE);
                    }
                    else
                    {
                        return deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_COLORVIVID) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_OLED_VIVID) ??
                            deviceModes.FirstOrDefault(m => m.Id == (int)ColorProfileWin32.DEFAULTMODE.ARM_DEFAULT_MODE);
                    }
                }
            }
            // Reached when the mode list is missing or empty, or when appName is in none of the
            // three groups, such as an empty string.
            _log.Error("Error in GetPresetMode()");
            return null;
        }

        /// <summary>
        /// Returns null and changes nothing when an app with the same display name already exists,
        /// comparing names case-sensitively. The mode is chosen the same way as in
        /// GetAppDefaultMode and may be null. The file path fills both AppId and AppFullName;
        /// TryApplyModeToApplication later matches foreground processes on the file-name part of
        /// AppFullName.
        /// </summary>
        public AppProfile AddNewApp(string fileName, string appDisplayName, ColorProfileMode mode = null)
        {
            if (ColorDisplayProfile.AppProfilesList.Any(app => app.AppDisplayName == appDisplayName))
            {
                return null;
            }

            ColorProfileMode appMode;

            string appName = GetAppName(appDisplayName.ToUpper());
            if (Enum.IsDefined(typeof(RecommendedApps), appName))
            {
                appMode = GetPresetMode(appName, _colorProfileService.IsInternalPanel);
            }
            else
            {
                appMode = GetDefaultMode(_colorProfileService.IsInternalPanel);
            }


            AppProfile app = new AppProfile()
            {
                AppId = fileName,
                AppFullName = fileName,
                AppDisplayName = appDisplayName,
                Mode = appMode
            };
            ColorDisplayProfile.AppProfilesList.Add(app);

            // Saving rewrites COLOR_PROFILE_FILE, so the watcher may reload the profile afterwards
            // unless IgnoreJsonUpdate is set.
            SaveColorAndDisplayProfile();

            _log.Debug("New App added: App name - " + app.AppDisplayName + ", ColorProfileMode - " + app.Mode?.Name);
            return app;
        }

        /// <summary>
        /// Changes only the first app with this display name, in memory. The change reaches disk
        /// only through UpdateCurrentModeInColorProfile, so if the display's current mode is
        /// invalid the new mode is not saved.
        /// </summary>
        public void UpdateAppProfile(string appName, ColorProfileMode mode)
        {
            if (ColorDisplayProfile.AppProfilesList.FirstOrDefault(app => app.AppDisplayName == appName) != null)
            {
                ColorDisplayProfile.AppProfilesList.FirstOrDefault(app => app.AppDisplayName == appName).Mode = mode;
                UpdateCurrentModeInColorProfile();
            }
        }

        /// <summary>
        /// Removes only the first match and saves. An unknown name does nothing and writes nothing.
        /// </summary>
        public void RemoveAppProfile(string appName) 
        {
            AppProfile app = ColorDisplayProfile.AppProfilesList.FirstOrDefault(app => app.AppDisplayName == appName);
            if (app != null)
            {
                ColorDisplayProfile.AppProfilesList.Remove(app);
                SaveColorAndDisplayProfile();
            }
        }

        /// <summary>
        /// Serializes the whole profile and writes it through FileAccessSynchronizer. Any exception
        /// is logged and swallowed, so callers cannot tell that a save failed.
        /// </summary>
        private void SaveColorAndDisplayProfile()
        {
            try
            {
                _log.Info("ApplicationColorService:SaveColorAndDisplayProfile:Saving the profile. " + ColorDisplayProfile?.DefaultMode?.Name);
                string colorAndDisplayProfile = JsonSerializer.Serialize(ColorDisplayProfile);
                FileAccessSynchronizer file = new FileAccessSynchronizer(_log);
                file.WriteFile(COLOR_PROFILE_FILE, colorAndDisplayProfile);
            }
            catch (Exception e)
            {
                _log.Error(e, "ApplicationColorService:SaveColorAndDisplayProfile:Exception occurred.");
            }
        }

        /// <summary>
        /// Runs HDR detection first, then returns a copy of the current display's modes.
        /// TryGetValue sets the out variable to null when the display has no entry, so that case
        /// returns null rather than the empty list created above.
        /// </summary>
        public IList<ColorProfileMode> GetAvailableModes()
        {
            IList<ColorProfileMode> displayModes = new List<ColorProfileMode>();
            _colorProfileService.DetectHDRDisplay();
            if (_colorProfileService.Modes.TryGetValue(CurrentDisplay.Id, out displayModes))
            {
                if (displayModes != null)
                {
                    displayModes = _colorProfileService.Modes[CurrentDisplay.Id].ToList();
                }
            }
            return displayModes;
        }

        /// <summary>
        /// Stored in the profile; the setter saves only when the value changes. The trigger is not
        /// started or stopped here but in UpdateActiveWindowTrigger, which JsonFileUpdated calls
        /// when the saved file is reloaded.
        /// </summary>
        public bool IsApplicationColorEnabled
        {
            get
            {
                return ColorDisplayProfile.IsApplicationColorEnabled;
            }
            set
            {
                if (ColorDisplayProfile.IsApplicationColorEnabled != value)
                {
                    ColorDisplayProfile.IsApplicationColorEnabled = value;
                    SaveColorAndDisplayProfile();
                }
            }
        }

        private bool _isColorProfileEnabled;
        /// <summary>
        /// Kept only in memory. Every set, even to the same value, raises
        /// ColorProfileOnOffCallBack.
        /// </summary>
        public bool IsColorProfileEnabled
        {
            get
            {
                return _isColorProfileEnabled;
            }
            set
            {
                _isColorProfileEnabled = value;
                ColorProfileOnOffCallBack?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Starts watching the profile file and, if the feature is on, foreground tracking. Created
        /// and Changed share one handler, so a newly created file is loaded the same way as an
        /// edited one.
        /// </summary>
        public void StartBackgroundService()
        {
            // Create a FileSystemWatcher to monitor file changes and create the directory if it doesn't exist
            string dictionaryPath = Path.GetDirectoryName(COLOR_PROFILE_FILE);
            if (!Directory.Exists(dictionaryPath))
            {
                Directory.CreateDirectory(dictionaryPath); // Create the directory if it doesn't exist
            }
            _jsonFileWatcher = new FileSystemWatcher(dictionaryPath);

            // Only checking for json file.
            _jsonFileWatcher.Filter = Path.GetFileName(COLOR_PROFILE_FILE);
            // LastWrite only: renames and attribute changes do not trigger a reload.
            _jsonFileWatcher.NotifyFilter = NotifyFilters.LastWrite;

            // Register event handlers
            _jsonFileWatcher.Changed += new FileSystemEventHandler(JsonFileUpdated);
            _jsonFileWatcher.Created += new FileSystemEventHandler(JsonFileUpdated);

            // Start the watcher
            _jsonFileWatcher.EnableRaisingEvents = true;

            // Starting scan.
            UpdateActiveWindowTrigger();
        }

        /// <summary>
        /// Keeps the trigger in step with IsApplicationColorEnabled. IsBackgroundServiceRunning
        /// guards against a second StartAsync while running. Turning off stops the trigger and
        /// clears the flag so a later enable starts it again. StartAsync is not awaited, so the
        /// flag is set before the trigger has finished starting.
        /// </summary>
        private void UpdateActiveWindowTrigger()
        {
            // Will trigger Active Window Change while 'Application Color' is 'On'
            if (IsApplicationColorEnabled)
            {
                // Do not start again if already running.
                if (!IsBackgroundServiceRunning)
                {
                    _log.Info("ApplicationColorService: >>>> Starting background service");

                    if (_activeWindowTrigger == null)
                    {
                        // Create service and call stop in Dispose.
                        _activeWindowTrigger = new ActiveWindowTrigger();
                        _activeWindowTrigger.ActiveWindowChanged += ActiveWindowTrigger_ActiveWindowChanged;
                    }
                    _activeWindowTrigger.StartAsync();

                    IsBackgroundServiceRunning = true;
                }
            }
            else
            {
                _activeWindowTrigger?.Stop();
                IsBackgroundServiceRunning = false;
            }
        }

        /// <summary>
        /// Records the current display's Id and name, the given mode as DefaultMode, the display
        /// count, and a snapshot of every display's modes reduced to Id and Name, then saves. The
        /// snapshot is a new list of new objects, so later changes to the service's modes do not
        /// alter it.
        /// </summary>
        public void UpdateProfile(ColorProfileMode mode)
        {
            _log.Info($"ApplicationColorService UpdateProfile {CurrentDisplay.Id} {_colorProfileService.CurrentSelectedDisplay.Name}");
            var displayId = CurrentDisplay.Id;
            ColorDisplayProfile.CurrentDisplay = displayId;
            ColorDisplayProfile.CurrentDisplayDeviceName = _colorProfileService.CurrentSelectedDisplay.Name;
            ColorDisplayProfile.DefaultMode = mode;
            ColorDisplayProfile.TotalDisplayCount = _colorProfileService.TotalDisplayCount;
            ColorDisplayProfile.DisplayIdWithModes = _colorProfileService.Modes.ToDictionary(
                m => m.Key, m => m.Value.Select(
                    profile => new ColorProfileMode() { Id = profile.Id, Name = profile.Name }).ToList() as IList<ColorProfileMode>);

            SaveColorAndDisplayProfile();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Disposing the watcher stops reloads before the trigger is stopped. The
        /// ActiveWindowChanged subscription is left in place.
        /// </summary>
        public void Dispose()
        {
            _log.Info("Dispose ApplicationColorService");
            _jsonFileWatcher?.Dispose();
            _activeWindowTrigger?.Stop();
        }
        /// <summary>
        /// Runs on a watcher thread whenever the file is written, including by this service's own
        /// saves; setting IgnoreJsonUpdate suppresses it. The reload replaces ColorDisplayProfile
        /// wholesale, so in-memory edits not yet saved are lost. It then pushes the saved display
        /// Id and name into the service's selected display, reloads its display list, and starts or
        /// stops the trigger to match the reloaded flag.
        /// </summary>
        private void JsonFileUpdated(object sender, FileSystemEventArgs e)
        {
            if (IgnoreJsonUpdate) return;

            ColorDisplayProfile = _colorProfileService.LoadColorAndDisplayProfile();

            _colorProfileService.CurrentSelectedDisplay.Id = ColorDisplayProfile.CurrentDisplay;
            _colorProfileService.CurrentSelectedDisplay.Name = ColorDisplayProfile.CurrentDisplayDeviceName;
            _colorProfileService.LoadDisplayList();

            UpdateActiveWindowTrigger();
        }

        /// <summary>
        /// Returns null for a null or empty mode list. The UP3221 branch matches the saved mode by
        /// name, ignoring case, and otherwise falls back to the 10-bit HDR or 8-bit SDR mode
        /// depending on isHDROn. An app with no saved mode makes the null-conditional chain yield
        /// null, so it too gets that fallback. Other displays match by Id and fall back to
        /// GetAppDefaultMode, which may itself return null.
        /// </summary>
        public ColorProfileMode GetModeForApplication(AppProfile app, ObservableCollection<ColorProfileMode> modes, bool isUP3221, bool isHDROn) 
        { 
            var appId = app.AppId;
            var appName = app.AppDisplayName;
            ColorProfileMode mode = null;
            if (modes != null && modes.Any())
            {
                ObservableCollection<ColorProfileMode> deviceModes = new ObservableCollection<ColorProfileMode>(modes); ;
                // an up3221 special handling, to save the mode aligned with the oem json
                // as UP3221 has 8bit/10bit mode
                if (isUP3221)
                {
                    var resetMode = isHDROn ?
                        deviceModes.FirstOrDefault(x => x.Id == (int)ColorProfileWin32.BITDEPTHMODE.ARM_10BIT_HDR) :
                        deviceModes.FirstOrDefault(x => x.Id == (int)ColorProfileWin32.BITDEPTHMODE.ARM_8BIT_SDR);

                    // Try to load the saved mode same as the OEM.
                    mode = deviceModes.FirstOrDefault(x => x.Name.ToUpper() == app.Mode?.Name.ToUpper()) ?? resetMode;
                }
                else
                {
                    mode = deviceModes.FirstOrDefault(m => m.Id == app.Mode?.Id);
                    //once the available modes are retreived, we will check again for app mode
                    //if not found,the default mode for that screen will be applied

                    if (mode == null)
                    {
                        mode = GetAppDefaultMode(app.AppDisplayName, _colorProfileService.IsInternalPanel);
                    }
                }
            }
            return mode;
        }

        /// <summary>
        /// Finds a top-level window by its exact title and reads its screen rectangle. The
        /// rectangle stays as constructed when the window is not found.
        /// </summary>
        private Win32.RECT GetWindowLocationByName(string name)
        {
            IntPtr hWnd = Win32.FindWindow(null, name);
            Win32.RECT bounds = new Win32.RECT();
            Win32.GetWindowRect(hWnd, ref bounds);
            return bounds;
        }

        /// <summary>
        /// Converts the edge-based RECT to x, y, width and height: Left 100, Right 900, Top 50,
        /// Bottom 650 gives an 800 by 600 rectangle at (100, 50). The first screen in AllScreens
        /// order whose working area overlaps it is returned, so a window spanning two monitors maps
        /// to whichever comes first.
        /// </summary>
        private Screen GetScreenFromWindow(string windowName)
        {
            if (windowName == null)
                return null;

            Win32.RECT bounds = GetWindowLocationByName(windowName);
            Rectangle rect = new Rectangle(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(rect))
                {                    
                    return screen;
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether the process's main window is on the display the profile targets. With
        /// duplicated displays or the internal panel selected, that means the primary screen. For
        /// an external display, the monitor's instance path has '#' replaced by backslashes for the
        /// WMI serial lookup. The window counts as on the selected device when
        /// CurrentDisplayDeviceName contains that serial. A window on no screen, or a monitor with
        /// a blank friendly name, yields false.
        /// </summary>
        private bool IsAppOpenedOnSelectedDevice(Process process)
        {
            var screen = GetScreenFromWindow(process.MainWindowTitle);
            if (screen == null)
            {
                return false;
            }
            _log.Info($"IsAppOpenedOnSelectedDevice: current display id {ColorDisplayProfile.CurrentDisplay}");
            if (!ColorDisplayProfile.IsDeviceDuplicated)
            {
                if (!ColorDisplayProfile.IsInternalPanelSelected)
                {
                    string wmiSerialNumber;
                    MonitorDetails monitor = ScreenDetection.GetMonitorInfo(screen);

                    if (string.IsNullOrWhiteSpace(monitor.FriendlyName))
                    {
                        return false;
                    }

                    // Find serial number from instancePath.
                    string instancePath = monitor.InstancePath.Replace("#", "\\");
                    _log.Info("IsAppOpenedOnSelectedDevice:  monitor instance Path " + instancePath);
                    wmiSerialNumber = ScreenDetection.WMIMonitorSerialNumber(instancePath);

                    _log.Info($"IsAppOpenedOnSelectedDevice:{ColorDisplayProfile.CurrentDisplayDeviceName} is selected and foreground application is opened on {monitor.FriendlyName} serial number {wmiSerialNumber}");
                    return ColorDisplayProfile.CurrentDisplayDeviceName.Contains(wmiSerialNumber);
                }
                _log.Info($"IsAppOpenedOnSelectedDevice:{ColorDisplayProfile.CurrentDisplayDeviceName} is selected and Application is opened on primary screen {screen == (Screen.PrimaryScreen)}");
                return screen == Screen.PrimaryScreen;
            }

            _log.Info($"IsAppOpenedOnSelectedDevice:{ColorDisplayProfile.CurrentDisplayDeviceName} is selected and Application is opened on the primary device {screen == (Screen.PrimaryScreen)}");
            return screen == Screen.PrimaryScreen;
        }


        /// <summary>
        /// Ignores foreground changes while the feature is off. Any failure, such as GetProcessById
        /// throwing because the process has already exited, is logged and not rethrown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ActiveWindowTrigger_ActiveWindowChanged(object sender, IntPtr hwnd)
        {
            try
            {
                if (IsApplicationColorEnabled)
                {
                    // Get the process ID from the window handle.
                    Win32.GetWindowThreadProcessId(hwnd, out int processId);

                    Process process = Process.GetProcessById(processId);
                    TryApplyModeToApplication(process);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"ApplicationColorService ActiveWindowTrigger_ActiveWindowChanged exception.");
            }
        }

        /// <summary>
        /// ProcessName has no extension, so ".exe" is appended: process msedge becomes msedge.exe
        /// and matches a profile whose AppFullName ends in msedge.exe, ignoring case. Nothing is
        /// applied when no profile matches, when its mode is null, or when the display is already
        /// in that mode. With more than one screen the window must be on the selected display; with
        /// one screen the mode is applied directly.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void TryApplyModeToApplication(Process process)
        {
            try
            {

                string fileName = process?.ProcessName + ".exe";
                ColorProfileMode profileChangeToApply = ColorDisplayProfile.AppProfilesList.FirstOrDefault(app => Path.GetFileName(app.AppFullName).Equals(fileName, StringComparison.OrdinalIgnoreCase))?.Mode;
                if (profileChangeToApply != null)
                {
                    ColorProfileMode currentMode = _colorProfileService.GetCurrentMode(false);

                    if (currentMode.Id != profileChangeToApply.Id)
                    {
                        _log.Info($"{nameof(ApplicationColorService)}: Activated process: {fileName}, CurrentMode: ({currentMode.Name} ==> {currentMode.Id}), Setting profile: ({profileChangeToApply.Name} ==> {profileChangeToApply.Id})");

                        if (Screen.AllScreens.Length > 1)
                        {
                            if (IsAppOpenedOnSelectedDevice(process))
                            {
                                ApplyColorMode(profileChangeToApply.Id);
                            }
                        }
                        else
                        {
                            _log.Info("ApplicationColorService: Device is connected in different mode other than extend mode");
                            ApplyColorMode(profileChangeToApply.Id);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception in TryApplyModeToApplication.");
            }
        }

        /// <summary>
        /// Raises ApplicationColorApplied with a null sender after the mode is set.
        /// </summary>
        private void ApplyColorMode(int profileId)
        {
            // Raise a flag before changing the color mode.
            // We don't need to perform full color profile operation while just changing the color mode.
            // Example:  Detecting HDR/SDR display and check for supported color modes.
            _colorProfileService.SetColorMode(profileId, false);
            ApplicationColorApplied?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Set only by UpdateActiveWindowTrigger; it reflects the last start or stop request.
        /// </summary>
        public bool IsBackgroundServiceRunning { get; private set; }
        #endregion  Private methods

        #region public properties
        public EventHandler RefreshCallback { get; set; }
        public EventHandler RemoveApplicationCallback { get; set; }
        public EventHandler ColorProfileOnOffCallBack { get; set; }
        public EventHandler ApplicationColorApplied { get; set; }
        /// <summary>
        /// When true, JsonFileUpdated returns at once, letting a caller write the file without the
        /// service reloading it.
        /// </summary>
        public bool IgnoreJsonUpdate { get; set; }
        /// <summary>
        /// Starts as an empty profile and is replaced by the constructor load or by each file
        /// reload. Code holding the old reference will not see the new one.
        /// </summary>
        public ColorAndDisplayProfile ColorDisplayProfile { get; set; } = new ColorAndDisplayProfile();
        /// <summary>
        /// Read live from the color profile service each time, so it follows changes made by
        /// JsonFileUpdated.
        /// </summary>
        public ConnectedDisplay CurrentDisplay { get { return _colorProfileService.CurrentSelectedDisplay; } }
        
        #endregion public properties
    }
}
