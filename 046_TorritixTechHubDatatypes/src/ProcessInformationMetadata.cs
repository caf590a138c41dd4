using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class ProcessInformationSet : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{1d8e4b67-3f2a-4c59-9b06-7e5a2c8d1f43}",
        nameof(ProcessInformationSet), CommodityType.System, "ProcessInformationSchema.proto", CollectionTrigger.Periodic);
}
