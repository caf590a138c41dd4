using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using BELVEDOR.InitializePreferencePlugin;
using BELVEDOR.Manager.Interfaces;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Xunit;

namespace Notification.Tests
{
    public class PreferenceAndProtocolTests
    {
        private const string Sid = "S-1-5-21-2000";
        private static readonly Guid SystrayId = new Guid("{827D5FED-4299-4FF0-859B-FB624A41180E}");

        [Fact]
        public async Task NotificationPreferencesAreKeptPerUserSystrayAndPriority()
        {
            using TestAgent agent = new TestAgent();
            INotificationPreference preference = agent.Agent.PluginManager.FindPluginByType<INotificationPreference>();

            Assert.True(await preference.GetNotificationPreferenceAsync(Sid, SystrayId, NotificationPriority.Low));
            Assert.False(await preference.NotificationPreferenceExistsAsync(Sid, SystrayId, NotificationPriority.Low));

            await preference.SetNotificationPreferenceAsync(Sid, SystrayId, NotificationPriority.Low, false);
            Assert.False(await preference.GetNotificationPreferenceAsync(Sid, SystrayId, NotificationPriority.Low));
            Assert.True(await preference.NotificationPreferenceExistsAsync(Sid, SystrayId, NotificationPriority.Low));
            Assert.False(await preference.NotificationPreferenceExistsAsync(Sid, SystrayId, NotificationPriority.High));
            Assert.False(await preference.NotificationPreferenceExistsAsync("S-1-5-21-3000", SystrayId, NotificationPriority.Low));
        }

        private class InitializeParameters : IInitializePreferencePluginParameters
        {
            public ILog Log { get; init; }
            public Func<uint, string> GetSidForSessionIdFunc { get; init; }
            public Func<IPreference> GetPreferencePluginFunc { get; init; }
            public Func<INotificationPreference> GetNotificationPreferencePluginFunc { get; init; }
        }

        [Fact]
        public async Task AUsersFirstLogonCreatesTheDefaultNotificationPreference()
        {
            using TestAgent agent = new TestAgent();
            IPreference preferences = agent.Agent.PluginManager.FindPluginByType<IPreference>();
            using var plugin = new InitializePreferencePlugin(agent.Agent, new InitializeParameters
            {
                Log = agent.Agent.CreateLog("IniPrf"),
                GetSidForSessionIdFunc = sessionId => sessionId == 2 ? Sid : null,
                GetPreferencePluginFunc = () => preferences,
                GetNotificationPreferencePluginFunc = () => agent.Agent.PluginManager.FindPluginByType<INotificationPreference>(),
            });
            plugin.OnStartPlugin();

            agent.Agent.RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", this, new SessionChangeEventArgs(new SessionChangeInfo(SessionChangeEventType.SessionLogon, 2)));

            Guid notificationPreferenceId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");
            await TestAgent.WaitUntil(() => preferences.UserPreferenceExistAsync(Sid, notificationPreferenceId));
            Assert.True(JsonConvert.DeserializeObject<NotificationPreference>(await preferences.GetUserPreferenceAsync(Sid, notificationPreferenceId)).ReceiveNotifications);
        }

        [Fact]
        public async Task TheProtocolUriCarriesAShowPluginCommandAndTheProductListNeedsTheWindowsRegistry()
        {
            using TestAgent agent = new TestAgent();
            INotificationProtocolURI protocol = agent.Agent.PluginManager.FindPluginByType<INotificationProtocolURI>();
            Guid plugin = Guid.NewGuid();

            string uri = await protocol.BuildProtocolURI(new ProtocolParameters(plugin, "page=2", 3), new ProtocolInformation { ProtocolUri = "sytanix" });

            Assert.StartsWith("sytanix:", uri);
            using JsonDocument root = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(uri.Substring("sytanix:".Length))));
            using JsonDocument command = JsonDocument.Parse(root.RootElement.GetProperty("Parameters").GetString());
            using JsonDocument show = JsonDocument.Parse(command.RootElement.GetProperty("Data").GetString());
            Assert.Equal(plugin, show.RootElement.GetProperty("PluginId").GetGuid());
            Assert.Equal("page=2", show.RootElement.GetProperty("PluginParameter").GetString());

            // The installed products are read from HKLM; without a Windows registry the list is empty.
            Assert.Empty(await protocol.GetInstalledProtocolURIs());
        }
    }
}
