using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.Core.Services;
using Xunit;
using static Torritix.UUE.VideoPlugin.Core.ColorProfileWin32;

namespace UueCore.Tests
{
    // The display the colour service reads its modes from; the display DLL is not here.
    internal sealed class ExternalDisplay(params int[] modeIds) : IColorProfileService
    {
        public ConnectedDisplay CurrentSelectedDisplay { get; set; } = new() { Id = 1 };
        public IDictionary<int, IList<ColorProfileMode>> Modes { get; } = new Dictionary<int, IList<ColorProfileMode>>
        {
            [1] = Array.ConvertAll(modeIds, id => new ColorProfileMode { Id = id, Name = "M" + id })
        };
        public bool IsInternalPanel { get; set; }
        public bool IsAdvanceMode => true;
        public bool IsPlatformSupported() => false;
        public EXTERNALPANELMODE GetDefaultModeForExternalDisplay() => (EXTERNALPANELMODE)(int)DEFAULTMODE.ARM_DEFAULT_MODE;
        public int TotalDisplayCount => 1;
        public ColorProfileMode CurrentMode { get; set; }
        public bool IsModeOn => true;
        public ColorAndDisplayProfile ColorAndDisplayProfile { get; set; }
        public Dictionary<int, ColorProfileMode> DisplayIndex_CurrentMode { get; set; }
        public Action UpdateDisplaysCallBack { get; set; }
        public Action<ColorPluginHDRStickyBanner> UpdateHdrAlertCallBack { get; set; }
        public Action<bool> ProgressBarCallBack { get; set; }
        public Action WindowsBrightnessChanged { get; set; }
        public Action ReEnumerateCallBack { get; set; }
        public IEnumerable<ConnectedDisplay> GetConnectedDisplayNamesList() => throw new NotSupportedException();
        public bool CheckIfInternalPanel(int displayIndex) => throw new NotSupportedException();
        public ColorProfileMode SetModeOFF() => throw new NotSupportedException();
        public Task<bool> GetColorModesAsync(bool registerEvent = true) => throw new NotSupportedException();
        public IEnumerable<ColorProfileFeature> ResetMode() => throw new NotSupportedException();
        public ColorProfileMode ResetAllModes() => throw new NotSupportedException();
        public IEnumerable<ColorProfileFeature> GetFeaturesByMode(int displayIndex) => throw new NotSupportedException();
        public void SaveVCPValue(VCP vcp, int value) => throw new NotSupportedException();
        public ColorProfileMode SetColorMode(int mode, bool fetchModeFeatures = true) => throw new NotSupportedException();
        public Task<bool> IsColorProfileSupported() => throw new NotSupportedException();
        public void GetStoredDefaultMode() { }
        public ColorAndDisplayProfile LoadColorAndDisplayProfile() => new();
        public void DetectHDRDisplay() { }
        public bool IsHDRON(int displayIndex) => false;
        public bool IsUP3221Q_Display() => false;
        public ColorProfileMode GetCurrentMode(bool retrieveFeatures = true) => null;
        public void SyncOSBrightnessWithApp() { }
        public void SelectDisplay(int displayIndex) { }
        public void LoadDisplayList() { }
        public void ReEnumerate() { }
        public void Dispose() { }
    }

    public class VideoCoreTests
    {
        private static readonly int Default = (int)DEFAULTMODE.ARM_DEFAULT_MODE, TrueColor = (int)DEFAULTMODE.ARM_TRUE_COLOR;

        [Fact]
        public void AddedAppsGetTheirPresetOrTheDefaultMode_OncePerDisplayName()
        {
            var service = new ApplicationColorService(new ExternalDisplay(Default, TrueColor), new NullLog());

            Assert.Equal(TrueColor, service.AddNewApp(@"C:\Chrome\chrome.exe", "Google Chrome").Mode.Id);
            // A photo app falls back through Adobe RGB and UHD THX to True Color.
            Assert.Equal(TrueColor, service.AddNewApp(@"C:\Adobe\photoshop.exe", "Adobe Photoshop").Mode.Id);
            Assert.Equal(Default, service.AddNewApp(@"C:\Tools\notepad.exe", "Notepad").Mode.Id);
            Assert.Null(service.AddNewApp(@"D:\Other\chrome.exe", "Google Chrome"));
            Assert.Equal(3, service.ColorDisplayProfile.AppProfilesList.Count);
        }

        [Fact]
        public void TheModeForAFocusedAppIsItsSavedModeWhileTheDisplayOffersIt()
        {
            var service = new ApplicationColorService(new ExternalDisplay(Default, TrueColor), new NullLog());
            var modes = new ObservableCollection<ColorProfileMode>(new[] { new ColorProfileMode { Id = Default, Name = "Standard" } });
            var saved = new AppProfile { AppDisplayName = "Notepad", Mode = new ColorProfileMode { Id = Default, Name = "standard" } };
            var gone = new AppProfile { AppDisplayName = "Google Chrome", Mode = new ColorProfileMode { Id = 999, Name = "Gone" } };

            Assert.Equal(Default, service.GetModeForApplication(saved, modes, false, false).Id);
            Assert.Equal(TrueColor, service.GetModeForApplication(gone, modes, false, false).Id);
            // A UP3221 matches by name, else takes the 8-bit SDR mode (none here).
            Assert.Equal(Default, service.GetModeForApplication(saved, modes, true, false).Id);
            Assert.Null(service.GetModeForApplication(gone, modes, true, false));
        }
    }
}
