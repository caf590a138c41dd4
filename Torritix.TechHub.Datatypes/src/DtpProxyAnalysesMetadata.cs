using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.AnalyticsDatatypes;

// Metadata of the analyses the DTP proxy (134) maps; the schema is DtpProxyAnalysesSchema.proto. Each depends on the
// newest sample before its window and the ones in it, the dependencies the proxy reports (DtpMetaData).

public sealed partial class BatterySessionAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{6be6be7b-4068-4b11-a301-642fc83412ad}"),
        "BatterySessionAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(PowerSource), RetrievalOptions.NewestAndNext)) {
        Description = "Battery sessions on AC and on battery"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class CpuAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{966b6f49-0624-4978-95d5-55eea9a9d5dd}"),
        "CpuAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(CpuDynamicData), RetrievalOptions.NewestAndNext)) {
        Description = "Processor usage and throttling"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class OsSystemPerfAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{0d88cf9b-d137-4673-b87d-16cb3e35989d}"),
        "OsSystemPerfAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(OSSystemPerf), RetrievalOptions.NewestAndNext)) {
        Description = "Processor queue length and thread count"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class MemoryAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{6f612697-5cae-4c77-a7c5-b4edc8f729b3}"),
        "MemoryAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(MemoryDynamicInfo), RetrievalOptions.NewestAndNext)) {
        Description = "Free and available memory and paging"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class PhysicalDiskAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{b5886eff-9d2e-4c1a-81f7-b5eb76ce40cc}"),
        "PhysicalDiskAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(PhysicalDiskDynamicInfo), RetrievalOptions.NewestAndNext)) {
        Description = "Disk idle, read and write time and throughput"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}
