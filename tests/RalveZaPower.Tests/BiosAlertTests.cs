using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPower.Tests
{
    [Collection("Agent")]
    public class BiosAlertTests
    {
        [Fact]
        public void AnAlertBecomesAToastWithTheOptionsItsKindSets()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            try
            {
                Assert.True(started.Wait(10000));
                MethodInfo toToast = typeof(BiosAlert).GetMethod("GetAlertToastNotificationModel", BindingFlags.NonPublic | BindingFlags.Instance);
                ActionCenterNotificationModel Toast(params ushort[] data)
                    => (ActionCenterNotificationModel)toToast.Invoke(BiosAlert.Instance, new object[] { MessageBase.ParseData(data), "IBiosAlert", "message" });

                // A notebook battery to replace: shown 10 s, with the mute choice and the OK button.
                var battery = Toast((ushort)UserMessageCategory.NotebookBattery, 0, 1 << 4);
                Assert.Equal(TimeSpan.FromSeconds(10), battery.Expiry);
                Assert.True(battery.ExpiresOnReboot);
                Assert.Single(battery.Dropdowns);
                Assert.Single(battery.Buttons);

                // A privacy alert: shown 3 s, nothing to choose.
                var privacy = Toast((ushort)UserMessageCategory.Privacy, 1, 0);
                Assert.Equal(TimeSpan.FromSeconds(3), privacy.Expiry);
                Assert.Null(privacy.Dropdowns);
                Assert.Empty(privacy.Buttons);
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }
    }
}
