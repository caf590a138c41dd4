using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using Torritix.UUE.CollaborationPlugin.UI.Configurations;
using Torritix.UUE.CollaborationPlugin.UI.ViewModel;
using Torritix.UUE.CoreCommon.Repositories.Interfaces;
using Torritix.UUE.CoreCommon.Repositories.Models;

namespace UueUi.Tests;

// 009's page view model decides each sticky banner from its stored status and the VoIP apps' / touchpad's state.
public class CollaborationBannerTests
{
    private sealed class Banners : IStickyBannerRepository
    {
        public bool IsStickyBannerEnabled { get; set; } = true;
        public Dictionary<StickyBannerId, StickyBannerStatus> Status { get; } = new();
        public StickyBannerStatus GetStatus(StickyBannerId id) => Status.TryGetValue(id, out var s) ? s : StickyBannerStatus.Inactive;
        public bool SetStatus(StickyBannerId id, StickyBannerStatus status) { Status[id] = status; return true; }
    }

    private sealed class Touchpad : ICollaborationTouchpadService
    {
        public bool Enabled { get; set; }
        public bool VideoIconEnabled { get; set; }
        public bool ScreenShareIconEnabled { get; set; }
        public bool ChatIconEnabled { get; set; }
        public bool MicrophoneIconEnabled { get; set; }
        public bool ChatEffectEnabled { get; set; }
        public bool DoubleTapEnabled { get; set; }
        public bool HWMuteNotificationEnabled { get; set; }
        public bool HWMuteNotificationAvailable { get; set; }
        public int BrightnessLevel { get; set; }
        public bool AutoBrightness { get; set; }
        public bool IsCTPPresent { get; set; }
        public State State { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsSupportBiDirectionSwipe { get; set; }
        public void SetCtpGuiPageLaunched() { }
    }

    private sealed class Voip : IVoipAppsService
    {
        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> VoipAppsState { get; set; }
    }

    private sealed class Config : ICollaborationConfiguration
    {
        public DateTime CollaborationMothlySettingsLastSentDate { get; set; }
        public bool CollaborationTouchpadExpanded { get; set; }
        public bool CollaborationTouchpadPageLaunched { get; set; }
    }

    private static CollaborationMainViewModel Create(Banners banners, VoipAppState zoom, VoipAppState teams, State device) =>
        new(new Touchpad { State = device },
            new Voip { VoipAppsState = new Dictionary<VoipAppProvider, VoipAppState> { [VoipAppProvider.Zoom] = zoom, [VoipAppProvider.Teams] = teams } },
            new Config(), new FakePages(), banners);

    [Fact]
    public void NewBannersAreSeededActive_AndShowForTheMatchingAppState()
    {
        var banners = new Banners();
        banners.Status[StickyBannerId.CollaborationTeamsDisconnect] = StickyBannerStatus.Disabled;

        var vm = Create(banners, VoipAppState.PairedOutDated, VoipAppState.PairedBlock, State.Tablet);

        Assert.Equal(StickyBannerStatus.Active, banners.Status[StickyBannerId.CollaborationTeamsPairBlock]);
        Assert.Equal(StickyBannerStatus.Disabled, banners.Status[StickyBannerId.CollaborationTeamsDisconnect]);
        Assert.True(vm.IsZoomOutOfDateVisible);
        Assert.True(vm.IsTeamsPairedBlockVisible);
        Assert.False(vm.IsTeamsParingVisible);
        Assert.False(vm.IsZoomAndTeamsNotOnSystemVisible);
        Assert.True(vm.IsDeviceTabletModeVisible);
        Assert.False(vm.IsDeviceSwipeOffVisible);
    }

    [Fact]
    public void ClosingABannerDisablesIt_AndBannersOffHidesAll()
    {
        var banners = new Banners();
        var vm = Create(banners, VoipAppState.Normal, VoipAppState.Paired, State.OFF);
        Assert.True(vm.IsTeamsDisconnectVisible);
        Assert.True(vm.IsDeviceSwipeOffVisible);

        vm.TeamsDisconnectCloseCommand.Execute(null);
        SpinWait.SpinUntil(() => banners.Status[StickyBannerId.CollaborationTeamsDisconnect] == StickyBannerStatus.Disabled, 5000);
        Assert.False(vm.IsTeamsDisconnectVisible);

        banners.IsStickyBannerEnabled = false;
        Assert.False(vm.IsDeviceSwipeOffVisible);
    }
}
