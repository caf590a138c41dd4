using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Xunit;

namespace TechHub.Tests;

public class CollectorTests
{
    [Fact]
    public void CollectDataCallsTheCollectionMethodOfTheDatatype()
    {
        var collector = new PowerTestCollector();
        var powerSource = new PowerSource().Metadata.DatatypeId;
        var battery = new BatteryStaticData().Metadata.DatatypeId;

        Assert.Equal(new[] { powerSource, battery }.OrderBy(i => i.Value),
                     collector.GetDatatypeMetadata().Select(m => m.DatatypeId).OrderBy(i => i.Value));
        var item = Assert.Single(collector.CollectData(battery, new ItemId("Primary"), CancellationToken.None)!);
        Assert.Equal(42, BatteryStaticData.Parser.ParseFrom(item.SerializedBlob).SerialNumber);
        Assert.Equal("Primary", item.ItemId.Value);
        Assert.Equal(PowerStatus.AC, PowerSource.Parser.ParseFrom(
            Assert.Single(collector.CollectData(powerSource, ItemId.All, CancellationToken.None)!).SerializedBlob).State);
        Assert.Throws<DtpException>(() => collector.CollectData(new PowerPlan().Metadata.DatatypeId, ItemId.All, CancellationToken.None));
    }
}

[DtpPlugin("{6f3e2d1c-0b9a-4877-a665-5e4d3c2b1a09}", "Power Test Collector", "Collects power data for the tests")]
public class PowerTestCollector : BaseCollectorPlugin
{
    public PowerTestCollector() : base(nameof(PowerTestCollector))
    {
    }

    [CollectionMethod]
    public List<CollectionDatatypeItem<PowerSource>> CollectPowerSource(ItemId itemId, CancellationToken ct)
        => [new(new PowerSource { State = PowerStatus.AC }, itemId, DateTimeOffset.UtcNow)];

    [CollectionMethod]
    public List<CollectionDatatypeItem<BatteryStaticData>> CollectBatteryStaticData(ItemId itemId, CancellationToken ct)
        => [new(new BatteryStaticData { SerialNumber = 42 }, itemId, DateTimeOffset.UtcNow)];
}
