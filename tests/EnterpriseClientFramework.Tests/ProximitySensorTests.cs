using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Xunit;
using ProximitySensorPlugin = Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.ProximitySensor;

namespace EnterpriseClientFramework.Tests
{
    public class ProximitySensorTests
    {
        [Fact]
        public void WalkAwayLockIsSwitchedOnThroughThePresenceServiceAndReadBack()
        {
            using var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "EcfTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            });
            _ = new ProximitySensorPlugin(agent);
            PersistentSettings.ServiceType = ServiceType.IUAS;
            var client = new HumanPresenceClient(new Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.IUASLibrary.FeatureListener());

            Assert.False(client.LockSettings.GetIsEnabled());
            Assert.IsType<SuccessChangeResult>(client.LockSettings.SetIsEnabled(true));
            Assert.True(client.LockSettings.GetIsEnabled());
        }

        [Fact]
        public void ASettingsReadThatFailsOnceAfterAnEarlierSuccessIsRetried()
        {
            using var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "EcfTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            });
            var plugin = new ProximitySensorPlugin(agent);
            int failures = 0;
            var item = new ProxySettingsItem("Flag", (SimpleSetProxyValueDelegate)(_ => { }), () => failures-- > 0 ? throw new IOException("store busy") : true, null);
            typeof(Torritix.Enterprise.Client.Framework.Plugin<ProximitySensorPlugin>).GetProperty(nameof(plugin.PluginSettings)).SetValue(plugin, new PluginSettings("IProximitySensor", new[] { new ProxySettingsHandler(new[] { item }) }));

            Assert.True(SettingsManager.GetSettingValue<bool>("Flag"));
            failures = 1;
            Assert.True(SettingsManager.GetSettingValue<bool>("Flag"));
        }

        /// <summary>
        /// The CML copy of the user's lock settings to the global level moves time into the warning after the dim;
        /// the lock time (both intervals plus the 5 s dim, as GetLockTimer reads it) stays the one the user set.
        /// </summary>
        [Theory]
        [InlineData(30000, 40000)]
        [InlineData(170000, 180000)]
        public void TheCmlGlobalCopyKeepsTheUsersLockTime(int localPreDimInterval, int lockTime)
        {
            using var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "EcfTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            });
            _ = new ProximitySensorPlugin(agent);
            PersistentSettings.ServiceType = ServiceType.IUAS;
            var service = new PresenceServiceOptions(localPreDimInterval, 5000);
            var client = typeof(ProximitySensorConfiguration).GetProperty(nameof(ProximitySensorConfiguration.HumanPresenceClient));
            var previousClient = client.GetValue(null);
            client.SetValue(null, service);
            try
            {
                typeof(ProximitySensorPlugin).GetMethod("UpdateGlobalSettingsForCML", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                client.SetValue(null, previousClient);
            }

            Assert.Equal(lockTime, (int)service.Global["LOCK.PRE_DIM_INTERVAL"] + (int)service.Global["LOCK.LOCK_AFTER_DIM_INTERVAL"] + 5000);
        }

        /// <summary>
        /// The presence service's user-level options of every feature, and the global-level writes it receives.
        /// </summary>
        public class PresenceServiceOptions
        {
            private readonly ExpandoObject _Local = new ExpandoObject();

            public PresenceServiceOptions(int preDimInterval, int lockAfterDimInterval)
            {
                var local = (IDictionary<string, object>)_Local;
                foreach (var name in new[] { "AppName", "EnabledEvents", "ValidLidModeList", "ValidHingeAngleRangeList" })
                {
                    local[name] = string.Empty;
                }
                foreach (var name in new[] { "MonitorApp", "LaunchOnUserLogIn", "WALEnabled", "EnableLockWithExternalMonitor", "WOAEnabled", "WakeOnLowBattery", "EnableWakeWithExternalMonitor", "NLoPEnabled", "EnableOnBattery" })
                {
                    local[name] = true;
                }
                local["DimmingInterval"] = 5000;
                local["WaitInterval"] = 0;
                local["LowBatteryRemainingMinutesLimit"] = 0;
                local["PreDimInterval"] = preDimInterval;
                local["LockAfterDimInterval"] = lockAfterDimInterval;
            }

            public Dictionary<string, object> Global { get; } = new Dictionary<string, object>();

            public PresenceServiceOptions ClientCallBack => this;

            public Task<object> GetOptionsByFeature(object featureType, object settingsAccessType) => Task.FromResult<object>(_Local);

            public Task SetOptionByFeature(object featureType, object property, object value, object settingsAccessType)
            {
                if (settingsAccessType.ToString() == "GLOBAL")
                {
                    Global[featureType + "." + property] = value;
                }
                return Task.CompletedTask;
            }
        }
    }
}
