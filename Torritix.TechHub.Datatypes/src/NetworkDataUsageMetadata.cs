using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class NetworkDataUsageInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{6c1f3a85-4e2b-4d97-a0c8-1b5d7e9f3a26}",
        nameof(NetworkDataUsageInfo), CommodityType.System, "NetworkDataUsageSchema.proto", CollectionTrigger.Periodic);
}
