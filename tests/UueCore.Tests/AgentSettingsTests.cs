using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.UUE.CoreCommon.PresenceDetection.Implementation;
using Torritix.UUE.PresenceDetectionPlugin.Core.Implementations;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Torritix.UUE.CollaborationPlugin.Core.Services;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreInterfaces.Settings;
using Torritix.UUE.PowerPlugin.Core.Implementations;
using Xunit;

namespace UueCore.Tests
{
    // Agent-side plugins holding the settings the UUE repositories read (as the RalveZa plugins publish them).
    [PluginInfo("0B8B8C4E-5D7A-4E59-9F0A-1B2C3D4E5F60", "PowerTestPlugin", Version = "1.0")]
    public sealed class PowerTestPlugin : Plugin<PowerTestPlugin>, ISystemPowerConfiguration
    {
        public bool PeakShiftState;
        public object ChargingMode = "Standard";
        public object ThermalMode = "Optimized";
        public FanFailureModesEnum FanFailure = FanFailureModesEnum.Normal;

        public PowerTestPlugin(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("PeakShiftState"), value => { PeakShiftState = Convert.ToBoolean(value); return SettingsChangeResult.Success(); }, () => PeakShiftState, new SettingsMetadata("Peak shift", new[] { "True", "False" })),
                new ProxySettingsItem(new SettingsName("ChargingMode"), value => { ChargingMode = value; return SettingsChangeResult.Success(); }, () => ChargingMode, new SettingsMetadata("Charging mode", null)),
                new ProxySettingsItem(new SettingsName("ThermalMode"), value => { ThermalMode = value; return SettingsChangeResult.Success(); }, () => ThermalMode, new SettingsMetadata("Thermal mode", new[] { "Optimized", "Cool", "Quiet", "UltraPerformance" })),
                new ProxySettingsItem(new SettingsName("BatteryType"), value => SettingsChangeResult.Success(), () => "Standard", new SettingsMetadata("Battery type", null, readOnly: true)),
            }),
        };

        public PeakShift GetPeakShiftInformation() => throw new NotSupportedException();
        public ErrorEnum SetPeakShiftInformation(PeakShift peakshift) => throw new NotSupportedException();
        public BatteryInfo GetBatteryInfo() => throw new NotSupportedException();
        public IList<BatteryInfo> GetAllBatteryInfo() => throw new NotSupportedException();
        public ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting) => throw new NotSupportedException();
        public FanFailureModesEnum GetFanFailureMode() => FanFailure;
        public AdvancedCharge GetAdvancedChargeInformation() => throw new NotSupportedException();
        public ErrorEnum SetAdvancedChargeInformation(AdvancedCharge advancedCharge) => throw new NotSupportedException();
        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames) => throw new NotSupportedException();
        public bool HideBIOSAlert(string friendlyName) => throw new NotSupportedException();
        public List<string> GetAllDisabledBIOSAlerts() => throw new NotSupportedException();
    }

    [PluginInfo("3EBFBF71-8A0D-4B8C-8C3D-4E5F60718293", "DynamicChargeTestPlugin", Version = "1.0")]
    public sealed class DynamicChargeTestPlugin : Plugin<DynamicChargeTestPlugin>, Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge
    {
        public bool State = true;

        public DynamicChargeTestPlugin(IAgent agent) : base(agent)
        {
        }

        // Locked by policy, as an administrator locks it.
        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("State"), value => { State = Convert.ToBoolean(value); return SettingsChangeResult.Success(); }, () => State, new SettingsMetadata("Dynamic charge", null) { IsLocked = true }),
            }),
        };
    }

    [PluginInfo("1C9D9D5F-6E8B-4F6A-8A1B-2C3D4E5F6071", "TouchpadTestPlugin", Version = "1.0")]
    public sealed class TouchpadTestPlugin : Plugin<TouchpadTestPlugin>, ICollaborationTouchpad
    {
        public object Brightness = "Med";

        public TouchpadTestPlugin(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("BrightnessLevel"), value => { Brightness = value; return SettingsChangeResult.Success(); }, () => Brightness, new SettingsMetadata("Brightness", null)),
            }),
        };

        public State GetCurrentState() => State.NotAvailable;
        public bool IsSupportBiDirectionSwipe() => false;
        public bool IsCTPPresent() => false;
        public void SetCtpGuiPageLaunched() { }
    }

    [PluginInfo("2DAEAE60-7F9C-4A7B-9B2C-3D4E5F607182", "ProximityTestPlugin", Version = "1.0")]
    public sealed class ProximityTestPlugin : Plugin<ProximityTestPlugin>, IProximitySensor
    {
        public bool OnlookerDetection;
        public bool CameraBasedDetection;
        public bool Snoozed;

        public ProximityTestPlugin(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("CameraBasedDetection"), value => { CameraBasedDetection = Convert.ToBoolean(value); return SettingsChangeResult.Success(); }, () => CameraBasedDetection, new SettingsMetadata("Camera based detection", null)),
                new ProxySettingsItem(new SettingsName("OnlookerDetection"), value => { OnlookerDetection = Convert.ToBoolean(value); return SettingsChangeResult.Success(); }, () => OnlookerDetection, new SettingsMetadata("Onlooker detection", null)),
            }),
        };

        public void SetOnboardingCompletionStatus(bool value) { }
        public SensorType GetSensorType() => SensorType.Onboard_Camera;
        public PlatformType GetPlatform() => PlatformType.ADL;
        public ServiceType GetService() => default;
        public SensorCategory GetSensorCategory() => SensorCategory.None;
        public bool IsDPeMInstalled() => false;
        public string GetDPeMPath() => null;
        public bool IsODSnoozeEnabled() => Snoozed;
        public System.Threading.Tasks.Task StopODSnooze() { Snoozed = false; return System.Threading.Tasks.Task.CompletedTask; }
        public bool StartODSnooze() => Snoozed = true;
        public SystemInfo GetSystemInfo() => new SystemInfo();
    }

    public sealed class AgentFixture : IDisposable
    {
        public readonly Torritix.Client.Framework.Agent.Agent Agent;
        private readonly CommandRouterServer _Server;

        public AgentFixture()
        {
            Agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "UueCoreTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "UueCore.Tests.dll" },
            });
            using var started = new ManualResetEventSlim();
            Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            Agent.StartThread();
            Assert.True(started.Wait(10000));
            _Server = new CommandRouterServer(PluginCommandRouterId.System, ServiceCommandRouter.For(Agent));
            _Server.Start();
        }

        public ILog Log => Agent.CreateLogger("UueCoreTests", typeof(AgentFixture));

        public void Dispose()
        {
            _Server.Dispose();
            Agent.StopThread();
            Agent.Dispose();
        }
    }

    // The UUE repositories talk to the agent through the command router the way the console does (PluginCommandRouterId.System).
    public class AgentSettingsTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture _Fixture;

        public AgentSettingsTests(AgentFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void RepositoryGetsSetsAndDescribesAgentSettings()
        {
            var repository = new Repository(_Fixture.Log);

            Assert.NotNull(repository.GetConfiguration<ISystemPowerConfiguration>());
            Assert.True(repository.SetSettingsValue("ISystemPowerConfiguration.PeakShiftState", true));
            Assert.True(repository.GetSettingsValue<bool>("ISystemPowerConfiguration.PeakShiftState"));
            Assert.Equal(new[] { "True", "False" }, repository.GetSettingsAvailableValues("ISystemPowerConfiguration.PeakShiftState"));
            Assert.False(repository.IsSettingsLocked("ISystemPowerConfiguration.PeakShiftState"));
            Assert.True(repository.IsSettingsReadOnly("ISystemPowerConfiguration.BatteryType"));
            Assert.False(repository.SetSettingsValue("ISystemPowerConfiguration.BatteryType", "Enhanced"));
            Assert.Throws<Torritix.UUE.CoreCommon.Exceptions.SettingsNotFoundException>(() => repository.GetSettingsValue<bool>("ISystemPowerConfiguration.Missing"));
        }

        [Fact]
        public void PeakShiftIsEnabledOnlyThroughTheSupportedAgentSetting()
        {
            var repository = new Repository(_Fixture.Log);
            var settings = new PeakShiftSettings(repository, null, _Fixture.Log);

            settings.PeakShiftEnabled = false;
            Assert.False(PowerTestPlugin.Instance.PeakShiftState);
            settings.PeakShiftEnabled = true;

            Assert.True(settings.IsPeakShiftSupported);
            Assert.True(PowerTestPlugin.Instance.PeakShiftState);
            Assert.True(new PeakShiftSettings(repository, null, _Fixture.Log).PeakShiftEnabled);
        }

        [Fact]
        public void CameraBasedDetectionIsWrittenOnlyAfterTheUserConsents()
        {
            var repository = new Repository(_Fixture.Log);
            var presence = new PresenceDetectionRepository(repository, _Fixture.Log);
            var pages = new ShownPages();
            var configuration = new Torritix.UUE.PresenceDetectionPlugin.UI.Configuration.PresenceDetectionConfiguration();
            var settings = new PresenceDetectionSettings(repository, presence);
            var consent = new Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.ViewModels.UserConsentViewModel(settings, pages, configuration, _Fixture.Log);
            var preferences = new Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.ViewModels.PreferencesViewModel(new PreferencesSettings(repository, presence), settings, configuration, pages, consent, _Fixture.Log);

            preferences.IsEnableWithCameraBasedDetection = true;
            Assert.Equal(Torritix.UUE.PresenceDetectionPlugin.UI.TakeOverScreenPlugins.UserConsentPlugin.PluginId, Assert.Single(pages.Shown));
            Assert.False(ProximityTestPlugin.Instance.CameraBasedDetection);

#pragma warning disable CS0612
            consent.OnEnableButtonClick();
#pragma warning restore CS0612
            for (int i = 0; i < 50 && !preferences.IsEnableWithCameraBasedDetection; i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(configuration.UserConsentAgreed);
            Assert.True(ProximityTestPlugin.Instance.CameraBasedDetection);
        }

        private sealed class ShownPages : Torritix.Client.Framework.UX.WPF.IShowPluginManager
        {
            public readonly List<string> Shown = new List<string>();

            public void ShowPluginById(string pluginId) => Shown.Add(pluginId);
            public void ShowHomePage() { }
            public void HideTakeoverPlugin() { }
            public void GoBack() { }
        }

        [Fact]
        public void BatterySettingsKeepALockedDynamicChargeOffAndWriteTheChargingModeByTheContractsName()
        {
            var repository = new Repository(_Fixture.Log);
            var settings = new BatterySettings(repository, new Torritix.UUE.CoreCommon.Power.Implementations.BatteryRepository(repository, _Fixture.Log), _Fixture.Log);

            Assert.True(settings.IsDynamicChargeLocked);
            settings.DynamicChargeEnabled = false;
            Assert.True(DynamicChargeTestPlugin.Instance.State);
            Assert.False(settings.DynamicChargeEnabled);

            settings.ChargingMode = Torritix.UUE.CoreCommon.Power.Models.BatteryChargeModeModel.ExpressCharge;
            // As the SystemPowerConfiguration plugin's ChargingMode setter parses it.
            Assert.True(Enum.TryParse(PowerTestPlugin.Instance.ChargingMode.ToString(), true, out BatteryChargeMode written));
            Assert.Equal(BatteryChargeMode.Express, written);
            Assert.Equal(Torritix.UUE.CoreCommon.Power.Models.BatteryChargeModeModel.ExpressCharge, settings.ChargingMode);
            PowerTestPlugin.Instance.ChargingMode = "Turbo";
            Assert.Equal((Torritix.UUE.CoreCommon.Power.Models.BatteryChargeModeModel)255, settings.ChargingMode);
        }

        [Fact]
        public void ThermalManagementOffersTheAgentsModesAndReportsAFanFailure()
        {
            var repository = new Repository(_Fixture.Log);
            var settings = new ThermalManagementSettings(repository, new Torritix.UUE.CoreCommon.Power.Implementations.ThermalManagementRepository(repository, _Fixture.Log), _Fixture.Log);

            Assert.True(settings.IsUSTTSupported());
            Assert.Contains("Quiet", settings.SupportedThermalMode);
            settings.ThermalMode = "Cool";
            Assert.Equal("Cool", PowerTestPlugin.Instance.ThermalMode);
            Assert.False(settings.SyncThermalModeAndPowerSlider);
            Assert.True(settings.IsFanFailure());
            PowerTestPlugin.Instance.FanFailure = FanFailureModesEnum.Disabled;
            Assert.False(settings.IsFanFailure());
        }

        [Fact]
        public void TouchpadBrightnessSetByTheCoreIsWhatTheTouchpadPluginHolds()
        {
            var service = new CollaborationTouchpadService(new Repository(_Fixture.Log), _Fixture.Log);

            service.BrightnessLevel = (int)LedBrightnessLevel.High;

            Assert.Equal("High", TouchpadTestPlugin.Instance.Brightness);
        }
    
        [Fact]
        public void OnlookerDetectionAndItsSnoozeStartGoToTheSensor()
        {
            var repository = new Repository(_Fixture.Log);
            var settings = new OnLookerDetectionSettings(repository, new PresenceDetectionRepository(repository, _Fixture.Log), new OnLookerDetectionRepository(repository, _Fixture.Log));

            settings.OnlookerDetect = true;
            Assert.True(settings.StartOdSnooze());

            Assert.True(ProximityTestPlugin.Instance.OnlookerDetection);
            Assert.True(ProximityTestPlugin.Instance.Snoozed);
        }
    }
}
