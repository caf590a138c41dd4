using DT.Alerter.Storage;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Xunit;

namespace Analytics.Tests;

public class StorageAlerterTests
{
    [Fact]
    public void OnlyAHardDriveWhoseSpinUpTimeReachedItsThresholdAlerts()
    {
        var client = ClientAppId.New();
        SampleData Drive(string name, uint normal, bool ssd) => new(new CollectionDatatypeItem<SmartDynamicInfo>(new SmartDynamicInfo
        {
            Name = name, SpinUpTime = new SmartAttributeDetail { Normal = normal, Threshold = 21 },
            WearLevelingCount = ssd ? new SmartAttributeDetail { Normal = 90 } : null
        }, new ItemId(name), DateTimeOffset.UtcNow), RetrievalOptions.Newest);

        var alerts = new StorageAlerter(null!).RunAlert(new StorageAlert().Metadata.DatatypeId, ItemId.All,
            new Dictionary<ClientAppId, IAlertParameters> { [client] = new StorageAlertParameters() },
            new Dictionary<Type, IEnumerable<SampleData>> { [typeof(SmartDynamicInfo)] = [Drive("HDD0", 20, false), Drive("HDD1", 22, false), Drive("SSD0", 20, true)] },
            default);

        var alert = (AlertDatatypeItem<StorageAlert>)alerts[client].Single().Item2;
        Assert.Equal((new ItemId("HDD0"), Alert.SpinUpTimeTooHigh), (alert.ItemId, alert.Data.Alert));
        Assert.Contains("HDD0", alert.Data.Message);
    }
}
