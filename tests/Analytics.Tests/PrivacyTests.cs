using Torritix.RENLABEX.PrivacyPlugin.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Analytics.Tests;

public class PrivacyTests
{
    [Fact]
    public async Task AnonymizeReplacesTheListedPiiFieldsWithHashesAndLeavesTheRest()
    {
        using var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = new[] { "Torritix.RENLABEX.PrivacyPlugin.dll" }
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        IPrivacy privacy = agent.PluginManager.FindPluginByType<IPrivacy>();

        var info = new SystemInformation { Hostname = "host-1", AssetTag = "A-42", Name = "Laptop" };
        var systemUnit = new PayloadUnit(info.Metadata.DatatypeId, new[] { new CollectionDatatypeItem<SystemInformation>(info, ItemId.All, DateTimeOffset.UtcNow) });
        var otherUnit = new PayloadUnit(new BatteryStaticData().Metadata.DatatypeId, Array.Empty<IDatatypeItem>());
        var data = new TransmissionData(new ClientInformation(ClientAppId.New(), "app", "1.0"), null, new[] { systemUnit, otherUnit });

        TransmissionDataUnit result = await privacy.AnonymizeAsync(new TransmissionDataUnit(data, TransmissionId.New(), DateTimeOffset.UtcNow));

        var anonymized = SystemInformation.Parser.ParseFrom(result.PayloadUnits.First().Content.Single().SerializedBlob);
        Assert.Matches("^[0-9a-f]{64}$", anonymized.Hostname);
        Assert.Matches("^[0-9a-f]{64}$", anonymized.AssetTag);
        Assert.NotEqual(anonymized.Hostname, anonymized.AssetTag);
        Assert.Equal("Laptop", anonymized.Name);
        Assert.Same(otherUnit, result.PayloadUnits.Last());
        agent.StopThread();
    }
}
