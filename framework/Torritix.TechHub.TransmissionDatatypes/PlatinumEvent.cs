using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.TransmissionDatatypes;

public sealed partial class PlatinumEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{6b1d3f4e-2a7c-4e59-8d10-9c3e5f7a2b61}"),
        "PlatinumEvent",
        CommonValues.Version1,
        CommodityType.Unspecified,
        "PlatinumEventSchema.proto",
        DatatypeState.Active,
        CollectionTrigger.OnDemand,
        Volatility.High,
        TimeSpan.Zero,
        TimeSpan.Zero
    ) {
        Description = "Platinum telemetry event"
    };

    /// <summary>Every Platinum event goes out as the one item of its own collection.</summary>
    public static readonly ItemId ItemId = new("PlatinumEvent");

    public static readonly CollectionId CollectionId = new(new Guid("{0d5c8a27-4f3b-4b6e-a1d9-7e2f6c3b8a40}"));

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
