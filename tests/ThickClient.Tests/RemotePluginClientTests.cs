using Torritix.UnifiedAgent.RemotePlugin.Client.Console;
using Torritix.UnifiedAgent.RemotePlugin.Common;
using Torritix.UnifiedAgent.RemotePlugin.Interfaces;

namespace ThickClient.Tests;

/// <summary>016: the plugins a console publishes to the agent, and the console plugin generated for a published one.</summary>
public class RemotePluginClientTests
{
    [Fact]
    public void ConsoleAlwaysPublishesTheSubAgentControlPlugins()
    {
        var own = Guid.NewGuid();

        var config = new UnifiedAgentConsoleConfig(Guid.NewGuid(), "UUE") { PluginsToPublish = new List<Guid> { own } };

        Assert.Equal(new[] { own, new Guid("{81A4954E-309F-469C-8999-F8204F503245}"), new Guid("{D2CA9267-AFA8-45AA-82F4-9BC36031E4A3}") }, config.PluginsToPublish);
    }

    [Fact]
    public void PublishedPluginBecomesAConsolePluginCarryingItsFileVersion()
    {
        var console = new FakeConsole { ConsoleConfig = new UnifiedAgentConsoleConfig(Guid.NewGuid(), "UUE") };
        var published = new PluginManagement(new PublishedPluginInfo { PluginId = Guid.NewGuid(), Name = "Audio", FileVersion = "4.1.7" });

        Type type = Assert.Single(new DynamicConsolePluginGenerator(console, new AgentDeets(), null, Path.GetTempPath(), published, new NullLog()).Generate());

        var plugin = Assert.IsAssignableFrom<ConsoleDynamicPlugin>(Activator.CreateInstance(type, console));
        Assert.Equal("4.1.7", plugin.FileVersion);
    }

    private sealed class PluginManagement(params PublishedPluginInfo[] plugins) : IPluginManagement
    {
        public IReadOnlyList<PublishedPluginInfo> PublishedPlugins => plugins;
    }
}
