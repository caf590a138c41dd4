using Torritix.Client.Framework.Agent;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Analytics.Tests;

public class CableAlerterTests
{
    [Fact]
    public void TwoCableSamplesOfDifferentStatesRaiseAStatusChangeAlert()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = new[] { "Torritix.TechHub.Plugins.CableAlerter.dll" }
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        IAlerter alerter = agent.PluginManager.FindPluginByType<IAlerter>();
        var now = DateTimeOffset.UtcNow;
        SampleData Sample(CableState state, int minutesAgo) =>
            new(new CollectionDatatypeItem<CableInfo>(new CableInfo { Name = "USB-C", CurrentState = state }, new ItemId("USB-C"), now.AddMinutes(-minutesAgo)), RetrievalOptions.Range);
        var client = ClientAppId.New();

        var alerts = alerter.RunAlert(new CableStatusChangeAlert().Metadata.DatatypeId, ItemId.All,
            new Dictionary<ClientAppId, IAlertParameters> { [client] = new CableStatusChangeAlertParameters() },
            new Dictionary<Type, IEnumerable<SampleData>> { [typeof(CableInfo)] = new[] { Sample(CableState.Disconnected, 1), Sample(CableState.Connected, 5) } },
            default);

        var alert = ((AlertDatatypeItem<CableStatusChangeAlert>)alerts[client].Single().Item2).Data;
        Assert.Equal(("USB-C", CableState.Connected, CableState.Disconnected), (alert.Name, alert.PreviousState, alert.CurrentState));
        agent.StopThread();
    }
}
