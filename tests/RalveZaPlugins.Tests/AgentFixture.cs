using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPlugins.Tests
{
    /// <summary>
    /// One agent hosting the RalveZa plugin assemblies beside the tests, as the RalveZa sub-agent loads them, without
    /// the notification manager (the toast adapter would hand the queued toasts on to it).
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public AgentFixture()
        {
            DataFolder = Directory.CreateTempSubdirectory().FullName;
            ApplicationData.Initialize(DataFolder);
            string extracted = Directory.CreateDirectory(Path.Combine(ApplicationData.EnvironmentFolder, "AppConfig", "Extracted")).FullName;
            File.WriteAllText(Path.Combine(extracted, "UIStickies.xml"), "<UIStickies><Group><Sticky ID=\"Welcome\" Category=\"Home\" Duration=\"30\" /></Group></UIStickies>");
            Agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPluginsTests",
                AgentDataDirectory = DataFolder,
                PluginWildcards = Plugins,
            });
            using var started = new ManualResetEventSlim();
            Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            Agent.StartThread();
            Assert.True(started.Wait(20000));
        }

        public static readonly string[] Plugins = new[] { "Toast", "ToastAdapter", "Privacy", "Collaboration", "VoipApps", "CollaborationTouchpad", "LorveVan" }
            .Select(name => $"Torritix.Client.Framework.Plugin.{name}.dll").Append("Torritix.RalveZa.Plugin.DtpAdapter.dll").Append("RalveZaPlugins.Tests.dll").ToArray();

        public string DataFolder { get; }

        public Torritix.Client.Framework.Agent.Agent Agent { get; }

        /// <summary>
        /// The contract through the command router's service proxy.
        /// </summary>
        public T Get<T>() where T : IContract => ServiceCommandRouter.For(Agent).Get<T>(null);

        public void Dispose()
        {
            Agent.StopThread();
            Agent.Dispose();
        }
    }

    [CollectionDefinition("Agent")]
    public sealed class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
