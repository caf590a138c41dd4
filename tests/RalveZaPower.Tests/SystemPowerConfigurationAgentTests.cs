using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Xunit;
using RalveZa.Plugin.SystemPowerConfiguration;
using SystemPowerConfigurationPlugin = RalveZa.Plugin.SystemPowerConfiguration.SystemPowerConfiguration;

namespace RalveZaPower.Tests
{
    /// <summary>
    /// The toast service as SystemPowerConfiguration uses it: which friendly names are disabled, per contract.
    /// </summary>
    [PluginInfo("0D6B2E51-7C3A-4F0E-9B1D-5A8E3C7F2A61", "ToastForTests")]
    public sealed class ToastForTests : Plugin<ToastForTests>, IToast
    {
        public readonly HashSet<(string Name, string Contract)> Disabled = new();

        public ToastForTests(IAgent agent) : base(agent)
        {
        }

        public bool DisableByFriendlyName(string friendlyName, string contractName) => Disabled.Add((friendlyName, contractName));
        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName) => Disabled.Where(d => d.Contract == contractName).Select(d => d.Name).ToList();
        public bool EnableByFriendlyNames(List<string> friendlyNames) => Disabled.RemoveWhere(d => friendlyNames.Contains(d.Name)) >= 0;
        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName, string contract, string notificationId) => throw new NotSupportedException();
        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName, string contract, string notificationId) => throw new NotSupportedException();
        public IReadOnlyCollection<ToastNotificationModel> GetList() => throw new NotSupportedException();
        public ToastAddRemoveResult Add(ToastNotificationModel toast) => throw new NotSupportedException();
        public bool RemoveById(Guid id) => throw new NotSupportedException();
        public bool RemoveByContractName(string contractName) => throw new NotSupportedException();
        public bool RemoveAll() => throw new NotSupportedException();
        public bool ActionTriggered(ActionInfo actionInfo) => throw new NotSupportedException();
        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract) => throw new NotSupportedException();
        public bool EnableByFriendlyName(string friendlyName) => throw new NotSupportedException();
        public bool EnableAllFriendlyNamesByContractName(string contractName) => throw new NotSupportedException();
        public bool DisableByContractName(string contractName) => throw new NotSupportedException();
        public bool EnableByContractName(string contractName) => throw new NotSupportedException();
        public bool EnableAll() => throw new NotSupportedException();
        public List<string> GetAllDisabledFriendlyName() => throw new NotSupportedException();
        public List<string> GetAllDisabledContractName() => throw new NotSupportedException();
        public bool GetGlobalNotificationsEnabled() => throw new NotSupportedException();
        public void SetGlobalNotificationsEnabled(bool enabled) => throw new NotSupportedException();
    }

    /// <summary>
    /// The power manager's effective power mode setting (IPowerManager.Settings.EPP).
    /// </summary>
    [PluginInfo("6E1F4A92-2B7D-4C58-8E03-9D4B1A6C5F37", "PowerManagerForTests")]
    public sealed class PowerManagerForTests : Plugin<PowerManagerForTests>, IPowerManager
    {
        public EffectivePowerMode Epp = EffectivePowerMode.Balanced;
        public string VideoPlaybackQuality = "PerformanceBias";
        public string PlayingVideo = "OptimizeVideoQuality";

        public PowerManagerForTests(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[]
        {
            new ProxySettingsHandler(new[]
            {
                new ProxySettingsItem(new SettingsName("EPP"), value => { Epp = (EffectivePowerMode)Convert.ToInt32(value); return SettingsChangeResult.Success(); }, () => Epp, new SettingsMetadata("EPP")),
                new ProxySettingsItem(new SettingsName("VideoPlaybackQuality"), value => { VideoPlaybackQuality = (string)value; return SettingsChangeResult.Success(); }, () => VideoPlaybackQuality, new SettingsMetadata("VideoPlaybackQuality")),
                new ProxySettingsItem(new SettingsName("PlayingVideo"), value => { PlayingVideo = (string)value; return SettingsChangeResult.Success(); }, () => PlayingVideo, new SettingsMetadata("PlayingVideo")),
            }, "Settings"),
        };

        public Guid GetPowerPlanGuidByName(string powerPlanName) => throw new NotSupportedException();
    }

    [Collection("Agent")]
    public class SystemPowerConfigurationAgentTests
    {
        [Fact]
        public void ThermalModeMapsToThePowerSliderAndBiosAlertsAreHiddenAndRestoredThroughTheToastService()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "RalveZaPower.Tests.dll", "Torritix.RalveZa.Plugin.SystemPowerConfiguration.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            try
            {
                Assert.True(started.Wait(10000));
                SystemPowerConfigurationPlugin plugin = SystemPowerConfigurationPlugin.Instance;

                UsttEppMappingUtility.ApplyUsttToEpp(ThermalModeEnum.Cool);
                Assert.Equal(EffectivePowerMode.Better_Battery, PowerManagerForTests.Instance.Epp);
                UsttEppMappingUtility.ApplyUsttToEpp(ThermalModeEnum.UltraPerformance);
                Assert.Equal(EffectivePowerMode.Max_Performance, PowerManagerForTests.Instance.Epp);

                Assert.True(plugin.HideBIOSAlert("BatteryAlert"));
                Assert.True(plugin.HideBIOSAlert("FanFailureAlert"));
                Assert.Contains(("BatteryAlert", "IBiosAlert"), ToastForTests.Instance.Disabled);
                Assert.True(plugin.RestoreBIOSAlerts(new List<string> { "FanFailureAlert" }));
                Assert.Equal(new[] { "FanFailureAlert" }, plugin.GetAllDisabledBIOSAlerts());
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }
    }
}
