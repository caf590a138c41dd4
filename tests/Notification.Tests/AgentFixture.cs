using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Notification.Tests
{
    /// <summary>
    /// An agent running the secure storage, preference and notification manager assemblies and the test's
    /// response plugin, on a fresh data folder.
    /// </summary>
    public sealed class TestAgent : IDisposable
    {
        public TestAgent()
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            Agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "UUE Components",
                AgentDataDirectory = Folder,
                LogPrefixName = "Test",
                PluginWildcards = new[] { "Torritix.Client.Framework.Plugin.*.dll", "Torritix.UnifiedAgent.SubAgentControl.dll", "Torritix.UUE.CoreSubAgent.dll", "Notification.Tests.dll" },
            });
            using ManualResetEventSlim started = new ManualResetEventSlim();
            Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            Agent.StartThread();
            Assert.True(started.Wait(10000));
        }

        public string Folder { get; }

        public Agent Agent { get; }

        public void Dispose() => Agent.StopThread();

        public static async Task WaitUntil(Func<Task<bool>> condition)
        {
            bool met = false;
            for (int i = 0; i < 100 && !(met = await condition()); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(met);
        }
    }

    /// <summary>
    /// A service plugin that asks for notifications and takes back its users' clicks and results.
    /// </summary>
    [Plugin(Id, "Test Response Plugin", PluginOrderGroupType.Normal)]
    public class ResponsePlugin : BaseAgentPlugin, INotificationResponse
    {
        public const string Id = "{0B7F3E55-6C2A-4F0D-9A41-3E8C5D7B2A19}";

        public ResponsePlugin(IAgent agent) : base(agent, nameof(ResponsePlugin))
        {
        }

        public ConcurrentQueue<UserAction> UserActions { get; } = new();

        public ConcurrentQueue<OperationResult> Results { get; } = new();

        public ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            UserActions.Enqueue(userAction);
            return ValueTask.CompletedTask;
        }

        public ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken)
        {
            Results.Enqueue(operationResult);
            return ValueTask.CompletedTask;
        }
    }
}
