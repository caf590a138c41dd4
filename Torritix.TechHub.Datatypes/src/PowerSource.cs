/*
 * Gives the PowerSource datatype one static metadata record, which every instance returns through
 * IMetadataProvider.
 */
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class PowerSource: IMetadataProvider<CollectionDatatypeMetadata>
{

    private static readonly CollectionDatatypeMetadata _metadata = new CollectionDatatypeMetadata(
        new("{6a044cd4-8b2c-4c8d-a280-dff974ac89a8}"),
        "PowerSource",
        new Version(2, 0, 0, 0),
        CommodityType.Power,
        "PowerManagement.proto",
        DatatypeState.Active,
        CollectionTrigger.Startup,
        Volatility.Low,
        TimeSpan.FromHours(4),
        TimeSpan.FromSeconds(15)
    ) { 
        Description = "Adapter Plug in/out"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
