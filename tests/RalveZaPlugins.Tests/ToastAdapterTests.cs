using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPlugins.Tests
{
    /// <summary>
    /// A plugin that sends toasts: hears its toast's id and the user's action on it.
    /// </summary>
    [PluginInfo("7A2E5B9C-1D3F-4E6A-8B7C-5D4E3F2A1B09", "ToastOwnerTestPlugin", Version = "1.0")]
    public sealed class ToastOwnerTestPlugin : Plugin<ToastOwnerTestPlugin>, IDiscreteGraphics, IToastResponse
    {
        public ToastOwnerTestPlugin(IAgent agent) : base(agent)
        {
        }

        public ConcurrentQueue<string> Responses { get; } = new ConcurrentQueue<string>();

        public ConcurrentQueue<ActionInfo> Actions { get; } = new ConcurrentQueue<ActionInfo>();

        public void OnNotificationResponse(string contractName, string friendlyName, string notificationId) => Responses.Enqueue($"{contractName}/{friendlyName}/{notificationId}");

        public void OnNotificationOperationAcknowledged(string notificationId, string operationType) => Responses.Enqueue(operationType);

        protected override void OnUserAction(ActionInfo actionInfo) => Actions.Enqueue(actionInfo);
    }

    [Collection("Agent")]
    public class ToastAdapterTests
    {
        [Fact]
        public void QueuedToastGoesToTheNotificationManagerAndItsActivationBackToTheOwningPlugin()
        {
            using var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "ToastAdapterTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "Toast", "ToastAdapter", "NotificationManager", "SecureStorage" }.Select(name => $"Torritix.Client.Framework.Plugin.{name}.dll").Append("RalveZaPlugins.Tests.dll").ToArray(),
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            Assert.True(started.Wait(20000));
            try
            {
                IToast toast = ServiceCommandRouter.For(agent).Get<IToast>(null);
                var model = new ActionCenterNotificationModel { FriendlyName = "OwnerToast", Contract = nameof(IDiscreteGraphics), Expiry = TimeSpan.FromHours(1) };

                Assert.Equal(ToastAddRemoveResult.Ok, toast.Add(model));

                string response = null;
                Assert.True(SpinWait.SpinUntil(() => ToastOwnerTestPlugin.Instance.Responses.TryPeek(out response), 10000));
                Assert.StartsWith("IDiscreteGraphics/OwnerToast/", response);
                Assert.Empty(toast.GetList());

                var activation = new Dictionary<string, string> { ["ToastId"] = model.Id.ToString(), ["ContractName"] = nameof(IDiscreteGraphics), ["FriendlyName"] = "OwnerToast", ["Action"] = "Open" };
                var adapter = (INotificationResponse)agent.PluginManager.FindPluginByGuid(new Guid("183DD02B-285C-4693-BE3E-245F43023353"));
                adapter.NotificationActivated(new UserAction(Guid.Empty, Guid.Parse(response.Split('/')[2]), null, activation), CancellationToken.None);

                ActionInfo action = null;
                Assert.True(SpinWait.SpinUntil(() => ToastOwnerTestPlugin.Instance.Actions.TryPeek(out action), 10000));
                Assert.Equal("Open", action.Action);
                Assert.Equal("OwnerToast", action.FriendlyName);
            }
            finally
            {
                agent.StopThread();
            }
        }
    }
}
