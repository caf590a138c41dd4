using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace DT.Alerter.Storage;

public sealed partial class StorageAlert : IMetadataProvider<AlertDatatypeMetadata>
{
    private static readonly AlertDatatypeMetadata _metadata = new(
        new("{8f1c4e27-5a9b-4d36-b2e8-6c0d3f7a9e14}"),
        "StorageAlert",
        CommonValues.Version1,
        DatatypeState.Active,
        AlertType.Realtime,
        typeof(StorageAlertParameters),
        new DependencyRule(typeof(SmartDynamicInfo), RetrievalOptions.Newest));

    public AlertDatatypeMetadata Metadata { get; } = _metadata;
}

/// <summary>A storage alert request takes no parameters.</summary>
public sealed partial class StorageAlertParameters : IAlertParameters
{
}

/// <summary>The text of each storage alert ({0}: the drive's name).</summary>
public static class AlertMessage
{
    public const string SpinUpTimeTooHigh = "The spin-up time of drive {0} has reached its threshold";
}
