using Newtonsoft.Json.Linq;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>What every upload carries: its schema, priority, classification, the caller's token and proxy.</summary>
    public class MessageBase
    {
        public int SchemaId { get; set; }

        public int SchemaVersion { get; set; }

        public int Priority { get; set; }

        public int DataClassification { get; set; }

        public string? Token { get; set; }

        public ProxySettings? ProxySettings { get; set; }
    }

    /// <summary>A data message: its JSON payload and custom metadata.</summary>
    public class Message : MessageBase
    {
        public Message()
        {
        }

        /// <summary>A message for the same schema, priority, token and proxy as <paramref name="other"/>.</summary>
        public Message(MessageBase other)
        {
            SchemaId = other.SchemaId;
            SchemaVersion = other.SchemaVersion;
            Priority = other.Priority;
            DataClassification = other.DataClassification;
            Token = other.Token;
            ProxySettings = other.ProxySettings;
        }

        public JToken? Payload { get; set; }

        public Dictionary<string, string>? CustomPayloadMetadata { get; set; }
    }

    /// <summary>A file to upload: where it is, its sizes, type, compression and checksum.</summary>
    public class FileUploadMessage : MessageBase
    {
        public string? FileName { get; set; }

        public string? FileExtension { get; set; }

        public string? FilePath { get; set; }

        public string? FileType { get; set; }

        public string? CompressionType { get; set; }

        public long OriginalByteSize { get; set; }

        public long CompressedByteSize { get; set; }

        public string? Checksum { get; set; }

        public string? RequestId { get; set; }

        public Dictionary<string, string>? AppCustomMetaData { get; set; }
    }
}
