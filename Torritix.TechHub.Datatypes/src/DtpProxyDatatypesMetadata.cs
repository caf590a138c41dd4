using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

// Metadata of the collection datatypes the DTP proxy (134) maps; the schema is DtpProxyDatatypesSchema.proto.

public sealed partial class ThermalInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{8b3de896-33c9-4c3b-b5e8-cfbf21e868ce}",
        nameof(ThermalInfo), CommodityType.Thermal, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class MemoryDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{05fd2fdb-585b-4c1d-b5ec-df1787a5e4cd}",
        nameof(MemoryDynamicInfo), CommodityType.Memory, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class MemoryStaticInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{a420ecba-7976-4fd9-b098-ee88d8aa4176}",
        nameof(MemoryStaticInfo), CommodityType.Memory, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class PhysicalDiskDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{81db81e9-3cfd-440e-b0bf-338179a6a4c0}",
        nameof(PhysicalDiskDynamicInfo), CommodityType.Storage, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class PhysicalDiskStaticInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{948688db-fd97-47d5-8a6b-060e0ff54264}",
        nameof(PhysicalDiskStaticInfo), CommodityType.Storage, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class SmartNvmeInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{aa901219-3345-486a-b735-c2c270fe0a0d}",
        nameof(SmartNvmeInfo), CommodityType.Storage, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class AmdGraphicDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{332c9f99-ecc4-4cf9-88f5-56ec8b917986}",
        nameof(AmdGraphicDynamicInfo), CommodityType.Graphics, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class CpuThermalData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{c128eb31-8232-4672-883b-7265549cea6b}",
        nameof(CpuThermalData), CommodityType.Thermal, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class ServiceStatus : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{d03a4101-57bf-428d-9761-a60ad0426c2f}",
        nameof(ServiceStatus), CommodityType.System, "DtpProxyDatatypesSchema.proto", CollectionTrigger.Event);
}

public sealed partial class NvidiaGraphicDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{f83c0fe7-3c02-49d8-ac92-d58acad5391b}",
        nameof(NvidiaGraphicDynamicInfo), CommodityType.Graphics, "NvidiaGraphicDynamicInfoSchema.proto", CollectionTrigger.Periodic);
}

public sealed partial class ProcessInformation : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{346e2ef6-91a6-4083-9d01-f15fc7a0ea47}",
        nameof(ProcessInformation), CommodityType.System, "ProcessInformationSchema.proto", CollectionTrigger.Periodic);
}
