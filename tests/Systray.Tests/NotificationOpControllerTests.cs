using System.Collections.Concurrent;
using System.Globalization;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.NotificationPlugin;
using BELVEDOR.Systray.Interfaces;
using BELVEDOR.Systray.NotificationPlugin;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.Common;

namespace Systray.Tests
{
    /// <summary>
    /// 059's operation controller and response handler on the notification manager (033) of an agent running the
    /// storage, preference and manager plugins and <see cref="ResponsePlugin"/>.
    /// </summary>
    public sealed class NotificationOpControllerTests : IDisposable
    {
        private const string Sid = "S-1-5-21-4000";
        private static readonly Guid SystrayId = Guid.NewGuid();
        private static readonly Guid CustomPluginId = Guid.NewGuid();
        private static readonly NotificationDuration Duration = new NotificationDuration(DateTimeOffset.Now.AddMinutes(1), DateTimeOffset.Now.AddHours(1));
        private readonly Agent _agent;
        private readonly NotificationManagerPlugin _manager;
        private readonly ILog _log;

        public NotificationOpControllerTests()
        {
            _agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "UUE Components",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "Torritix.Client.Framework.Plugin.*.dll", "Systray.Tests.dll" },
            });
            using var started = new ManualResetEventSlim();
            _agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            _agent.StartThread();
            Assert.True(started.Wait(10000));
            _log = _agent.CreateLog("SysTest");
            _manager = new NotificationManagerPlugin(_agent, new NotificationPluginParameters(_agent, "NtfMgr", session => session == 1 ? Sid : null));
            AsyncDataAccessor<ICallerContext>.Instance.Set(new CallerContext { ClientName = "Systray", AgentId = SystrayId, SessionId = 1 });
        }

        public void Dispose() => _agent.StopThread();

        [Fact]
        public async Task EachFetchedOperationGoesToTheHandlerOfItsSourceType()
        {
            var pluginId = new Guid(ResponsePlugin.Id);
            var body = new BodyParameters { Title = "Title", Body = "Body" };
            ButtonParameters Button(string text) => new ButtonParameters { Text = text, Name = text, Arguments = new Dictionary<string, string> { ["action"] = text } };
            await _manager.NewNotificationAsync(pluginId, SystrayId, new LocaleBodyParameters(body), Duration, Sid, NotificationPriority.Normal, CancellationToken.None);
            await _manager.NewNotificationWithButtonsAsync(pluginId, SystrayId, new LocaleNewNotificationWithButtonsParameters(
                new NewNotificationWithButtonsParameters { BodyParameters = body, Button1Parameters = Button("Yes"), Button2Parameters = Button("No") }), Duration, Sid, NotificationPriority.Normal, CancellationToken.None);
            await _manager.NewProgressBarNotificationAsync(pluginId, SystrayId, new LocaleNewProgressBarParameters(
                new NewProgressBarParameters { BodyParameters = body, Status = "Downloading", Progress = 0.1 }), Duration, Sid, NotificationPriority.Normal, CancellationToken.None);
            await _manager.NewCustomNotificationAsync(pluginId, SystrayId, CustomPluginId, "{\"custom\":1}", Duration, Sid, NotificationPriority.Normal, CancellationToken.None);
            await _manager.NewCustomPopupAsync(pluginId, SystrayId, CustomPluginId, "{\"popup\":1}", Duration, Sid, NotificationPriority.Normal, CancellationToken.None);

            var display = new Display();
            var popups = new Popups();
            using var cts = new CancellationTokenSource();
            var pluginController = new SystrayNotificationPluginController(_log, _manager, cts.Token);
            var responses = new NotificationOpResponseHandler(_log, pluginController, _manager, new NotificationOpActivationStrategy(_log));
            var controller = new NotificationOpController(_log, pluginController, _manager, display, responses, new CustomPlugins(), popups, SystrayId);
            for (int i = 0; i < 6; i++)
            {
                await controller.GetNextAndProcessOperation();
            }

            Assert.Equal(new[] { "Display ToastNotificationSource", "Display ToastWithButtonNotificationSource", "Display ProgressBarNotificationSource", "DisplayCustom <toast>{\"custom\":1}</toast>" }, display.Calls);
            Assert.Equal(NotificationSourceType.AddCustomPopup, Assert.Single(popups.Calls));
        }

        [Fact]
        public async Task AUserActionWaitsUntilTheManagerRunsAndThenReachesTheServicePlugin()
        {
            using var cts = new CancellationTokenSource();
            var pluginController = new SystrayNotificationPluginController(_log, _manager, cts.Token);
            var responses = new NotificationOpResponseHandler(_log, pluginController, _manager, new NotificationOpActivationStrategy(_log));
            var plugin = _agent.PluginManager.FindPluginByType<ResponsePlugin>();

            await responses.SendNotificationOperationActivatedAsync(new UserAction(new Guid(ResponsePlugin.Id), Guid.NewGuid(), Sid, new Dictionary<string, string> { ["action"] = "Yes" }));
            Assert.Empty(plugin.UserActions);

            _manager.OnStartPlugin();
            for (int i = 0; i < 50 && plugin.UserActions.IsEmpty; i++)
            {
                await Task.Delay(100);
            }

            Assert.Equal("Yes", Assert.Single(plugin.UserActions).ActivationData["action"]);
        }

        private sealed class Display : INotificationOpDisplayHandler
        {
            public List<string> Calls { get; } = new();
            public bool NotificationsAllowed => true;
            public ResultType DisplayNotificationOperation(INotificationOperation op) => Call($"Display {op.NotificationSourceType}");
            public ResultType DisplayCustomNotificationOperation(INotificationOperation op, NewCustomNotificationResult customOpResult) => Call($"DisplayCustom {customOpResult.XmlPayload}");
            public ResultType UpdateNotificationOperation(INotificationOperation op) => Call($"Update {op.NotificationSourceType}");
            public ResultType UpdateCustomNotificationOperation(INotificationOperation op, UpdateCustomNotificationResult updateOpResult) => Call("UpdateCustom");
            public ResultType RemoveNotificationOperation(INotificationOperation op) => Call("Remove");

            private ResultType Call(string call)
            {
                Calls.Add(call);
                return ResultType.Success;
            }
        }

        private sealed class Popups : ICustomPopupOpController
        {
            public List<NotificationSourceType> Calls { get; } = new();

            public Task<ResultType?> ProcessPopupOperationAsync(INotificationOperation op)
            {
                Calls.Add(op.NotificationSourceType);
                return Task.FromResult<ResultType?>(ResultType.Success);
            }
        }

        private sealed class CustomPlugins : ICustomNotificationPluginContainer, ICustomNotificationPlugin
        {
            public void AddCustomNotificationPlugin(ICustomNotificationPlugin customNotificationPlugin) { }
            public ICustomNotificationPlugin GetCustomNotificationPlugin(Guid pluginGuid) => pluginGuid == CustomPluginId ? this : null;
            public NewCustomNotificationResult NewCustomNotification(Guid notificationId, string customNotification, CultureInfo locale) => new NewCustomNotificationResult($"<toast>{customNotification}</toast>");
            public UpdateCustomNotificationResult UpdateCustomNotification(Guid notificationId, string customNotification) => null;
        }
    }

    /// <summary>
    /// A service plugin that takes back its users' actions.
    /// </summary>
    [Plugin(Id, "Systray Test Response Plugin", PluginOrderGroupType.Normal)]
    public class ResponsePlugin : BaseAgentPlugin, INotificationResponse
    {
        public const string Id = "{5D0C7A3E-2B8F-4E61-9C3A-7F1E2D4B6A80}";

        public ResponsePlugin(IAgent agent) : base(agent, nameof(ResponsePlugin))
        {
        }

        public ConcurrentQueue<UserAction> UserActions { get; } = new();

        public ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            UserActions.Enqueue(userAction);
            return ValueTask.CompletedTask;
        }

        public ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken) => ValueTask.CompletedTask;
    }
}
