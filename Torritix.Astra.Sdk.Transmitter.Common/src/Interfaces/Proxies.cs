using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter.Common.Interfaces
{
    /// <summary>Asks the server where a payload of a given size goes.</summary>
    public interface IDataUploaderProxy
    {
        Task<EndPointInfo?> LoadEndPointAsync(DeviceProfile deviceProfile, MessageBase message, ClientConfiguration configuration, ApplicationProfile appProfile,
            EventProfile eventProfile, long payloadSize, string correlationId);
    }

    /// <summary>Posts small payloads and metadata to an event hub address.</summary>
    public interface IEventHub
    {
        Task<MessageUploadResult> UploadMessageAsync(ClientConfiguration configuration, SmallPayloadUploadPolicy policy, string metadata, string serviceTag,
            CancellationToken token, ProxySettings? proxySettings = null);
    }

    /// <summary>Stores large payloads and files.</summary>
    public interface IBlobStorage
    {
        Task<BlobUploadResult> UploadLargePayloadToBlobStorageAsync(ClientConfiguration configuration, LargePayloadUploadPolicy policy, Stream data, long totalDataLength,
            string fileName, CancellationToken token, ProxySettings? proxySettings = null);
    }

    /// <summary>Posts small payloads and metadata to the event intake.</summary>
    public interface IEventIntakeProxy
    {
        Task<MessageUploadResult> UploadMessageAsync(ClientConfiguration configuration, DEventIntakePolicy policy, Message message, string metadata,
            ApplicationProfile appProfile, CancellationToken token, string correlationId, ProxySettings? proxySettings = null);
    }

    /// <summary>Stores large payloads and files through the blob intake.</summary>
    public interface IBlobIntakeProxy
    {
        Task<BlobUploadResult> UploadLargePayloadToBlobIntakeAsync(ClientConfiguration configuration, DBlobIntakePolicy policy, Message message, Stream data,
            long totalDataLength, string fileName, ApplicationProfile appProfile, string correlationId, CancellationToken token, ProxySettings? proxySettings = null);
    }

    /// <summary>Fetches the transmission configurations.</summary>
    public interface ITransmissionConfigProxy
    {
        Task<SerializationConfiguration?> LoadSerializationConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null);

        Task<OrchestrationConfiguration?> LoadOrchestrationConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null);

        Task<EndpointConfiguration?> LoadEndpointConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null);
    }
}
