using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub
{
    /// <summary>The envelope of a message as the event hub/intake takes it: profiles, schema, size and payload.</summary>
    public class EventHubMetadata
    {
        public Guid EventId { get; set; }

        public int SchemaId { get; set; }

        public int SchemaVersion { get; set; }

        public int Priority { get; set; }

        public int DataClassification { get; set; }

        public int PayloadSize { get; set; }

        public ApplicationProfile? ApplicationProfile { get; set; }

        public DeviceProfile? DeviceProfile { get; set; }

        public EventProfile? EventProfile { get; set; }

        public Dictionary<string, string>? CustomPayloadMetadata { get; set; }

        public JToken? Payload { get; set; }
    }

    public static class EventHubMetadataPayload
    {
        public static string GetMetaData(EventHubMetadata metadata, ApplicationProfile appProfile, DeviceProfile deviceProfile, EventProfile eventProfile,
            Message message, int size, Guid eventId)
        {
            metadata.EventId = eventId;
            metadata.SchemaId = message.SchemaId;
            metadata.SchemaVersion = message.SchemaVersion;
            metadata.Priority = message.Priority;
            metadata.DataClassification = message.DataClassification;
            metadata.PayloadSize = size;
            metadata.ApplicationProfile = appProfile;
            metadata.DeviceProfile = deviceProfile;
            metadata.EventProfile = eventProfile;
            metadata.CustomPayloadMetadata = message.CustomPayloadMetadata;
            metadata.Payload = message.Payload;
            return JsonConvert.SerializeObject(metadata, Formatting.None);
        }
    }
}

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage
{
    /// <summary>The metadata posted after a large payload was stored: where it is, how big, how long the upload took.</summary>
    public class BlobStorageMetadata
    {
        public int SchemaId { get; set; }

        public int SchemaVersion { get; set; }

        public int Priority { get; set; }

        public int DataClassification { get; set; }

        public int Size { get; set; }

        public double TimeTakenForUpload { get; set; }

        public bool UploadSucceeded { get; set; }

        public ApplicationProfile? ApplicationProfile { get; set; }

        public DeviceProfile? DeviceProfile { get; set; }

        public EventProfile? EventProfile { get; set; }

        public JToken? Payload { get; set; }
    }

    /// <summary>The metadata posted after a file was stored: the blob metadata and the file's own details.</summary>
    public class FileMetadata : BlobStorageMetadata
    {
        public string? FileName { get; set; }

        public string? FileType { get; set; }

        public string? CompressionType { get; set; }

        public long OriginalByteSize { get; set; }

        public long CompressedByteSize { get; set; }

        public string? Checksum { get; set; }

        public string? RequestId { get; set; }

        public Dictionary<string, string>? AppCustomMetaData { get; set; }
    }

    public static class BlobStorageMetadataPayload
    {
        public static string GetMetaData(BlobStorageMetadata metadata, ApplicationProfile appProfile, DeviceProfile deviceProfile, EventProfile eventProfile,
            double timeTakenForUpload, int size, Message message, UploadResult uploadResult)
        {
            metadata.SchemaId = message.SchemaId;
            metadata.SchemaVersion = message.SchemaVersion;
            metadata.Priority = message.Priority;
            metadata.DataClassification = message.DataClassification;
            metadata.Size = size;
            metadata.TimeTakenForUpload = timeTakenForUpload;
            metadata.UploadSucceeded = uploadResult.Success;
            metadata.ApplicationProfile = appProfile;
            metadata.DeviceProfile = deviceProfile;
            metadata.EventProfile = eventProfile;
            metadata.Payload = message.Payload;
            return JsonConvert.SerializeObject(metadata, Formatting.None);
        }

        public static string GetMetaData(FileMetadata metadata, ApplicationProfile appProfile, DeviceProfile deviceProfile, EventProfile eventProfile,
            double timeTakenForUpload, int size, FileUploadMessage message, JToken filePath, UploadResult uploadResult)
        {
            metadata.FileName = message.FileName;
            metadata.FileType = message.FileType;
            metadata.CompressionType = message.CompressionType;
            metadata.OriginalByteSize = message.OriginalByteSize;
            metadata.CompressedByteSize = message.CompressedByteSize;
            metadata.Checksum = message.Checksum;
            metadata.RequestId = message.RequestId;
            metadata.AppCustomMetaData = message.AppCustomMetaData;
            return GetMetaData(metadata, appProfile, deviceProfile, eventProfile, timeTakenForUpload, size, new Message(message) { Payload = filePath }, uploadResult);
        }
    }
}
