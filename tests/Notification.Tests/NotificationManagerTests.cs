using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.NotificationPlugin;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.UUE.CoreInterfaces;
using Xunit;

namespace Notification.Tests
{
    public class NotificationManagerTests
    {
        private const string Sid = "S-1-5-21-1000";
        private static readonly Guid SystrayId = new Guid("{827D5FED-4299-4FF0-859B-FB624A41180E}");
        private static readonly Guid PluginId = new Guid(ResponsePlugin.Id);
        private static readonly NotificationDuration Duration = new NotificationDuration(DateTimeOffset.Now.AddMinutes(1), DateTimeOffset.Now.AddHours(1));

        /// <summary>The manager as the agent builds it, with the systray's session belonging to <see cref="Sid"/>.</summary>
        private static NotificationManagerPlugin Manager(TestAgent agent)
        {
            var manager = new NotificationManagerPlugin(agent.Agent, new NotificationPluginParameters(agent.Agent, "NtfMgr", sessionId => sessionId == 1 ? Sid : null));
            AsyncDataAccessor<ICallerContext>.Instance.Set(new CallerContext { ClientName = "Systray", AgentId = SystrayId, SessionId = 1 });
            return manager;
        }

        private static ButtonParameters Button(string text) => new ButtonParameters { Text = text, Name = text, Arguments = new Dictionary<string, string> { ["action"] = text } };

        [Fact]
        public async Task AServicePluginsButtonNotificationReachesTheSystrayInItsLanguageAndTheUserActionGoesBackToThePlugin()
        {
            using TestAgent agent = new TestAgent();
            NotificationManagerPlugin manager = Manager(agent);
            ResponsePlugin plugin = agent.Agent.PluginManager.FindPluginByType<ResponsePlugin>();
            var english = new NewNotificationWithButtonsParameters { BodyParameters = new BodyParameters { Title = "Update", Body = "Ready" }, Button1Parameters = Button("Install"), Button2Parameters = Button("Later") };
            var french = new NewNotificationWithButtonsParameters { BodyParameters = new BodyParameters { Title = "Mise à jour", Body = "Prête" }, Button1Parameters = Button("Installer"), Button2Parameters = Button("Plus tard") };

            var locale = new LocaleNewNotificationWithButtonsParameters(english, new() { [new CultureInfo("fr")] = french });

            // The service plugin (034) hands the request to the agent's manager, which stores it; the systray's
            // manager reads it from storage.
            ITitanNotification titan = agent.Agent.PluginManager.FindPluginByType<ITitanNotification>();
            Guid id = Guid.Empty;
            await TestAgent.WaitUntil(async () => (id = await titan.NewNotificationWithButtons(PluginId, locale, Duration, Sid, CancellationToken.None)) != Guid.Empty);

            INotificationOperation operation = await manager.GetNextNotificationOperationAsync(new CultureInfo("fr-CA"), CancellationToken.None);
            Assert.Equal(id, operation.NotificationParameters.NotificationId);
            Assert.Equal(NotificationSourceType.ToastWithButtonNotificationSource, operation.NotificationSourceType);
            Assert.Equal("Installer", operation.Button1Parameter.Text);
            Assert.Null(await manager.GetNextNotificationOperationAsync(new CultureInfo("fr-CA"), CancellationToken.None));

            await manager.NotificationOperationAcknowledgedAsync(new OperationResult(PluginId, id, Sid, NotificationOperationType.NewNotification, ResultType.Success), CancellationToken.None);
            await manager.NotificationActivatedAsync(new UserAction(PluginId, id, Sid, new Dictionary<string, string> { ["action"] = "Installer" }), CancellationToken.None);
            Assert.Equal(ResultType.Success, Assert.Single(plugin.Results).ResultType);
            Assert.Equal("Installer", Assert.Single(plugin.UserActions).ActivationData["action"]);

            // Once the user has acted, the removal is not sent to that user.
            await manager.RemoveNotificationAsync(PluginId, SystrayId, id, Sid, NotificationPriority.Normal, CancellationToken.None);
            manager.StopSession(Sid);
            Assert.Null(await manager.GetNextNotificationOperationAsync(CultureInfo.InvariantCulture, CancellationToken.None));
        }

        [Fact]
        public async Task AfterARestartTheSystrayGetsOnlyWhatItHasNotAcknowledged()
        {
            using TestAgent agent = new TestAgent();
            NotificationManagerPlugin manager = Manager(agent);
            var progress = new NewProgressBarParameters { BodyParameters = new BodyParameters { Title = "Download", Body = "App" }, Status = "Downloading", Progress = 0.1 };
            Guid id = await manager.NewProgressBarNotificationForAllSidsAsync(PluginId, SystrayId, new LocaleNewProgressBarParameters(progress), Duration, NotificationPriority.High, CancellationToken.None);
            Assert.Equal(NotificationOperationType.NewNotification, (await manager.GetNextNotificationOperationAsync(CultureInfo.InvariantCulture, CancellationToken.None)).NotificationOperationType);
            await manager.NotificationOperationAcknowledgedAsync(new OperationResult(PluginId, id, Sid, NotificationOperationType.NewNotification, ResultType.Success), CancellationToken.None);
            await manager.UpdateProgressBarNotificationForAllSidsAsync(PluginId, SystrayId, id,
                new LocaleUpdateProgressBarParameters(new UpdateProgressBarParameters { Status = "Downloading", Progress = 0.5 }), NotificationPriority.High, CancellationToken.None);

            NotificationManagerPlugin restarted = Manager(agent);
            INotificationOperation update = await restarted.GetNextNotificationOperationAsync(CultureInfo.InvariantCulture, CancellationToken.None);
            Assert.Equal(NotificationSourceType.UpdateProgressBarNotificationSource, update.NotificationSourceType);
            Assert.Equal(0.5, update.Progress);
            Assert.Null(await restarted.GetNextNotificationOperationAsync(CultureInfo.InvariantCulture, CancellationToken.None));

            await restarted.RemoveNotificationForAllSidsAsync(PluginId, SystrayId, id, NotificationPriority.High, CancellationToken.None);
            Assert.Equal(NotificationSourceType.RemoveNotificationSource, (await restarted.GetNextNotificationOperationAsync(CultureInfo.InvariantCulture, CancellationToken.None)).NotificationSourceType);

            await Assert.ThrowsAsync<NotificationPluginException>(() => restarted.RemoveNotificationForAllSidsAsync(PluginId, SystrayId, Guid.NewGuid(), NotificationPriority.High, CancellationToken.None));
        }

        [Fact]
        public async Task AResponseForAPluginThatIsNotThereWaitsInStorageUntilItIs()
        {
            using TestAgent agent = new TestAgent();
            NotificationManagerPlugin manager = Manager(agent);
            Guid absent = Guid.NewGuid();
            await manager.NotificationActivatedAsync(new UserAction(absent, Guid.NewGuid(), Sid, new Dictionary<string, string>()), CancellationToken.None);

            Assert.Single(await new UserActionStorage(() => agent.Agent.PluginManager.FindPluginByType<Torritix.Client.Framework.Plugin.SecureStorage.Interfaces.ISecureDataStorageAsync>(), agent.Agent.CreateLog("t")).GetAllAsync());
        }
    }
}
