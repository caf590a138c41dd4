using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalveZa.Cli;
using RalveZa.Endpoint;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaCli.Tests
{
    /// <summary>
    /// The toast service: which notifications are turned off.
    /// </summary>
    [PluginInfo("4F3A9C21-6B0E-4D7A-8E52-1C9B7D3E6A40", "ToastForCliTests")]
    public sealed class ToastForCliTests : Plugin<ToastForCliTests>, IToast
    {
        public readonly List<string> Disabled = new List<string> { "BatteryAlert" };

        public ToastForCliTests(IAgent agent) : base(agent)
        {
        }

        public List<string> GetAllDisabledFriendlyName() => Disabled.ToList();
        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName) => Disabled.ToList();
        public bool EnableByFriendlyNames(List<string> friendlyNames) => Disabled.RemoveAll(friendlyNames.Contains) >= 0;
        public bool EnableAll() { Disabled.Clear(); return true; }
        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName, string contract, string notificationId) => throw new NotSupportedException();
        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName, string contract, string notificationId) => throw new NotSupportedException();
        public IReadOnlyCollection<ToastNotificationModel> GetList() => throw new NotSupportedException();
        public ToastAddRemoveResult Add(ToastNotificationModel toast) => throw new NotSupportedException();
        public bool RemoveById(Guid id) => throw new NotSupportedException();
        public bool RemoveByContractName(string contractName) => throw new NotSupportedException();
        public bool RemoveAll() => throw new NotSupportedException();
        public bool ActionTriggered(ActionInfo actionInfo) => throw new NotSupportedException();
        public bool DisableByFriendlyName(string friendlyName, string contractName) => throw new NotSupportedException();
        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract) => throw new NotSupportedException();
        public bool EnableByFriendlyName(string friendlyName) => throw new NotSupportedException();
        public bool EnableAllFriendlyNamesByContractName(string contractName) => throw new NotSupportedException();
        public bool DisableByContractName(string contractName) => throw new NotSupportedException();
        public bool EnableByContractName(string contractName) => throw new NotSupportedException();
        public List<string> GetAllDisabledContractName() => throw new NotSupportedException();
        public bool GetGlobalNotificationsEnabled() => throw new NotSupportedException();
        public void SetGlobalNotificationsEnabled(bool enabled) => throw new NotSupportedException();
    }

    /// <summary>
    /// The network service, with a read-only setting.
    /// </summary>
    [PluginInfo("8A2D6E14-3F7B-4C91-9D05-6E1A4B8C2F73", "NetworkForCliTests")]
    public sealed class NetworkForCliTests : Plugin<NetworkForCliTests>, INetwork
    {
        public int Cleared;
        public string Band = "5GHz";

        public NetworkForCliTests(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("Adapter"), value => SettingsChangeResult.Success(), () => "wlan0", new SettingsMetadata("Adapter", null, readOnly: true)),
                new ProxySettingsItem(new SettingsName("Band"), value => { Band = (string)value; return SettingsChangeResult.Success(); }, () => Band, new SettingsMetadata("Band", new[] { "2.4GHz", "5GHz" })),
            }),
        };

        public List<string> GetConnectedNetworkSSID() => new List<string> { "Office" };
        public void ClearNetworkContextHistory() => Cleared++;
        public List<string> GetNetworkSSIDWithinRangeList() => throw new NotSupportedException();
        public List<string> GetNetworkSSIDOutOfRangeList() => throw new NotSupportedException();
        public bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList) => throw new NotSupportedException();
        public List<string> GetNetworkSSIDPreferredList() => throw new NotSupportedException();
        public List<TrafficType> GetNetworkTrafficPriority() => throw new NotSupportedException();
        public void SetNetworkTrafficPriority(List<TrafficType> trafficTypeOrderedList) => throw new NotSupportedException();
        public string GetNetworkWiFiDiags() => throw new NotSupportedException();
        public APSwitchGainInfo GetAPSwitchGainInfo() => throw new NotSupportedException();
        public bool IsDBSCapable() => throw new NotSupportedException();
        public IReadOnlyList<NetworkContext> GetConnectedNetworks() => throw new NotSupportedException();
        public IReadOnlyList<NetworkContext> GetNetworkContextHistory() => throw new NotSupportedException();
        public bool RemoveNetworkContext(string NetworkID) => throw new NotSupportedException();
    }

    /// <summary>
    /// The audio service: which server data was synced.
    /// </summary>
    [PluginInfo("2C7E5B93-9A14-4F6D-B038-7D2E1F5A9C84", "AudioForCliTests")]
    public sealed class AudioForCliTests : Plugin<AudioForCliTests>, IAudio
    {
        public readonly List<string> Synced = new List<string>();

        public AudioForCliTests(IAgent agent) : base(agent)
        {
        }

        public bool SyncServerData(string syncType) { Synced.Add(syncType); return true; }
        public string[] GetAudioSupportedFeaturesList() => throw new NotSupportedException();
        public bool IsAudioDriverCurrent() => throw new NotSupportedException();
        public Version GetMAVersion() => throw new NotSupportedException();
        public List<VoiceSignatureInfoData> EnrolledDeviceInfoList() => throw new NotSupportedException();
        public List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList() => throw new NotSupportedException();
        public bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data) => throw new NotSupportedException();
        public EnrollmentResult GetEnrollmentFinalResult() => throw new NotSupportedException();
        public bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data) => throw new NotSupportedException();
        public bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration) => throw new NotSupportedException();
        public bool StopSoloModeRecording(EnrollmentStep step) => throw new NotSupportedException();
        public bool IsSoloModeRecording() => throw new NotSupportedException();
        public EnrollmentResult GetSoloModeRecordingResult() => throw new NotSupportedException();
    }

    [PluginInfo("9B4D1F62-5E8A-4C37-A2D9-3F6C8E1B7A05", "AppPerformanceForCliTests")]
    public sealed class AppPerformanceForCliTests : Plugin<AppPerformanceForCliTests>, IAppPerformance
    {
        public int Restored;

        public AppPerformanceForCliTests(IAgent agent) : base(agent)
        {
        }

        public bool RestoreToDefault() => ++Restored > 0;
    }

    /// <summary>
    /// The RalveZa agent with the SystemPowerConfiguration and PowerManagement plugins behind the RalveZa command
    /// router, which the CLI calls.
    /// </summary>
    public sealed class RalveZaAgentFixture : IDisposable
    {
        private readonly Torritix.Client.Framework.Agent.Agent _Agent;
        private readonly CommandRouterServer _Server;

        public RalveZaAgentFixture()
        {
            _Agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaCliTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "RalveZaCli.Tests.dll", "Torritix.RalveZa.Plugin.SystemPowerConfiguration.dll", "Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.dll" },
            });
            using var started = new ManualResetEventSlim();
            _Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            _Agent.StartThread();
            Assert.True(started.Wait(10000));
            _Server = new CommandRouterServer(RalveZaCommandRouterId.System, ServiceCommandRouter.For(_Agent));
            _Server.Start();
        }

        public void Dispose()
        {
            _Server.Dispose();
            _Agent.StopThread();
            _Agent.Dispose();
        }
    }

    public class AgentTests : IClassFixture<RalveZaAgentFixture>
    {
        public AgentTests(RalveZaAgentFixture agent)
        {
        }

        [Fact]
        public void GetListsSettingsAndConfigureSetsOne()
        {
            var (code, output) = Cli.Run("/get");
            Assert.Equal((int)ReturnCodes.Success, code);
            Assert.Contains("SystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider = True", output);
            Assert.Contains("Network.Band = 5GHz", output);

            // The value is matched to the supported values ignoring case and stored in their spelling.
            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/configure", "-network.band=2.4ghz").Code);

            (code, output) = Cli.Run("/get", "-Network.Band");
            Assert.Equal((int)ReturnCodes.Success, code);
            Assert.Equal("0: Network.Band = 2.4GHz", output.Trim());
            Assert.Equal((int)ReturnCodes.Failure, Cli.Run("/configure", "-Network.Band=6GHz").Code);
        }

        [Fact]
        public void ConfiguringAReadOnlySettingFailsWithItsOwnCode()
        {
            Assert.Equal((int)ReturnCodes.FailedToConfigureReadOnlySetting, Cli.Run("/configure", "-Network.Adapter=eth0").Code);
            Assert.Equal((int)ReturnCodes.Failure, Cli.Run("/get", "-Network.Missing").Code);
        }

        [Fact]
        public void NetworkNotificationSettingsAudioAndAppPerformanceReachTheirContracts()
        {
            var (code, output) = Cli.Run("/network", "-connectedssid");
            Assert.Equal((int)ReturnCodes.Success, code);
            Assert.Equal("0: Office", output.Trim());
            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/network", "-clearcontexthistory").Code);
            Assert.Equal(1, NetworkForCliTests.Instance.Cleared);

            Assert.Equal("0: BatteryAlert", Cli.Run("/notificationsettings", "-getdisabled").Output.Trim());
            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/notificationsettings", "-restoretodefault").Code);
            Assert.Empty(ToastForCliTests.Instance.Disabled);

            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/audio", "-syncserverdata", "-type=voice").Code);
            Assert.Equal(new[] { "voice" }, AudioForCliTests.Instance.Synced);
            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/appperformance", "-restoretodefault").Code);
            Assert.Equal(1, AppPerformanceForCliTests.Instance.Restored);
        }

        [Fact]
        public void PowerCommandsReachSystemPowerConfiguration()
        {
            ToastForCliTests.Instance.Disabled.Add("FanFailureAlert");
            Assert.Equal((int)ReturnCodes.Success, Cli.Run("/systempowerconfiguration", "-alertsrestore").Code);
            Assert.DoesNotContain("FanFailureAlert", ToastForCliTests.Instance.Disabled);

            // Without the BIOS (the stand-in answers "unsupported") both schedules are refused by the plugin.
            Assert.Contains("PeakShift not supported", Cli.Run("/peakshiftdailyconfiguration", "-day=monday", "-state=enabled", "-starttime=08:00", "-endtime=10:00", "-chargestarttime=11:00").Output);
            Assert.Equal((int)ReturnCodes.Failure, Cli.Run("/advancedchargeconfiguration", "-day=monday", "-state=enabled", "-starttime=08:00", "-endtime=10:15").Code);
        }
    }
}
