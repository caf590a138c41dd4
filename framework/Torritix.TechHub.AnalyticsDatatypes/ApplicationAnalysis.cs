using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.AnalyticsDatatypes;

public sealed partial class ApplicationAnalysis : IMetadataProvider<AnalysisDatatypeMetadata>
{
    private static readonly AnalysisDatatypeMetadata _metadata = new(
        new("{8d3f6a29-b14e-4c7d-92a0-5e8b1c7f4d63}"),
        "ApplicationAnalysis",
        CommonValues.Version1,
        DatatypeState.Active,
        new DependencyRule(typeof(ProcessInformationSet), RetrievalOptions.Range),
        new DependencyRule(typeof(ForegroundApplicationInfo), RetrievalOptions.Range),
        new DependencyRule(typeof(ApplicationCrashEvent), RetrievalOptions.Range),
        new DependencyRule(typeof(ApplicationHangEvent), RetrievalOptions.Range));

    public AnalysisDatatypeMetadata Metadata { get; } = _metadata;
}
