using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class DockInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{5b2e8f41-9c3d-4a67-8e15-2d7f4c9a6b03}",
        nameof(DockInfo), CommodityType.System, "DockSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class DockStateEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{c7a14d92-6e3b-4f85-b1d0-8a5e2c7f9d16}",
        nameof(DockStateEvent), CommodityType.System, "DockSchema.proto", CollectionTrigger.Event);
}
