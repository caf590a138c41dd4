namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    /// <summary>Where and how a payload of a given size is uploaded, as the data uploader endpoint answers.</summary>
    public class EndPointInfo
    {
        public int PayloadRouteType { get; set; }

        public long? SmallPayloadSizeLimitInBytes { get; set; }

        public List<SmallPayloadUploadPolicy> SmallPayloadUploadPolicies { get; set; } = new();

        public LargePayloadUploadPolicy? LargePayloadUploadPolicy { get; set; }

        public DEventIntakePolicy? DEventIntakePolicy { get; set; }

        public DBlobIntakePolicy? DBlobInatkePolicy { get; set; }
    }

    /// <summary>An address small payloads are posted to.</summary>
    public class SmallPayloadUploadPolicy
    {
        public string? Url { get; set; }
    }

    public class LargePayloadUploadPolicy
    {
        public string? Url { get; set; }

        public ServiceManagementPolicy ServiceManagementPolicy { get; set; } = new();

        public BlobUploadPolicy BlobUploadPolicy { get; set; } = new();
    }

    public class BlobUploadPolicy
    {
        public int LargePayloadTransmissionType { get; set; }
    }

    public class DEventIntakePolicy
    {
        public string? Url { get; set; }
    }

    public class DBlobIntakePolicy
    {
        public string? Url { get; set; }

        public ServiceManagementPolicy ServiceManagementPolicy { get; set; } = new();
    }

    /// <summary>The limits the server sets on files: types, sizes and how the stored file is named.</summary>
    public class ServiceManagementPolicy
    {
        public string? SupportedFileTypes { get; set; }

        public long MaxOriginalFileSizeInBytes { get; set; }

        public long MaxCompressedFileSizeInBytes { get; set; }

        public int FileNameType { get; set; }
    }

    public enum FileNameType
    {
        Guid = 0,
        Prefix = 1,
        ActualFileName = 2,
    }

    public enum LargePayloadTransmissionType
    {
        Payload = 0,
        MetadataOnly = 1,
    }

    /// <summary>The result of posting a message.</summary>
    public class MessageUploadResult
    {
        public bool UploadStatus { get; set; }
    }

    /// <summary>The result of a large payload or file upload: where it was stored and how long it took.</summary>
    public class BlobUploadResult
    {
        public bool UploadStatus { get; set; }

        public string? FolderPath { get; set; }

        public string? FileKey { get; set; }

        public double TimeTakenForUpload { get; set; }

        public string? ExceptionMessage { get; set; }
    }
}
