using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class LogicalDriveStaticInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{4d1b7e52-93a6-4f0c-8b2d-6e5a1c7f3d94}"), "LogicalDriveStaticInfo", CommonValues.Version1, CommodityType.System,
        "InstrumentationProfileSchema.proto", DatatypeState.Active, CollectionTrigger.Startup, Volatility.Low,
        TimeSpan.FromDays(1), TimeSpan.FromSeconds(15)) { Description = "Logical drive configuration" };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class LogicalDriveDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{a83f2c17-5e49-4d6b-9c01-2b7e8d4f6a35}"), "LogicalDriveDynamicInfo", CommonValues.Version1, CommodityType.System,
        "InstrumentationProfileSchema.proto", DatatypeState.Active, CollectionTrigger.OnDemand, Volatility.High,
        TimeSpan.FromHours(1), TimeSpan.FromSeconds(15)) { Description = "Logical drive usage" };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class BiosEventData : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{6f9c3a84-1d27-4e5b-a6c8-0e4b9d2f7c13}"), "BiosEventData", CommonValues.Version1, CommodityType.System,
        "InstrumentationProfileSchema.proto", DatatypeState.Active, CollectionTrigger.OnDemand, Volatility.High,
        TimeSpan.Zero, TimeSpan.FromSeconds(15)) { Description = "BIOS events" };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
