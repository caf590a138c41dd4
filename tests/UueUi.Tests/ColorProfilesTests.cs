using System.Collections.ObjectModel;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.ColorProfiles.ViewModels;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using static Torritix.UUE.VideoPlugin.Core.ColorProfileWin32;

namespace UueUi.Tests;

public class ColorProfilesTests
{
    /// <summary>Basic-mode colour service on an unsupported platform: applying a mode hands it back as selected.</summary>
    private sealed class ColorService : IColorProfileService
    {
        public ConnectedDisplay CurrentSelectedDisplay { get; set; }
        public int TotalDisplayCount => 1;
        public IDictionary<int, IList<ColorProfileMode>> Modes => null;
        public bool IsInternalPanel { get; set; }
        public bool IsAdvanceMode => false;
        public ColorProfileMode CurrentMode { get; set; }
        public bool IsModeOn => true;
        public ColorAndDisplayProfile ColorAndDisplayProfile { get; set; }
        public Dictionary<int, ColorProfileMode> DisplayIndex_CurrentMode { get; set; } = new();
        public Action UpdateDisplaysCallBack { get; set; }
        public Action<ColorPluginHDRStickyBanner> UpdateHdrAlertCallBack { get; set; }
        public Action<bool> ProgressBarCallBack { get; set; }
        public Action WindowsBrightnessChanged { get; set; }
        public Action ReEnumerateCallBack { get; set; }
        public ColorProfileMode SetColorMode(int mode, bool fetchModeFeatures = true) => new() { Id = mode, Name = ((MODE)mode).ToString(), Selected = true };
        public bool IsPlatformSupported() => false;
        public IEnumerable<ConnectedDisplay> GetConnectedDisplayNamesList() => new List<ConnectedDisplay>();
        public bool CheckIfInternalPanel(int displayIndex) => false;
        public ColorProfileMode SetModeOFF() => null;
        public Task<bool> GetColorModesAsync(bool registerEvent = true) => Task.FromResult(true);
        public IEnumerable<ColorProfileFeature> ResetMode() => new List<ColorProfileFeature>();
        public ColorProfileMode ResetAllModes() => null;
        public IEnumerable<ColorProfileFeature> GetFeaturesByMode(int displayIndex) => new List<ColorProfileFeature>();
        public void SaveVCPValue(VCP vcp, int value) { }
        public Task<bool> IsColorProfileSupported() => Task.FromResult(false);
        public void GetStoredDefaultMode() { }
        public ColorAndDisplayProfile LoadColorAndDisplayProfile() => new();
        public void DetectHDRDisplay() { }
        public bool IsHDRON(int displayIndex) => false;
        public bool IsUP3221Q_Display() => false;
        public ColorProfileMode GetCurrentMode(bool retrieveFeatures = true) => CurrentMode;
        public void SyncOSBrightnessWithApp() { }
        public EXTERNALPANELMODE GetDefaultModeForExternalDisplay() => default;
        public void SelectDisplay(int displayIndex) { }
        public void LoadDisplayList() { }
        public void ReEnumerate() { }
        public void Dispose() { }
    }

    private sealed class AppColors : IApplicationColorService
    {
        public bool IsApplicationColorEnabled { get; set; }
        public bool IsColorProfileEnabled { get; set; }
        public ColorAndDisplayProfile ColorDisplayProfile { get; set; } = new();
        public ConnectedDisplay CurrentDisplay => null;
        public bool IgnoreJsonUpdate { get; set; }
        public EventHandler RefreshCallback { get; set; }
        public EventHandler RemoveApplicationCallback { get; set; }
        public EventHandler ColorProfileOnOffCallBack { get; set; }
        public EventHandler ApplicationColorApplied { get; set; }
        public void AddDefaultApp() { }
        public void Refresh() { }
        public AppProfile AddNewApp(string fileName, string displayName, ColorProfileMode mode = null) => null;
        public void RemoveAppProfile(string appId) { }
        public void UpdateAppProfile(string appId, ColorProfileMode mode) { }
        public IList<ColorProfileMode> GetAvailableModes() => new List<ColorProfileMode>();
        public void UpdateCurrentModeInColorProfile() { }
        public void UpdateProfile(ColorProfileMode mode) { }
        public void StartBackgroundService() { }
        public ColorProfileMode GetAppDefaultMode(string appDispalyName, bool isInternalPanel) => null;
        public ColorProfileMode GetModeForApplication(AppProfile app, ObservableCollection<ColorProfileMode> modes, bool isUP3221, bool isHDROn) => null;
        public void Dispose() { }
    }

    private sealed class Config : IVideoConfiguration
    {
        public DateTime VideoMothlySettingsLastSentDate { get; set; }
        public bool ColorProfileExpanded { get; set; }
        public bool ApplicationColorExpanded { get; set; }
        public bool DisplayStickyBanner { get; set; }
        public bool DolbyVisionExpanded { get; set; }
        public string ResetText { get; set; }
        public bool ColorProfileEnabled { get; set; }
        public bool ColorProfileEnabledForHdr { get; set; }
        public bool ApplicationColorEnabled { get; set; }
        public bool FreshInstallation { get; set; }
    }

    private sealed class Settings : IMonitorRepository
    {
        public List<(SettingData Setting, string Parent)> Pushed { get; } = new();
        public bool PushSettingData(SettingData settingData, string parentName = "") { Pushed.Add((settingData, parentName)); return true; }
        public bool RemoveSettingData(string name) => true;
        public bool PushUiEventData(UiEventData uiEventData) => true;
    }

    [Fact]
    public void SelectingAModeOnTheSecondDisplay_ReportsItUnderThatDisplaysModeSetting()
    {
        var settings = new Settings();
        var page = new ColorProfilesViewModel(new ColorService(), new AppColors(), new Config(), settings, new ListLog());
        page.SelectedDisplayName = new ConnectedDisplay { Id = 2 };
        page.Modes = new ObservableCollection<ColorProfileModeViewModel> { new(new ColorProfileMode { Id = (int)MODE.CINEMA, Name = "CINEMA" }) };
        page.IsModeOn = true;

        page.SelectMode("CINEMA");

        var (setting, parent) = settings.Pushed.Last();
        Assert.Equal(("external2.mode", "cinema", "basicColorModes"), (setting.Name, setting.Value, parent));
    }
}
