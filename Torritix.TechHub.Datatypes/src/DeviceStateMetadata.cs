using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class DeviceState : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{3a9d6c24-8e1f-4b57-a2d0-6c4e9f1b7a38}",
        nameof(DeviceState), CommodityType.System, "DeviceStateSchema.proto", CollectionTrigger.Event);
}
