using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class BatteryStaticData : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{3f0e8d2a-5c4b-4f6e-9a71-2b8c6d4e1f05}"),
        "BatteryStaticData",
        CommonValues.Version1,
        CommodityType.Battery,
        "Battery.proto",
        DatatypeState.Active,
        CollectionTrigger.Startup,
        Volatility.Low,
        TimeSpan.FromDays(1),
        TimeSpan.FromSeconds(15)
    ) {
        Description = "Battery design and identity data"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
