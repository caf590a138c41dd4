/*
 * Gives the PowerSourceChangeEvent datatype one fixed metadata record, built once when the class
 * is first used and exposed by its instance property.
 */
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class PowerSourceChangeEvent: IMetadataProvider<CollectionDatatypeMetadata>
{

    /// <summary>
    /// Matches PowerPlan's record except for its identifier, name, description and event trigger;
    /// Description is assigned by the object initializer after the constructor returns.
    /// </summary>
    private static readonly CollectionDatatypeMetadata _metadata = new CollectionDatatypeMetadata(
        new("{677e43f8-142c-4e23-9320-75104c886f3d}"),
        "PowerSourceChangeEvent",
        CommonValues.Version1,
        CommodityType.Power,
        "PowerManagement.proto",
        DatatypeState.Active,
        CollectionTrigger.Event,
        Volatility.Low,
        TimeSpan.FromDays(1),
        TimeSpan.FromSeconds(15)
    ) { 
        Description = "Adapter Plug in/out event"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
