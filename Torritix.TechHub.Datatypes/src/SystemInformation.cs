using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class SystemInformation : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{8c2e4a61-7d3f-4b15-9e80-5f1a6c2d9b37}"),
        "SystemInformation",
        CommonValues.Version1,
        CommodityType.System,
        "SystemInformationSchema.proto",
        DatatypeState.Active,
        CollectionTrigger.Startup,
        Volatility.Low,
        TimeSpan.FromDays(1),
        TimeSpan.FromSeconds(15)
    ) {
        Description = "System identity and configuration"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
