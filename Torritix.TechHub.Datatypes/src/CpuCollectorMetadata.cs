using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

// Metadata of the datatypes the CPU collector (120) produces.

public sealed partial class CpuStaticInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{accfa697-316d-4fa1-b95b-2bc7cc9532a2}",
        nameof(CpuStaticInfo), CommodityType.Processor, "CpuStaticInfoSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class CpuDynamicData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{0f5caa98-a927-4864-a75a-e4dfce8b94bb}",
        nameof(CpuDynamicData), CommodityType.Processor, "CpuCollectorSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class CpuDynamicPowerData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{528dd93a-8819-4cb2-8a6e-7eaff2090a94}",
        nameof(CpuDynamicPowerData), CommodityType.Processor, "CpuCollectorSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class CpuStaticPowerData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{5285e911-53dd-463d-b1a7-ed83f6a4aa5b}",
        nameof(CpuStaticPowerData), CommodityType.Processor, "CpuCollectorSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class OSSystemPerf : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{128d545e-04d8-430e-a973-a28992bf9e46}",
        nameof(OSSystemPerf), CommodityType.Processor, "CpuCollectorSchema.proto", CollectionTrigger.Periodic);
}
