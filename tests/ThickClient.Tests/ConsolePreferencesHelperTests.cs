using BELVEDOR.ConsolePreferencesHelperPlugin;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.UnifiedAgent.Common;

namespace ThickClient.Tests;

/// <summary>119 reaches the preference plugin of an agent (with its secure storage) through the console.</summary>
public class ConsolePreferencesHelperTests
{
    [Fact]
    public async Task MachinePreferenceNeverSetIsAbsentAndReadingItFails()
    {
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "UUE Components",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = new[] { "Torritix.Client.Framework.Plugin.*.dll" },
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var console = new FakeConsole();
            console.Plugins.Add(agent.PluginManager.FindPluginByType<IPreferenceUnelevated>());
            var helper = new ConsolePreferenceHelperPlugin(console);
            var id = Guid.NewGuid();

            Assert.False(await helper.SystemPreferenceExist(id));
            await Assert.ThrowsAsync<GetConsolePreferenceHelperException>(() => helper.GetSystemPreference<int>(id));
        }
        finally
        {
            agent.StopThread();
        }
    }
}
