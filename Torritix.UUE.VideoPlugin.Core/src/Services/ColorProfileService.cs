/*
 * Drives a native color-profile layer (ColorProfileWin32) to find connected displays, list the
 * color modes each one supports, read and write the adjustable VCP features of the active mode,
 * and switch, reset or turn off modes. Almost every native call goes through the lazy Start, which
 * checks platform support once, sets the Assets profile folder and starts the native layer.
 * Discovery waits for the native status to reach READY, then BuildAvailableModes fills the
 * per-display mode cache, CurrentMode and DisplayIndex_CurrentMode. Most mode operations act on
 * CurrentSelectedDisplay.Id, so callers set it first. A JSON profile read at construction supplies
 * a stored default mode, cached mode lists and a display count, and native events are passed on
 * through the callback properties.
 */
#region using

using Torritix.Client.Framework.Common;
using Torritix.UUE.VideoPlugin.Core.Helpers;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Torritix.UUE.VideoPlugin.Core.ColorProfileWin32;
using FEATURE = Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE;

#endregion using

namespace Torritix.UUE.VideoPlugin.Core.Services
{
    /// <summary>
    /// Keeps native session state and per-display caches as instance fields, and every public
    /// operation reads or updates them, so one instance serves as the single owner of the native
    /// session.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ColorProfileService : IColorProfileService, IDisposable
    {
        private readonly ILog _log;
        /// <summary>
        /// Mode cache keyed by 1-based display index. BuildAvailableModes writes it,
        /// AreModesAvailable and CheckIfInternalPanel remove entries from it, and LoadDisplayList
        /// replaces it entirely with the stored copy.
        /// </summary>
        private Dictionary<int, IList<ColorProfileMode>> _modeWithDisplayList = new Dictionary<int, IList<ColorProfileMode>>();
        /// <summary>
        /// Set from GetSupportedDisplays during discovery or from the stored profile.
        /// IsModeInSelectedDisplay checks requested display indexes against it.
        /// </summary>
        private int _displayCount;
        /// <summary>
        /// Guards Start so the native layer is started once. Dispose and a failing event handler
        /// clear it so that the next Start starts the layer again.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Stays empty until SetProfileFolder runs, and after that Start never sets the folder
        /// again.
        /// </summary>
        private string _profileFolder = string.Empty;
        /// <summary>
        /// Null until the first IsColorProfileSupported call. Afterwards the cached answer is
        /// returned without new discovery.
        /// </summary>
        private bool? _isColorProfileSupported;
        /// <summary>
        /// Null until the first IsPlatformSupported call, which caches the native answer for all
        /// later calls.
        /// </summary>
        private bool? _isPlatformSupported;

        /// <summary>
        /// Filled by GetConnectedDisplayNamesList. IsDisplayType searches it by id, so every
        /// display-model check returns false until this list has been filled.
        /// </summary>
        private List<ConnectedDisplay> _displayNamesList = new List<ConnectedDisplay>();

        #region Constants

        /// <summary>
        /// Each _Feature constant equals a VCP enum name, and GetFeaturesByMode uses the paired
        /// _UIValue constant as that feature's label.
        /// </summary>
        private const string WhitePoint_Feature = "WHITE_POINT";
        private const string WhitePoint_UIValue = "Temperature";

        private const string BlackLevel_Feature = "BLACK_LEVEL";
        private const string BlackLevel_UIValue = "Black Level";

        private const string RED_GAIN_Feature = "RED_GAIN";
        private const string RED_GAIN_UIValue = "Red Gain";

        private const string GREEN_GAIN_Feature = "GREEN_GAIN";
        private const string GREEN_GAIN_UIValue = "Green Gain";

        private const string BLUE_GAIN_Feature = "BLUE_GAIN";
        private const string BLUE_GAIN_UIValue = "Blue Gain";

        /// <summary>
        /// Substrings that IsDisplayType looks for in the selected display's name to choose
        /// model-specific HDR handling, delays and default modes.
        /// </summary>
        private const string HDR_DISPLAY = "UP3221Q";
        private const string UP3218K_DISPLAY = "UP3218K";
        private const string UP3216Q_DISPLAY = "UP3216Q";
        private const string UP2720Q_DISPLAY = "UP2720Q";

        /// <summary>
        /// Holds the delegate handed to the native SetEventHandler so that it stays referenced, and
        /// cannot be garbage-collected, while native code may still call it.
        /// </summary>
        private DpccEvtHandler _dpccEventHandler;

        #endregion Constants

        #region Accessors

        public int TotalDisplayCount => _displayCount;

        public IDictionary<int, IList<ColorProfileMode>> Modes => _modeWithDisplayList;

        public ConnectedDisplay CurrentSelectedDisplay { get; set; } = new ConnectedDisplay();

        public ColorProfileMode CurrentMode { get; set; }

        /// <summary>
        /// Compares ids with the Id -1 sentinel from GetEmptyMode. A null CurrentMode gives a null
        /// id, which is unequal to -1, so this also reports true.
        /// </summary>
        public bool IsModeOn => CurrentMode?.Id != GetEmptyMode().Id;

        public ColorAndDisplayProfile ColorAndDisplayProfile { get; set; }

        /// <summary>
        /// Starts true. IsPlatformSupported clears it on unsupported platforms, and
        /// BuildAvailableModes clears it when a display lists MODE.OFF among its capabilities.
        /// Nothing shown sets it back to true.
        /// </summary>
        public bool IsAdvanceMode { get; private set; } = true;

        /// <summary>
        /// CheckIfInternalPanel recomputes this value. GetStoredDefaultMode and GetFallBackMode use
        /// it to choose between internal-panel and external-monitor modes.
        /// </summary>
        public bool IsInternalPanel { get; set; } = true;

        public Action UpdateDisplaysCallBack { get; set; }

        public Action WindowsBrightnessChanged { get; set; }

        public Action ReEnumerateCallBack { get; set; }

        public Action<ColorPluginHDRStickyBanner> UpdateHdrAlertCallBack { get; set; }
        public Action<bool> ProgressBarCallBack { get; set; }
        /// <summary>
        /// Last known mode for each display index, written by BuildAvailableModes and
        /// GetStoredDefaultMode.
        /// </summary>
        public Dictionary<int, ColorProfileMode> DisplayIndex_CurrentMode { get; set; } = new Dictionary<int, ColorProfileMode>();

        #endregion Accessors

        #region Constructor

        /// <summary>
        /// Loads the stored profile before anything else, so that the selected display can start as
        /// the stored CurrentDisplay, or as index 1 when no profile could be read.
        /// </summary>
        public ColorProfileService(ILog log)
        {
            _log = log;
            LoadColorAndDisplayProfile();
            CurrentSelectedDisplay.Id = ColorAndDisplayProfile?.CurrentDisplay ?? 1;
        }

        /// <summary>
        /// Reads the profile file through FileAccessSynchronizer and deserializes it into the
        /// property. If the file is missing or reading fails, the property keeps its earlier value,
        /// and a new empty profile is returned without being stored, so the constructor's null
        /// check still sees null.
        /// </summary>
        public ColorAndDisplayProfile LoadColorAndDisplayProfile()
        {
            try
            {
                if (File.Exists(ApplicationColorService.COLOR_PROFILE_FILE))
                {
                    _log.Info($"ColorProfileService:LoadColorAndDisplayProfile: Reading the color profile.");
                    var fileAccessSynchronizer = new FileAccessSynchronizer(_log);
                    var jsonData = fileAccessSynchronizer.ReadFile(ApplicationColorService.COLOR_PROFILE_FILE);
                    ColorAndDisplayProfile = JsonSerializer.Deserialize<ColorAndDisplayProfile>(jsonData) ?? new ColorAndDisplayProfile();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"ColorProfileService:LoadColorAndDisplayProfile:Exception occurred.");
            }
            return ColorAndDisplayProfile ?? new ColorAndDisplayProfile();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Checks the platform first and caches false without touching displays when it fails.
        /// Otherwise it runs full mode discovery, including event registration, and caches whether
        /// any display produced a mode list.
        /// </summary>
        public async Task<bool> IsColorProfileSupported()
        {
            if (!_isColorProfileSupported.HasValue)
            {
                _isColorProfileSupported = IsPlatformSupported();

                if (!_isColorProfileSupported.Value)
                    return _isColorProfileSupported.Value;

                var value = await GetColorModesAsync();
                _isColorProfileSupported = value;
            }

            return _isColorProfileSupported.Value;
        }

        /// <summary>
        /// Applies the stored default mode only when no mode is set yet, or when the current mode
        /// is the built-in default for the panel type. Since &amp;&amp; binds tighter than ||, the
        /// condition reads as (advanced, internal, VIBRANT) or (advanced, external, one of the
        /// three external modes). A null DefaultMode or DefaultMode name makes the Enum.IsDefined
        /// checks throw, and the catch below logs it.
        /// </summary>
        public void GetStoredDefaultMode()
        {
            try
            {
                if (
                    CurrentMode == null || (
                    IsAdvanceMode && IsInternalPanel && CurrentMode.Name == "VIBRANT" ||
                    IsAdvanceMode && !IsInternalPanel && (CurrentMode.Name == "EXTERNALMONITOR_STANDARD" || CurrentMode.Name == "EXTERNALMONITOR_NATIVE" || CurrentMode.Name == "EXTERNALMONITOR_HDR10")))
                {
                    // The stored default belongs to one device, so it is used only when the
                    // selected display's name matches the stored device name.
                    if (ColorAndDisplayProfile != null && CurrentSelectedDisplay.Name == ColorAndDisplayProfile.CurrentDisplayDeviceName)
                    {
                        // On the HDR_DISPLAY model, the stored mode is kept out when its name
                        // appears in the unsupported-mode enum for the current HDR state. For
                        // example, a name listed in HDRON_UnsupportedModes is rejected while HDR
                        // is on and CurrentMode keeps its value.
                        if (IsUP3221Q_Display())
                        {
                            if (IsHDRON(CurrentSelectedDisplay.Id))
                            {
                                if (!Enum.IsDefined(typeof(HDRON_UnsupportedModes), ColorAndDisplayProfile.DefaultMode.Name))
                                {
                                    CurrentMode = ColorAndDisplayProfile.DefaultMode;
                                }
                            }
                            else
                            {
                                if (!Enum.IsDefined(typeof(HDROFF_UnsupportedModes), ColorAndDisplayProfile.DefaultMode.Name))
                                {
                                    CurrentMode = ColorAndDisplayProfile.DefaultMode;
                                }
                            }
                        }
                        else
                        {
                            if (IsAdvanceMode)
                            {
                                // An advanced internal panel refuses stored external-monitor
                                // modes. For example, with a stored EXTERNALMONITOR_STANDARD and
                                // CurrentMode VIBRANT, CurrentMode stays VIBRANT. An external
                                // panel takes any stored mode.
                                if (!IsInternalPanel || !Enum.IsDefined(typeof(EXTERNALPANELMODE), ColorAndDisplayProfile.DefaultMode.Name))
                                    CurrentMode = ColorAndDisplayProfile.DefaultMode;
                            }
                            else
                            {
                                CurrentMode = ColorAndDisplayProfile.DefaultMode;
                            }
                        }
                    }

                    // Add or Update currentMode for current display
                    if (!DisplayIndex_CurrentMode.ContainsKey(CurrentSelectedDisplay.Id))
                    {
                        DisplayIndex_CurrentMode.Add(CurrentSelectedDisplay.Id, CurrentMode);
                    }
                    else
                    {
                        DisplayIndex_CurrentMode[CurrentSelectedDisplay.Id] = CurrentMode;
                    }

                    // When CurrentMode is still null or has no name, the fallback mode replaces it
                    // both in CurrentMode and in the per-display map written just above.
                    if (CurrentMode == null || CurrentMode.Name == null)
                    {
                        CurrentMode = GetFallBackMode();
                        DisplayIndex_CurrentMode[CurrentSelectedDisplay.Id] = CurrentMode;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error in GetStoredDefaultMode.");
            }
        }

        /// <summary>
        /// Builds a new selected mode with no features. Advanced internal panels get id 0 named
        /// VIBRANT, advanced external panels get the model-dependent external mode, and
        /// non-advanced platforms get id 11 named after MODE.MOVIE.
        /// </summary>
        public ColorProfileMode GetFallBackMode()
        {
            var mode = new ColorProfileMode { Features = new List<ColorProfileFeature>(), Selected = true };

            if (IsAdvanceMode)
            {
                if (IsInternalPanel)
                {
                    mode.Id = 0;
                    mode.Name = Enum.GetName(typeof(INTERNALPANELMODE), INTERNALPANELMODE.VIBRANT);
                }
                else
                {
                    var fixedColorMode = GetDefaultModeForExternalDisplay();
                    mode.Id = (int)fixedColorMode;
                    mode.Name = Enum.GetName(typeof(EXTERNALPANELMODE), fixedColorMode);
                }
            }
            else
            {
                mode.Id = 11;
                mode.Name = Enum.GetName(typeof(MODE), MODE.MOVIE);
            }
            return mode;
        }

        /// <summary>
        /// Only a native result of exactly 1 counts as supported. A negative answer also switches
        /// off advanced mode for the rest of the instance's life.
        /// </summary>
        public bool IsPlatformSupported()
        {
            if (_isPlatformSupported.HasValue)
                return _isPlatformSupported.Value;

            _isPlatformSupported = ColorProfileWin32.IsPlatformSupported() == 1;

            if (!_isPlatformSupported.Value)
            {
                _log.Info($"****** ColorProfileService: IsPlatformSupported: {_isPlatformSupported.Value} -- This platform won't support basic/advanced color profiles.");
                IsAdvanceMode = false;
            }

            return _isPlatformSupported.Value;
        }
        /// <summary>
        /// Copies the stored mode lists into a new dictionary, replacing the discovered cache. Each
        /// part is applied only when a profile is loaded.
        /// </summary>
        public void LoadDisplayList()
        {
            if (ColorAndDisplayProfile?.DisplayIdWithModes != null)
            {
                _modeWithDisplayList = ColorAndDisplayProfile.DisplayIdWithModes.ToDictionary(m => m.Key, m => m.Value);
            }

            if (ColorAndDisplayProfile?.TotalDisplayCount != null)
            {
                _displayCount = ColorAndDisplayProfile.TotalDisplayCount;
            }
        }

        /// <summary>
        /// Native events arrive through the delegate stored in _dpccEventHandler.
        /// GetColorModesAsync calls this once the native status is READY.
        /// </summary>
        public void RegisterDPCCEvent()
        {
            _dpccEventHandler = DPCCEventTriggered;
            SetEventHandler(_dpccEventHandler); //if there is any event, it will get handled in "DPCCEventTriggered"
        }

        /// <summary>
        /// Event 256 relays a display change to UpdateDisplaysCallBack, event 258 only logs the new
        /// native status, a brightness event copies the display's brightness into CurrentMode, and
        /// a mode event is only logged. Other codes are ignored.
        /// </summary>
        public void DPCCEventTriggered(int evt)
        {
            try
            {
                switch (evt)
                {
                    case 256:
                        {
                            _log.Info("*******Event: display changed****************");
                            UpdateDisplaysCallBack?.Invoke();
                            break;
                        }
                    case 258:
                        {
                            _log.Debug("*******Event: status changed****************");
                            var status = GetDPCCStatus();
                            _log.Debug("New DPCC status: " + Enum.GetName(typeof(DPCCStatus), status));
                            break;
                        }
                    case (int)VCP.BRIGHTNESS:
                        {
                            _log.Debug("*******Event: Brightness changed****************");
                            var vcpMin = 0;
                            var vcpMax = 0;
                            var vcpValue = 0;
                            bool isValueReturned = GetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.BRIGHTNESS, ref vcpMin, ref vcpMax, ref vcpValue);
                            // The non-short-circuit & evaluates both sides, and the feature is
                            // updated only when a handler is set and the read succeeded. The read
                            // is taken before this test whether or not a handler exists.
                            if (null != WindowsBrightnessChanged & isValueReturned)
                            {
                                CurrentMode.Features
                                    .FirstOrDefault(feature => feature.VCPName.ToUpper() == "BRIGHTNESS").CurrentValue
                                    = vcpValue;

                                WindowsBrightnessChanged?.Invoke();
                            }
                            break;
                        }
                    case (int)VCP.MODE:
                        {
                            _log.Debug("*******Event: mode changed****************");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _log.Error(ex, "Error in DPCCEventTriggered.");
                // Clearing _started before Stop makes the next Start call start the native layer
                // again after a failed event.
                _started = false;
                Stop();
            }
        }

        public bool CheckIfInternalPanel(int displayIndex)
        {
            // Drops the cached modes of this display only, then rebuilds them. If the build added
            // nothing for displayIndex, which happens when caps or the current mode cannot be read,
            // the display is treated as not internal.
            _modeWithDisplayList.Remove(displayIndex);
            IsInternalPanel = false; //reset on new call
            BuildAvailableModes(displayIndex);
            if (!_modeWithDisplayList.TryGetValue(displayIndex, out var displayModes))
                return IsInternalPanel;
            // A single mode whose name is not an EXTERNALPANELMODE name marks the panel as
            // internal. For example, {EXTERNALMONITOR_STANDARD, EXTERNALMONITOR_NATIVE} stays
            // external, while adding VIBRANT makes it internal. Modes with null names are skipped,
            // and the rebuild also replaces CurrentMode.
            foreach (var mode in displayModes)
            {
                if (mode.Name != null && !Enum.IsDefined(typeof(EXTERNALPANELMODE), mode.Name))
                {
                    IsInternalPanel = true;
                    return IsInternalPanel;
                }
            }

            return IsInternalPanel;
        }

        /// <summary>
        /// Starts the native layer and checks the status once per second. If the status reaches
        /// STOPPED before READY, the result is an empty list. At READY it reads every supported
        /// display name and keeps the displays that have modes, building their mode caches along
        /// the way.
        /// </summary>
        public IEnumerable<ConnectedDisplay> GetConnectedDisplayNamesList()
        {
            _displayNamesList.Clear();
            Start();
            DPCCStatus status;
            while ((status = GetDPCCStatus()) != DPCCStatus.STOPPED)
            {
                if (status == DPCCStatus.READY)
                {
                    var displays = new MonitorInfo();
                    _displayCount = GetSupportedDisplays(ref displays);

                    _displayNamesList.Clear();
                    for (var i = 0; i < _displayCount; i++)
                    {
                        // Names arrive as UTF-8 byte arrays padded with NUL characters, which are
                        // stripped. The text before the first '-' is the display id, for example
                        // "2|3-Monitor" gives "2|3".
                        var monitorName = Encoding.UTF8.GetString(displays.MonitorNameList[i].Name).Replace("\0", "");
                        var displayId = monitorName.Split('-')[0];

                        var item = CreateConnectedDisplay(displayId, monitorName);

                        AddDuplicateMonitorIds(item, displayId);

                        // AreModesAvailable also rebuilds this display's mode cache, so the
                        // listing refreshes Modes as a side effect. Contains compares using
                        // ConnectedDisplay's own Equals.
                        if (AreModesAvailable(item.Id) && !_displayNamesList.Contains(item))
                        {
                            _displayNamesList.Add(item);
                        }
                    }

                    _log.Info(
                        $"GetConnectedDisplayNamesList => Count: {_displayCount}, {string.Join("; ", _displayNamesList.Select(d => d.Id + ": " + d.Name))}");

                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            return _displayNamesList;
        }

        /// <summary>
        /// The native call returns 1 when HDR is on, and any other value, including errors, counts
        /// as off.
        /// </summary>
        public bool IsHDRON(int displayIndex)
        {
            return 1 == GetHDRStatusEx(displayIndex);
        }

        /// <summary>
        /// Clears the cache, then on a thread-pool thread starts the native layer and checks the
        /// status repeatedly, without pausing, until READY or STOPPED. At READY it optionally
        /// registers for events and builds modes for display indexes 1 through the count. It
        /// returns true when at least one index got an entry, even an empty list.
        /// </summary>
        public async Task<bool> GetColorModesAsync(bool registerEvent = true)
        {
            _modeWithDisplayList.Clear();

            await Task.Run(() =>
{
    Start();

    while (GetDPCCStatus() != DPCCStatus.STOPPED)
    {
        if (GetDPCCStatus() == DPCCStatus.READY)
        {
            if (registerEvent)
            {
                RegisterDPCCEvent();
            }

            var displays = new MonitorInfo();
            _displayCount = GetSupportedDisplays(ref displays);
            // With no supported displays, the loop ends and the cache stays empty, so the method
            // returns false.
            if (_displayCount <= 0) break;

            for (var i = 1; i <= _displayCount; i++) BuildAvailableModes(i);//making builidAvailableModes compatible with display index update from 0 to 1
            return; // We are done here.

        }
    }
});
            return _modeWithDisplayList.Any();
        }

        /// <summary>
        /// Writes the raw value to the selected display and does not check the native result.
        /// </summary>
        public void SaveVCPValue(VCP vcp, int value)
        {
            Start();
            SetVCPValue(CurrentSelectedDisplay.Id, (int)vcp, value);
        }

        /// <summary>
        /// Resets the selected display's VCP values, then reads the features again so that the
        /// returned current and default values show the reset state.
        /// </summary>
        public IEnumerable<ColorProfileFeature> ResetMode()
        {
            Start();
            Reset(CurrentSelectedDisplay.Id);
            return GetFeaturesByMode(CurrentSelectedDisplay.Id);
        }

        /// <summary>
        /// Returns the mode read again after a successful native reset. On failure it returns the
        /// Id -1 empty mode, which callers can test through IsModeOn.
        /// </summary>
        public ColorProfileMode ResetAllModes()
        {
            Start();
            if (ResetAll(CurrentSelectedDisplay.Id))
            {
                if (IsUP3221Q_Display() && IsHDRON(CurrentSelectedDisplay.Id) || IsUP2720Q_Display())// delay of > 1.5s is needed 
                {
                    System.Threading.Thread.Sleep(2000);
                }

                return GetCurrentMode();
            }

            return GetEmptyMode();
        }

        /// <summary>
        /// Reads the MODE VCP, whose third output holds the active mode id. A failed read or
        /// MODE.OFF gives the empty mode, and an id not defined in MODE gets a null name.
        /// </summary>
        public ColorProfileMode GetCurrentMode(bool retrieveFeatures = true)
        {
            Start();
            var currentValue = 0;
            var maxValue = 0;
            var modeId = 0;

            if (GetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.MODE, ref currentValue, ref maxValue, ref modeId) && modeId != (int)MODE.OFF)
            {
                var item = new ColorProfileMode { Id = modeId, Name = Enum.GetName(typeof(MODE), modeId), Selected = true };
                if (retrieveFeatures)
                {
                    item.Features = GetFeaturesByMode(CurrentSelectedDisplay.Id);
                }
                _log.Info($"ColorprofileService:GetCurrentMode ModeId:{item.Id}, ModeName: {item.Name}");
                return item;
            }

            return GetEmptyMode();
        }
        /// <summary>
        /// Creates a new sentinel each call, so callers must compare Id values (-1), not
        /// references.
        /// </summary>
        private ColorProfileMode GetEmptyMode() => new ColorProfileMode { Id = -1, Features = new List<ColorProfileFeature>() };

        /// <summary>
        /// Writes the mode only if the cached list for the selected display contains the id, then
        /// waits 500 ms for external-panel ids or 100 ms otherwise. A mode with fresh features
        /// comes back only when fetchModeFeatures is true and the write succeeded. Every other
        /// path, including fetchModeFeatures false, returns the empty mode.
        /// </summary>
        public ColorProfileMode SetColorMode(int modeId, bool fetchModeFeatures = true)
        {
            _log.Info($"ColorProfileService SetColorMode: CurrentSelectedDisplay.Id: {CurrentSelectedDisplay.Id}, ModeId: {modeId}");
            Start();
            try
            {
                if (IsModeInSelectedDisplay(CurrentSelectedDisplay.Id, modeId))
                {
                    var result = SetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.MODE, modeId);
                    if (Enum.IsDefined(typeof(EXTERNALPANELMODE), modeId))
                        System.Threading.Thread.Sleep(500);
                    else
                        System.Threading.Thread.Sleep(100);

                    if (fetchModeFeatures)
                    {
                        if (result)
                        {
                            // On the HDR_DISPLAY, UP3218K and UP3216Q models, the mode is read
                            // back once and logged before the features are read.
                            if (IsSpecialDisplay())
                            {

                                _log.Info("ColorProfileService SetColorMode: UP3221Q or UP3218K or UP3216Q display");
                                CallCurrentMode();
                            }

                            var item = new ColorProfileMode();
                            item.Id = modeId;
                            item.Name = Enum.GetName(typeof(MODE), modeId);
                            item.Selected = true;
                            item.Features = GetFeaturesByMode(CurrentSelectedDisplay.Id);
                            _log.Info($"ColorProfileService SetColorMode: ModeId:{item.Id}, ModeName: {item.Name}");
                            return item;
                        }
                        else
                            _log.Error("Fail to SetColorMode: " + modeId);
                    }
                }
                else
                    _log.Info("ColorProfileService SetColorMode: SetColorMode :IsModeInSelectedDisplay false");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Fail to SetColorMode: " + modeId);
            }


            return GetEmptyMode();
        }

        /// <summary>
        /// Reads the MODE VCP of the selected display only to log it. The value is not returned or
        /// stored.
        /// </summary>
        private void CallCurrentMode()
        {
            var currentValue = 0;
            var maxValue = 0;
            var modeId = 0;

            GetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.MODE, ref currentValue, ref maxValue, ref modeId);
            _log.Info("ColorProfileService CallCurrentMode: ModeId: " + modeId);
        }
        /// <summary>
        /// Finds the selected display's entry in _displayNamesList and checks whether its name
        /// contains displayType. It returns false when the list is empty or has no entry with that
        /// id.
        /// </summary>
        private bool IsDisplayType(string displayType)
        {
            if (_displayNamesList == null || !_displayNamesList.Any())
                return false;

            var hdrDisplay = _displayNamesList.FirstOrDefault(display => display.Id == CurrentSelectedDisplay.Id);
            return hdrDisplay?.Name.Contains(displayType) ?? false;
        }

        public bool IsUP3221Q_Display()
        {
            return IsDisplayType(HDR_DISPLAY);
        }

        private bool IsUP3218K_Display()
        {
            return IsDisplayType(UP3218K_DISPLAY);
        }
        private bool IsUP3216Q_Display()
        {
            return IsDisplayType(UP3216Q_DISPLAY);
        }

        private bool IsUP2720Q_Display()
        {
            return IsDisplayType(UP2720Q_DISPLAY);
        }
        /// <summary>
        /// Differs from IsNativeDisplay: this set adds UP3218K and UP3216Q and leaves out UP2720Q.
        /// </summary>
        private bool IsSpecialDisplay()
        {
            return IsUP3221Q_Display() || IsUP3218K_Display() || IsUP3216Q_Display();
        }
        /// <summary>
        /// On the HDR_DISPLAY model with HDR on, no native call is made and the current mode comes
        /// back unchanged. Otherwise a successful native off returns GetCurrentMode, which gives
        /// the empty mode once the display reports MODE.OFF.
        /// </summary>
        public ColorProfileMode SetModeOFF()
        {
            Start();
            _log.Info("ColorProfileService SetModeOFF ");
            if (IsUP3221Q_Display())
            {
                if (IsHDRON(CurrentSelectedDisplay.Id)) //If HDR is ON, then Clean-Mode (UUE CBM) is no-op.
                {
                    return GetCurrentMode();
                }
            }

            if (SetModeOff(CurrentSelectedDisplay.Id))
            {
                return GetCurrentMode();
            }

            return GetEmptyMode();
        }

        /// <summary>
        /// Clears _started so that any later Start restarts the layer, then calls the native Stop
        /// twice with a 500 ms pause between the calls.
        /// </summary>
        public void Dispose()
        {
            _started = false;
            _log.Info("Dispose ColorProfileService");
            Stop();
            System.Threading.Thread.Sleep(500);
            Stop();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Does nothing on unsupported platforms. The profile folder must be set before the native
        /// layer starts, and both happen only while _started is false.
        /// </summary>
        private void Start()
        {
            if (!IsPlatformSupported())
                return; // Basic and advanced color profiles are not supported on this system.

            if (!_started)
            {
                if (string.IsNullOrWhiteSpace(_profileFolder))
                {
                    SetProfileFolder();
                }

                ColorProfileWin32.Start();
                _log.Info("ColorProfileWin32.Start() called");
                _started = true;
            }
        }

        /// <summary>
        /// Points the native layer at the Assets folder beside this assembly. The path is copied
        /// into unmanaged UTF-16 memory, passed with its character count and freed right after the
        /// call. The folder is recorded even when the returned status signals failure, so it is not
        /// set again.
        /// </summary>
        private void SetProfileFolder()
        {
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Assets";
            var pathPtr = Marshal.StringToHGlobalUni(directory);
            var status = ColorProfileWin32.SetProfileFolder(pathPtr, directory.Length);
            Marshal.FreeHGlobal(pathPtr);
            _profileFolder = directory;
            _log.Debug($"SetProfileFolder: status {status} - path {directory}");
        }

        /// <summary>
        /// Selects the display and asks for its MODE capabilities in a buffer of 20 ints. capacity
        /// goes in as the buffer size and comes back as the number of ids written. When the call
        /// fails or reports zero ids, or the current mode cannot be read, this display's cache
        /// entry is left as it was.
        /// </summary>
        private void BuildAvailableModes(int displayIndex)
        {
            Start();
            SelectDisplay(displayIndex);

            // Allocate memory for capacity and call GetVCPCaps
            var capacity = 20;
            var modesPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * capacity);
            if (!ColorProfileWin32.GetVCPCaps(displayIndex, (int)VCP.MODE, modesPointer, ref capacity) || capacity == 0)
            {
                Marshal.FreeHGlobal(modesPointer);
                return;
            }

            var modes = new int[capacity];
            Marshal.Copy(modesPointer, modes, 0, capacity);
            Marshal.FreeHGlobal(modesPointer);

            var currentValue = 0;
            var maxValue = 0;
            var modeId = 0;

            if (ColorProfileWin32.GetVCPValue(displayIndex, (int)VCP.MODE, ref currentValue, ref maxValue, ref modeId))
            {
                var displayModes = new List<ColorProfileMode>();
                // Distinct drops repeated ids. For example, capabilities {3, 3, 5} with current
                // mode 5 give two modes, and 5 is selected, gets its features and becomes
                // CurrentMode. Building several displays leaves CurrentMode as the last display's
                // selected mode.
                foreach (var id in modes.Distinct())
                {
                    // unactivated is mode 10 we should exclude it
                    if (id != (int)MODE.OFF)
                    {
                        var mode = new ColorProfileMode
                        {
                            Id = id,
                            Name = Enum.GetName(typeof(MODE), id),
                            Features = new List<ColorProfileFeature>(),
                            Selected = modeId != (int)MODE.OFF && id == modeId
                        };

                        if (mode.Selected)
                        {
                            mode.Features = GetFeaturesByMode(displayIndex);
                            CurrentMode = mode;
                            if (!DisplayIndex_CurrentMode.ContainsKey(displayIndex))
                            {
                                DisplayIndex_CurrentMode.Add(displayIndex, mode);
                            }
                            else
                            {
                                DisplayIndex_CurrentMode[displayIndex] = mode;
                            }
                        }
                        displayModes.Add(mode);
                    }
                    else
                        IsAdvanceMode = false;
                }

                _modeWithDisplayList[displayIndex] = displayModes;
            }
        }

        /// <summary>
        /// Trims the cached list of the selected display in place. Ids in HDRON_UnsupportedModes
        /// are removed while HDR is on, and ids in HDROFF_UnsupportedModes while it is off. The
        /// selected display must already have an entry in Modes, and displays that are not the
        /// HDR_DISPLAY model are left untouched.
        /// </summary>
        public void DetectHDRDisplay()
        {
            Start();

            //detect HDR
            if (IsUP3221Q_Display())
            {
                _log.Info("HDR Display detected");

                if (IsHDRON(CurrentSelectedDisplay.Id)) //HDR is ON
                {
                    _log.Info("USE HDR is ON:");
                    // remove unsupported modes

                    _log.Debug(" HDR ON - UnSupported modes:");
                    foreach (int modeId in Enum.GetValues(typeof(HDRON_UnsupportedModes)))
                    {
                        var itemToRemove = Modes[CurrentSelectedDisplay.Id].FirstOrDefault(mode => mode.Id == modeId);
                        if (itemToRemove != null && Modes[CurrentSelectedDisplay.Id].Contains(itemToRemove))
                        {
                            _log.Info("Name: " + itemToRemove.Name.ToString() + " , Id: " + itemToRemove.Id);
                            Modes[CurrentSelectedDisplay.Id].Remove(itemToRemove);
                        }
                    }

                    _log.Debug("HDR ON - Supported modes:");
                    Modes[CurrentSelectedDisplay.Id].ToList().ForEach(m => _log.Info("Name: " + m.Name.ToString() + " , Id: " + m.Id));
                }
                else //HDR is Off
                {
                    _log.Debug("HDR OFF - UnSupported modes:");
                    foreach (int modeId in Enum.GetValues(typeof(HDROFF_UnsupportedModes)))
                    {
                        var itemToRemove = Modes[CurrentSelectedDisplay.Id].FirstOrDefault(mode => mode.Id == modeId);
                        if (itemToRemove != null && Modes[CurrentSelectedDisplay.Id].Contains(itemToRemove))
                        {
                            _log.Info("Name: " + itemToRemove.Name.ToString() + " , Id: " + itemToRemove.Id);
                            Modes[CurrentSelectedDisplay.Id].Remove(itemToRemove);
                        }
                    }

                    _log.Info("HDR OFF - Supported modes:");
                    Modes[CurrentSelectedDisplay.Id].ToList().ForEach(m => _log.Debug("Name: " + m.Name.ToString() + " , Id: " + m.Id.ToString()));
                }
            }
        }
        /// <summary>
        /// Checks the MODE capabilities without building anything first. With none, the display's
        /// cache entry is dropped. Otherwise the modes are rebuilt, and the answer is whether an
        /// entry exists afterwards.
        /// </summary>
        private bool AreModesAvailable(int displayIndex)
        {
            var capacity = 20;
            var modesPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * capacity);
            var hasModes = ColorProfileWin32.GetVCPCaps(displayIndex, (int)VCP.MODE, modesPointer, ref capacity);
            Marshal.FreeHGlobal(modesPointer);

            if (!hasModes || capacity == 0)
            {
                _modeWithDisplayList.Remove(displayIndex);
            }
            else
            {
                BuildAvailableModes(displayIndex);
            }
            return Modes.ContainsKey(displayIndex);
        }

        /// <summary>
        /// Turns the display's feature bitmask into VCP codes and reads each one. VCPs that cannot
        /// be read are left out. DefaultValue is set to the value read now, not to a factory value.
        /// </summary>
        public IEnumerable<ColorProfileFeature> GetFeaturesByMode(int displayIndex)
        {
            Start();
            var colorModeFeatures = new List<ColorProfileFeature>();

            var features = GetFeatures(displayIndex);
            var availableVCPs = GetAvailableVCPs(features);
            _ = new CultureInfo("en-US", true).TextInfo;

            foreach (var vcp in availableVCPs)
            {
                var min = 0;
                var max = 0;
                var value = 0;
                string uiValue = "";
                var isValueRead = GetVCPValue(displayIndex, (int)vcp, ref min, ref max, ref value);

                if (vcp.ToString().Equals(BlackLevel_Feature))
                {
                    uiValue = BlackLevel_UIValue.ToString();
                }
                else if (vcp.ToString().Equals(WhitePoint_Feature))
                {
                    uiValue = WhitePoint_UIValue.ToString();
                }
                else if (vcp.ToString().Equals(RED_GAIN_Feature))
                {
                    uiValue = RED_GAIN_UIValue.ToString();
                }
                else if (vcp.ToString().Equals(GREEN_GAIN_Feature))
                {
                    uiValue = GREEN_GAIN_UIValue.ToString();
                }
                else if (vcp.ToString().Equals(BLUE_GAIN_Feature))
                {
                    uiValue = BLUE_GAIN_UIValue.ToString();
                }
                else
                {
                    // Features without a mapped label use their lower-cased enum name, and the
                    // first letter is capitalized below, for example SATURATION becomes
                    // "Saturation". Mapped labels such as "Black Level" come out unchanged.
                    uiValue = vcp.ToString().ToLower();
                }


                if (isValueRead)
                {
                    colorModeFeatures.Add(new ColorProfileFeature
                    {
                        VCPId = (int)vcp,
                        VCPName = $"{char.ToUpper(uiValue[0])}{uiValue.Substring(1)}",
                        Min = min,
                        Max = max,
                        CurrentValue = value,
                        DefaultValue = value
                    });
                }
            }

            return colorModeFeatures;
        }

        /// <summary>
        /// Walks every FEATURE value in enum order and keeps the ones whose bits are all set in the
        /// mask. RGB expands to the three gain VCPs, and FEATURE values with no VCP (modes,
        /// schedule, HDR, calibration, LUT) are skipped.
        /// </summary>
        private IEnumerable<VCP> GetAvailableVCPs(uint features)
        {
            var availableVCPs = new List<VCP>();

            foreach (ColorProfileWin32.FEATURE feature in Enum.GetValues(typeof(ColorProfileWin32.FEATURE)))
            {
                if ((features & (uint)feature) == (uint)feature)
                {
                    switch (feature)
                    {
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.MODES:
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.LBL_SCHEDULE:
                            continue;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.HDR:
                            continue;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.CALIBRATION:
                            continue;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.GAMMA:
                            availableVCPs.Add(ColorProfileWin32.VCP.GAMMA);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.WHITEPOINT:
                            availableVCPs.Add(ColorProfileWin32.VCP.WHITE_POINT);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.BRIGHTNESS:
                            availableVCPs.Add(ColorProfileWin32.VCP.BRIGHTNESS);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.CONTRAST:
                            availableVCPs.Add(ColorProfileWin32.VCP.CONTRAST);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.RGB:
                            availableVCPs.Add(ColorProfileWin32.VCP.RED_GAIN);
                            availableVCPs.Add(ColorProfileWin32.VCP.GREEN_GAIN);
                            availableVCPs.Add(ColorProfileWin32.VCP.BLUE_GAIN);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.SATURATION:
                            availableVCPs.Add(ColorProfileWin32.VCP.SATURATION);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.BLACK_LEVEL:
                            availableVCPs.Add(ColorProfileWin32.VCP.BLACK_LEVEL);
                            break;
                        case global::Torritix.UUE.VideoPlugin.Core.ColorProfileWin32.FEATURE.LUT_CLIENT:
                            continue;
                    }
                }
            }

            return availableVCPs;
        }
        private bool IsNativeDisplay()
        {
            return IsUP2720Q_Display() || IsUP3221Q_Display();
        }
        /// <summary>
        /// UP2720Q and HDR_DISPLAY models default to the native external mode, and every other
        /// display defaults to the standard external mode.
        /// </summary>
        public EXTERNALPANELMODE GetDefaultModeForExternalDisplay()
        {
            return IsNativeDisplay() ? EXTERNALPANELMODE.EXTERNALMONITOR_NATIVE : EXTERNALPANELMODE.EXTERNALMONITOR_STANDARD;
        }

        public void SelectDisplay(int displayIndex)
        {
            ColorProfileWin32.SelectDisplay(displayIndex);
        }

        /// <summary>
        /// Every check reads only the cached mode lists and the cached display count, so a mode
        /// missing from the cache is refused without asking the display.
        /// </summary>
        private bool IsModeInSelectedDisplay(int displayIndex, int modeId)
        {
            // Validate displayIndex
            if (displayIndex > TotalDisplayCount)
            {
                _log.Info($"ColorProfileService IsModeInSelectedDisplay: Invalid displayIndex: {displayIndex}, TotalDisplayCount: {TotalDisplayCount}");
                return false;
            }

            // Check if _modeWithDisplayList is valid
            if (_modeWithDisplayList.Count == 0)
            {
                _log.Info("ColorProfileService IsModeInSelectedDisplay: _modeWithDisplayList is empty");
                return false;
            }

            // Try to get the modeList for the given displayIndex
            if (!_modeWithDisplayList.TryGetValue(displayIndex, out var modeList))
            {
                _log.Info($"ColorProfileService IsModeInSelectedDisplay: no modeList found for displayIndex: {displayIndex}");
                return false;
            }

            // Check if the modeList is valid and contains modes
            if (modeList == null || modeList.Count == 0)
            {
                _log.Info($"ColorProfileService IsModeInSelectedDisplay: modeList is empty for displayIndex: {displayIndex}");
                return false;
            }

            // Check if the modeList contains the modeId
            bool contains = modeList.Any(x => x.Id == modeId);
            _log.Info($"ColorProfileService IsModeInSelectedDisplay: displayIndex: {displayIndex}, modeId: {modeId}, result: {contains}");

            return contains;
        }

        /// <summary>
        /// Reads the selected display's brightness and writes the same value back, which pushes the
        /// current level through the native layer again.
        /// </summary>
        public void SyncOSBrightnessWithApp()
        {
            _log.Info("ColorProfileService SyncOSBrightnessWithApp");
            var currentvalue = 0;
            var maxValue = 0;
            var brightness = 0;

            if (ColorProfileWin32.GetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.BRIGHTNESS, ref currentvalue, ref maxValue, ref brightness))
            {
                ColorProfileWin32.SetVCPValue(CurrentSelectedDisplay.Id, (int)VCP.BRIGHTNESS, brightness);
            }
        }

        /// <summary>
        /// The native re-enumeration runs before ReEnumerateCallBack is raised, so listeners see
        /// the refreshed state.
        /// </summary>
        public void ReEnumerate()
        {
            _log.Info("ColorProfileService: ReEnumerate");
            ColorProfileWin32.ReEnumerate();
            ReEnumerateCallBack?.Invoke();
        }

        /// <summary>
        /// Only the part before the first '|' becomes the id, so "2|3" gives Id 2. Convert.ToInt32
        /// throws on a non-numeric id, and that exception reaches the caller.
        /// </summary>
        private ConnectedDisplay CreateConnectedDisplay(string displayId, string displayName)
        {
            var values = displayId.Contains("|") ? displayId.Split('|') : new[] { displayId };
            return new ConnectedDisplay
            {
                Id = Convert.ToInt32(values[0]),
                Name = displayName
            };
        }

        /// <summary>
        /// Counts runs of digits in the id text. For example, "2|3" has two runs and is marked
        /// duplicated, while "12" has one run and is not.
        /// </summary>
        private void AddDuplicateMonitorIds(ConnectedDisplay item, string displayId)
        {
            const string pattern = "\\d+";
            var matches = Regex.Matches(displayId, pattern);
            item.IsDeviceDuplicated = matches.Count > 1;
        }
        #endregion Private Methods
    }
}
