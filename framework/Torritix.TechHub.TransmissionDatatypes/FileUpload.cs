using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.TransmissionDatatypes;

public sealed partial class FileUpload : IMetadataProvider<CollectionDatatypeMetadata>
{
    private static readonly CollectionDatatypeMetadata _metadata = new(
        new("{9a4e6c12-3b7d-4f58-b2e0-6d1c8f3a5e97}"),
        "FileUpload",
        CommonValues.Version1,
        CommodityType.Unspecified,
        "FileUploadSchema.proto",
        DatatypeState.Active,
        CollectionTrigger.OnDemand,
        Volatility.High,
        TimeSpan.Zero,
        TimeSpan.Zero
    ) {
        Description = "A file handed over for upload"
    };

    /// <summary>Every file upload goes out as the one item of its own collection.</summary>
    public static readonly ItemId ItemId = new("FileUpload");

    public static readonly CollectionId CollectionId = new(new Guid("{2f7b9d31-6c4a-4e85-9b1f-3a8e5d2c7f64}"));

    public CollectionDatatypeMetadata Metadata { get; } = _metadata;
}
