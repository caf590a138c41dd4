using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPower.Tests
{
    /// <summary>
    /// A system with two batteries, as SystemPowerConfiguration reports it.
    /// </summary>
    [PluginInfo("3A9C5E17-4D2B-4A6F-8C1E-7B0D2F5A9E43", "TwoBatteriesForTests")]
    public sealed class TwoBatteriesForTests : Plugin<TwoBatteriesForTests>, ISystemPowerConfiguration
    {
        public TwoBatteriesForTests(IAgent agent) : base(agent)
        {
        }

        public IList<BatteryInfo> GetAllBatteryInfo() => new List<BatteryInfo> { new BatteryInfo(), new BatteryInfo() };
        public PeakShift GetPeakShiftInformation() => throw new NotSupportedException();
        public ErrorEnum SetPeakShiftInformation(PeakShift peakshift) => throw new NotSupportedException();
        public BatteryInfo GetBatteryInfo() => throw new NotSupportedException();
        public ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting) => throw new NotSupportedException();
        public FanFailureModesEnum GetFanFailureMode() => throw new NotSupportedException();
        public AdvancedCharge GetAdvancedChargeInformation() => throw new NotSupportedException();
        public ErrorEnum SetAdvancedChargeInformation(AdvancedCharge advancedCharge) => throw new NotSupportedException();
        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames) => throw new NotSupportedException();
        public bool HideBIOSAlert(string friendlyName) => throw new NotSupportedException();
        public List<string> GetAllDisabledBIOSAlerts() => throw new NotSupportedException();
    }

    public sealed class PowerSourceForTests : RalveZa.Plugin.BatteryExtender.ISystemPowerState
    {
        public bool OnAC = true;

        public bool IsSystemOnAC() => OnAC;
    }

    [Collection("Agent")]
    public class BatteryExtenderTests
    {
        [Fact]
        public void PersonaSettingsAreAppliedOnBatteryAndTheOldValuesKept()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "RalveZaPower.Tests.dll", "Torritix.RalveZa.Plugin.BatteryExtender.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            try
            {
                Assert.True(started.Wait(10000));
                var controller = RalveZa.Plugin.BatteryExtender.BatteryExtenderController.Instance;
                var power = new PowerSourceForTests();
                typeof(RalveZa.Plugin.BatteryExtender.BatteryExtenderController).GetField("_SystemPowerState").SetValue(controller, power);
                RalveZa.Plugin.BatteryExtender.PersistentSettings.personaDetected = RalveZa.Plugin.BatteryExtender.Persona.CorridorWarrior;
                RalveZa.Plugin.BatteryExtender.PersistentSettings.notifiedUserOfPowerChange = true;
                RalveZa.Plugin.BatteryExtender.PersistentSettings.lastPowerEvent = "AC";
                var powerManager = PowerManagerForTests.Instance;

                power.OnAC = false;
                controller.CheckPowerChange();
                Assert.Equal(EffectivePowerMode.PowerSavings, powerManager.Epp);
                Assert.Equal(("PowerSavingBias", "OptimizePowerSavings"), (powerManager.VideoPlaybackQuality, powerManager.PlayingVideo));
                Assert.Equal("PerformanceBias", (string)RalveZa.Plugin.BatteryExtender.PersistentSettings.videoPlaybackState);
                // Back on AC the controller first drops its battery-life monitor event on the plugin scheduler, whose
                // timer window needs WinForms (Windows only); the restore follows it there.
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }

        [Fact]
        public void EnablingIsRefusedWithMoreThanOneBattery()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "RalveZaPower.Tests.dll", "Torritix.RalveZa.Plugin.BatteryExtender.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            try
            {
                Assert.True(started.Wait(10000));
                var plugin = RalveZa.Plugin.BatteryExtender.BatteryExtender.Instance;
                MethodInfo valueChanging = plugin.GetType().GetMethod("PluginSettings_ValueChanging", BindingFlags.NonPublic | BindingFlags.Instance);

                using (RequestContext.CreateExternal(new ClientInfo("Tests", new Version(1, 0))))
                {
                    var refused = Assert.Throws<TargetInvocationException>(() => valueChanging.Invoke(plugin, new object[] { null, new ValueChangingEventArgs(new SettingsName("IBatteryExtender.State"), false, true) }));
                    Assert.Contains("multiple batteries", refused.InnerException.Message);
                }
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }
    }
}
