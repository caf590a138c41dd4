using System;
using System.IO;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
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
    }
}
