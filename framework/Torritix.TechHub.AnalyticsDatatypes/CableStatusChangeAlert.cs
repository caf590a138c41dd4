using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.AnalyticsDatatypes;

public sealed partial class CableStatusChangeAlert : IMetadataProvider<AlertDatatypeMetadata>
{
    private static readonly AlertDatatypeMetadata _metadata = new(
        new("{5e2b7c91-4a3d-4f68-9c1e-8d7a2b6f3e05}"),
        "CableStatusChangeAlert",
        CommonValues.Version1,
        DatatypeState.Active,
        AlertType.Constructed,
        typeof(CableStatusChangeAlertParameters),
        new DependencyRule(typeof(CableInfo), RetrievalOptions.Range));

    public AlertDatatypeMetadata Metadata { get; } = _metadata;
}

public sealed partial class CableInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{7a4d1e83-2c6b-4b90-a5f7-3e9c8d2b1f46}"),
        "CableInfo",
        CommonValues.Version1,
        CommodityType.System,
        "CableStatusChangeAlertSchema.proto",
        DatatypeState.Active,
        CollectionTrigger.OnDemand,
        Volatility.High,
        TimeSpan.Zero,
        TimeSpan.Zero
    ) {
        Description = "The state of the system's cables"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}

/// <summary>A client's cable status change alert request takes no parameters.</summary>
public sealed partial class CableStatusChangeAlertParameters : IAlertParameters
{
}
