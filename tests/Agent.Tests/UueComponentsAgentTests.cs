using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.Common;
using Torritix.UUE.CoreInterfaces;
using Torritix.UUE.CoreInterfaces.Video;
using Xunit;

namespace Agent.Tests
{
    public class UueComponentsAgentTests
    {
        private static readonly string[] Plugins = { "CommonServicePlugin", "NotificationPlugin", "VideoServicePlugin" };

        [Fact]
        public void ServiceStartRunsItsPluginsAndStopsCleanlyOnSigterm()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Torritix.UUE.CoreSubAgent.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            using Process process = Process.Start(start);
            string output = string.Empty;
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                output += line + "\n";
                if (line.Contains("Agent started"))
                {
                    break;
                }
            }

            Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
            output += process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(20000));

            Assert.Equal(0, process.ExitCode);
            // BradburyAPIPlugin loads but waits for the Platinum client request handler, which is not in this build.
            foreach (string plugin in Plugins)
            {
                Assert.Contains($"Started plugin {plugin}", output);
                Assert.Contains($"Stopped plugin {plugin}", output);
            }
        }

        [Fact]
        public async Task PluginsAreFoundByPublishedInterfaceAndVideoEventsReachSubscribers()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            using ManualResetEventSlim started = new ManualResetEventSlim();
            using Torritix.Client.Framework.Agent.Agent agent = new Torritix.Client.Framework.Agent.Agent(Config(folder, "Torritix.UUE.CoreSubAgent.dll", "Agent.Tests.dll"));
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            Assert.True(started.Wait(10000));

            IVideoService video = agent.PluginManager.FindPluginByType<IVideoService>();
            Assert.NotNull(agent.PluginManager.FindPluginByType<ICommonService>());
            Assert.NotNull(agent.PluginManager.FindPluginByType<ITitanNotification>());
            using ManualResetEventSlim applied = new ManualResetEventSlim();
            video.ApplicationColorApplied += (_, _) => applied.Set();
            video.RaiseApplicationColorAppliedEvent();
            Assert.True(applied.Wait(5000));

            agent.StopThread();
            Assert.IsType<PluginStoppedCondition>(await ((IFrameworkPluginConditionNotification)video).CurrentConditionAsync());

            // A plugin whose required plugin is not there is neither started nor found, and the log says why.
            Assert.Null(agent.PluginManager.FindPluginByType<RequiresMissingPlugin>());
            Assert.False(RequiresMissingPlugin.Started);
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Logs")).Single());
            Assert.Contains($"Plugin RequiresMissingPlugin is not started: it requires plugin {RequiresMissingPlugin.MissingId}, which is not loaded", log);
        }

        private static UnifiedAgentConfigWindows Config(string folder, params string[] wildcards)
            => new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "UUE Components",
                AgentDataDirectory = folder,
                LogPrefixName = "Test",
                PluginWildcards = wildcards,
            };
    }

    [Plugin("{C1D0A64A-3B4E-4A35-9E0B-4C1B7D7A9F21}", "RequiresMissingPlugin")]
    [PluginRequires(Id = MissingId, Version = "1.0.0")]
    public class RequiresMissingPlugin : BaseAgentPlugin
    {
        public const string MissingId = "{5B0E2C8D-1F7A-4E55-8D3C-2A6F9E1B4C70}";

        public RequiresMissingPlugin(IAgent agent) : base(agent, nameof(RequiresMissingPlugin))
        {
        }

        public static bool Started { get; private set; }

        protected override void OnPluginStarting() => Started = true;
    }
}
