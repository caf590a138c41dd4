using System;
using System.IO;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Link;

namespace RalveZa.Endpoint
{
    /// <summary>
    /// What the RalveZa agent process sets up around its agent: the product's data folder and service logging
    /// (Initialize), and the command router its clients reach (CreateAsync).
    /// </summary>
    public sealed class AgentEnvironment : IDisposable
    {
        private readonly CommandRouterId _CommandRouterId;
        private CommandRouterServer _Server;

        public AgentEnvironment(CommandRouterId commandRouterId)
        {
            _CommandRouterId = commandRouterId;
        }

        public void Initialize(string productName)
        {
            ApplicationData.Initialize(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), productName));
            Directory.CreateDirectory(ApplicationData.LocalFolder);
            RalveZa.Environment.Log.Configure();
        }

        /// <summary>
        /// Serves the command router for <paramref name="agent"/>; completes when the agent's plugins have started.
        /// </summary>
        public Task CreateAsync(IAgent agent)
        {
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            agent.PluginManager.PluginsStarted += (sender, e) => started.TrySetResult(true);
            _Server = new CommandRouterServer(_CommandRouterId, ServiceCommandRouter.For(agent));
            _Server.Start();
            return started.Task;
        }

        public void Dispose()
        {
            _Server?.Dispose();
        }
    }
}
