using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

// Metadata of the datatypes the TechHub collectors (010, 013, 029, 066, 069, 110, 140 ...) produce.
internal static class CollectedDatatype
{
    internal static CollectionDatatypeMetadata Create(string id, string name, CommodityType commodity, string schemaFile,
        CollectionTrigger trigger, Volatility volatility = Volatility.Low)
        => new(new(id), name, new Version(1, 0, 0, 0), commodity, schemaFile, DatatypeState.Active, trigger, volatility,
               TimeSpan.FromHours(24), TimeSpan.FromSeconds(15));
}

public sealed partial class KeyboardData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{0c2d1e7a-5b9f-4e2a-9a61-2f4d8b3c7e10}",
        nameof(KeyboardData), CommodityType.System, "KeyboardDataSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class EpsaLog : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{7e4b2c91-3d5a-4f68-b0c2-9a1e6d3f5b27}",
        nameof(EpsaLog), CommodityType.System, "EpsaLogSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class FreefallSensorReading : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{b3f0c2a4-6e17-4d92-8c5b-1a7e9d40f263}",
        nameof(FreefallSensorReading), CommodityType.System, "FreefallSensorSchema.proto", CollectionTrigger.Event);
}

public sealed partial class FreefallSensorInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{5d8a1e6c-2b94-4f37-a0d1-c6e3f87b9a15}",
        nameof(FreefallSensorInfo), CommodityType.System, "FreefallSensorSchema.proto", CollectionTrigger.Startup);
}
