using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class SmartDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{e3c58a17-2b94-4d6f-9a03-7f1b6d8e4c25}",
        nameof(SmartDynamicInfo), CommodityType.Storage, "SmartDynamicInfoSchema.proto", CollectionTrigger.Periodic);
}
