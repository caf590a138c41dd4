using CommunityToolkit.Mvvm.Messaging;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.Core.Models;
using Torritix.UUE.PowerPlugin.UI.ChargingMode.ViewModels;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.PowerPlugin.UI.Events;
using Torritix.UUE.PowerPlugin.UI.StickyBanners.ViewModel;

namespace UueUi.Tests;

public class PowerChoicesTests
{
    private sealed class Battery : IBatteryInfoModel
    {
        public ICustomChargeModeSettingsModel CustomChargeModeSettings => null;
        public string Manufacturer => null;
        public bool IsTorritix => true;
        public string SerialNumber => null;
        public string PiecePartId => null;
        public BatteryTypeModel Type => BatteryTypeModel.StandardTypeBattery;
        public BatteryLocationModel Location => BatteryLocationModel.Primary;
        public int ChargeLevel => 50;
        public int ChargeRate => 0;
        public bool IsPluggedIn => true;
        public BatteryChargeStatusModel ChargingStatus => BatteryChargeStatusModel.Idle;
        public BatteryHealthStateModel Health => BatteryHealthStateModel.Good;
        public int EstimatedRemainTime { get; set; }
        public BatteryChargeModeModel CurrentChargeMode { get; set; }
        public List<BatteryChargeModeModel> AvailableChargeModes { get; } = new();
    }

    /// <summary>The power settings the page reads and writes: one battery, the charge mode kept on it.</summary>
    private sealed class Settings : IBatterySettings
    {
        public Battery Battery { get; } = new();
        public bool DynamicChargeEnabled { get; set; }
        public bool IsDynamicChargeLocked => false;
        public DynamicChargeStatus DynamicChargePluginStatus { get; set; }
        public bool IntelligentBatteryExtenderEnabled { get; set; }
        public bool IsIntelligentBatteryExtenderLocked => false;
        public IntelligentBatteryExtenderStatus IntelligentBatteryExtenderStatus => IntelligentBatteryExtenderStatus.Normal;
        public BatteryChargeModeModel ChargingMode { get => Battery.CurrentChargeMode; set => Battery.CurrentChargeMode = value; }
        public bool IsChargingModeLocked => false;
        public IBatteryInfoModel[] GetAllBatteryInfo() => new IBatteryInfoModel[] { Battery };
        public bool SetBatteryCustomChargeMode(int start, int end, int maximum, int minimum, int deadBand) => true;
        public void RestoreBiosAlerts() { }
        public bool AnyBiosAlertsDisabled() => false;
        public void InitValues() { }
    }

    private sealed class Config : IPowerConfiguration
    {
        public bool ModuleEnabled { get; set; }
        public bool DynamicChargeEnabled { get; set; }
        public bool DynamicChargeExpanded { get; set; }
        public bool IntelligentBatteryExtenderEnabled { get; set; }
        public bool IntelligentBatteryExtenderExpanded { get; set; }
        public bool PeakShiftEnabled { get; set; }
        public bool TakeoverScreenDisplayed { get; set; }
        public DateTime TelemetryMonthlySettingsLastSentDate { get; set; }
        public bool IsThermalModePowerSliderSyncEnabled { get; set; }
        public bool ThermalManagementExpanded { get; set; }
        public bool IsBatteryDetailsCollapsed { get; set; }
        public bool IsThreeYearsLockStickyBannerAlreadyClosed { get; set; }
        public bool IsAdvanceChargeLockStickyBannerAlreadyClosed { get; set; }
    }

    private sealed class NoFanFailure : IThermalManagementRepository
    {
        public bool IsFanFailure() => false;
        public void ResetConfiguration(Torritix.UUE.CoreCommon.Repositories.IRepository repository) { }
    }

    private sealed class FanFailure : IThermalManagementRepository
    {
        public bool IsFanFailure() => true;
        public void ResetConfiguration(Torritix.UUE.CoreCommon.Repositories.IRepository repository) { }
    }

    /// <summary>Banners enabled; only the advance charge lock banner is on.</summary>
    private sealed class Banners : IBatteryStickBannerSettings
    {
        public bool IsBatteryInfoPoorHealthStickyBannerOn => false;
        public bool IsBatteryInfoUnknownHealthStickyBannerOn => false;
        public bool IsStickyBannerEnabled => true;
        public bool IsThreeYearsLockOnDynamicChargeStickyBannerOn { get; set; }
        public bool IsAdvanceChargeLockOnDynamicChargeStickyBannerOn { get; set; } = true;
        public void UpdateBatteryStickyBanners(int batterySelectedIndex) { }
        public void UpdateStickyBannerStatus(StickyBannerId bannerId, bool rule, bool close = false) { }
    }

    private static (ChargingModeViewModel, Settings) Page(BatteryChargeModeModel mode, bool dynamicCharge, bool moduleEnabled = true)
    {
        var settings = new Settings { DynamicChargeEnabled = dynamicCharge };
        settings.Battery.CurrentChargeMode = mode;
        return (new ChargingModeViewModel(settings, new Config { ModuleEnabled = moduleEnabled }), settings);
    }

    [Fact]
    public void PeakShift_TurnsDynamicChargeOffAndUnlocksTheChargeModeCard()
    {
        var (page, settings) = Page(BatteryChargeModeModel.Standard, dynamicCharge: true, moduleEnabled: false);
        Assert.False(page.ChargingModeCardEnabled);

        WeakReferenceMessenger.Default.Send(new PeakShiftUpdated(true));

        Assert.False(page.IsDynamicChargeEnabled);
        Assert.False(settings.DynamicChargeEnabled);
        Assert.True(page.ChargingModeCardEnabled);
    }

    [Fact]
    public void LongLifeWarranty_KeepsDynamicChargeOffAndTheCardLocked()
    {
        var (page, _) = Page(BatteryChargeModeModel.LongLifeWarranty, dynamicCharge: true);

        Assert.False(page.IsDynamicChargeEnabled);
        Assert.False(page.CardEnabled);
        Assert.True(page.IsDynamicChargeCanBeDisabled);
    }

    [Fact]
    public void ChoosingCustom_StoresTheModeShowsTheSliderAndLocksDynamicCharge()
    {
        var (page, settings) = Page(BatteryChargeModeModel.Standard, dynamicCharge: false);
        Assert.True(page.IsDynamicChargeCanEnabled);

        page.ChargingMode = BatteryChargeModeModel.Custom;

        Assert.Equal(BatteryChargeModeModel.Custom, settings.ChargingMode);
        Assert.True(page.IsCustomPowerSliderVisible);
        Assert.False(page.IsDynamicChargeCanEnabled);
    }

    [Fact]
    public void DynamicCharge_IsShownWhileHeldByTheChargeModeAndHiddenOnDependencyFailure()
    {
        var (page, settings) = Page(BatteryChargeModeModel.Advanced, dynamicCharge: false);
        settings.DynamicChargePluginStatus = DynamicChargeStatus.AdvancedChargeMode;
        Assert.True(page.DynamicChargeVisibility);

        settings.DynamicChargePluginStatus = DynamicChargeStatus.DependencyFailure;
        Assert.False(page.DynamicChargeVisibility);
    }

    [Fact]
    public void ClosingTheLastStickyBanner_ReNotifiesTheStripVisibility()
    {
        var banners = new StickyBannerViewModel(new NoFanFailure(), new Banners(), new Config(), new ListLog());
        var changed = new List<string>();
        banners.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        banners.AdvanceChargeLockOnDynamicChargeStickyBannerCloseCommand.Execute(null);

        Assert.False(banners.IsAdvanceChargeLockOnDynamicChargeStickyBannerOn);
        Assert.Contains("StickyBannerVisibility", changed);
    }

    [Fact]
    public void ClosingTheFanFailureBanner_TurnsItOff()
    {
        var banners = new StickyBannerViewModel(new FanFailure(), new Banners(), new Config(), new ListLog());
        using var notified = new ManualResetEventSlim();
        banners.PropertyChanged += (_, e) => { if (e.PropertyName == "IsFanFailureStickyBannerOn") notified.Set(); };
        Assert.True(banners.IsFanFailureStickyBannerOn);

        banners.ThermalManagementFanFailureStickyBannerCloseCommand.Execute(null);

        Assert.True(notified.Wait(5000));
        Assert.False(banners.IsFanFailureStickyBannerOn);
    }
}
