using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.AnalyticsDatatypes;

public sealed partial class BatteryAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{8d1c4b2e-7a63-4f0b-b5d9-1e2a3c4f5a60}"),
        "BatteryAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(BatteryStaticData), RetrievalOptions.Newest)) {
        Description = "Battery health analysis"
    };

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class BatteryLargeDropCapacityAlert : IMetadataProvider<AlertDatatypeMetadata>
{
    private static readonly AlertDatatypeMetadata _metadata = new(
        new("{c4a7e913-2b5d-4e8f-a06c-9d3b1f2e4c71}"),
        "BatteryLargeDropCapacityAlert",
        CommonValues.Version1,
        DatatypeState.Active,
        AlertType.Realtime,
        null,
        new DependencyRule(typeof(BatteryAnalysis), RetrievalOptions.Newest)) {
        Description = "Battery full charge capacity dropped sharply"
    };

    public AlertDatatypeMetadata Metadata { get; } = _metadata;
}
