using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Xunit;

namespace TechHub.Tests;

public class DatatypeTests
{
    [Fact]
    public void DatatypeMessageRoundTripsThroughItsParser()
    {
        var sent = new PowerSourceChangeEvent
        {
            Timestamp = Timestamp.FromDateTime(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc)),
            StateChange = PowerStatus.DC,
        };

        var received = PowerSourceChangeEvent.Parser.ParseFrom(sent.ToByteArray());

        Assert.Equal(sent, received);
        Assert.Equal(PowerStatus.DC, received.StateChange);
    }

    [Fact]
    public void DescriptorsOf046MatchTheGeneratedMessages()
    {
        // FromGeneratedCode binds 046's descriptor to the message classes by property name.
        var message = SystemInformationReflection.Descriptor.MessageTypes.Single();

        Assert.Equal(typeof(SystemInformation), message.ClrType);
        Assert.Equal(SystemInformation.Descriptor.Fields.InFieldNumberOrder().Select(f => (f.FieldNumber, f.FieldType)),
                     message.Fields.InFieldNumberOrder().Select(f => (f.FieldNumber, f.FieldType)));
    }

    [Fact]
    public void VaultFindsEachFlavorByIdAndByName()
    {
        var collection = new PowerSource().Metadata;
        var analysis = new BatteryAnalysis().Metadata;
        var alert = new BatteryLargeDropCapacityAlert().Metadata;

        Assert.Same(collection, DatatypeMetadataVault.GetMetadata(collection.DatatypeId));
        Assert.Same(analysis, DatatypeMetadataVault.GetMetadata("batteryanalysis"));
        Assert.Equal(alert.DatatypeId, DatatypeMetadataVault.GetDatatypeId("BatteryLargeDropCapacityAlert"));
        Assert.Equal(DatatypeFlavor.Collection, DatatypeMetadataVault.GetDatatypeFlavor(collection.DatatypeId));
        Assert.Equal(DatatypeFlavor.Analysis, DatatypeMetadataVault.GetDatatypeFlavor(analysis.DatatypeId));
        Assert.True(DatatypeMetadataVault.IsAlertDatatype(alert.DatatypeId));
        Assert.False(DatatypeMetadataVault.IsCollectionDatatype(alert.DatatypeId));
        Assert.Null(DatatypeMetadataVault.GetDatatypeId("NoSuchDatatype"));
    }
}

public class ClientInformationTests
{
    [Fact]
    public void ClientInformationRoundTripsThroughJson()
    {
        var sent = new ClientInformation(new Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"), "Sample App", "1.2.3");

        var received = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientInformation>(Newtonsoft.Json.JsonConvert.SerializeObject(sent));

        Assert.Equal(sent.ClientAppId, received.ClientAppId);
        Assert.Equal("Sample App", received.ApplicationName);
        Assert.Equal("1.2.3", received.ApplicationVersion);
    }
}
