using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class ModernStandbySupportStatus : IMetadataProvider<CollectionDatatypeMetadata>
{
    // No id for this datatype stands in the tree: this one is new.
    private static readonly CollectionDatatypeMetadata _metadata = new CollectionDatatypeMetadata(
        new("{f4b81ac4-1697-44f6-8a4c-ac4650465d6e}"),
        "ModernStandbySupportStatus",
        new Version(1, 0, 0, 0),
        CommodityType.Power,
        "PowerManagement.proto",
        DatatypeState.Active,
        CollectionTrigger.Startup,
        Volatility.Low,
        TimeSpan.FromHours(4),
        TimeSpan.FromSeconds(15)
    ) {
        Description = "Modern standby enabled in the ACPI tables"
    };

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
