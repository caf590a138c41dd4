using System;
using System.IO;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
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
    }
}
