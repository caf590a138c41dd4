using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class OperatingSystemInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{3d7b9e25-61c4-4f0a-8b2d-c95e17a4f063}"),
        "OperatingSystemInfo",
        CommonValues.Version1,
        CommodityType.System,
        "OperatingSystemInfoSchema.proto",
        DatatypeState.Active,
        CollectionTrigger.Startup,
        Volatility.Low,
        TimeSpan.FromDays(1),
        TimeSpan.FromSeconds(15)
    ) {
        Description = "Operating system version, language and setup date"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
