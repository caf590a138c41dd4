/*
 * Gives the PowerPlan datatype one metadata record, built once in a static field and returned
 * through IMetadataProvider by its instance property.
 */
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class PowerPlan: IMetadataProvider<CollectionDatatypeMetadata>
{

    /// <summary>
    /// Arguments are positional, so their order decides which slot each value fills; this record
    /// uses a signal trigger and shares its proto file with the other power datatypes.
    /// </summary>
    private static readonly CollectionDatatypeMetadata _metadata = new CollectionDatatypeMetadata(
        new("{4bf3c1cf-3f8d-4c90-a481-4beb90227fc1}"),
        "PowerPlan",
        CommonValues.Version1,
        CommodityType.Power,
        "PowerManagement.proto",
        DatatypeState.Active,
        CollectionTrigger.Signal,
        Volatility.Low,
        TimeSpan.FromDays(1),
        TimeSpan.FromSeconds(15)
    ) { 
        Description = "Power Plan"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
