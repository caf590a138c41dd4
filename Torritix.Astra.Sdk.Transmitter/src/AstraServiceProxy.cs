using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter
{
    /// <summary>
    /// The SDK's calls to the Astra service over HTTP: the endpoint lookup and the configurations under the configured
    /// server address, the uploads to the addresses the endpoint policies name (the intake ones with the message's token).
    /// Each request goes through the caller's proxy.
    /// </summary>
    internal sealed class AstraServiceProxy : IDataUploaderProxy, IEventHub, IBlobStorage, IEventIntakeProxy, IBlobIntakeProxy, ITransmissionConfigProxy
    {
        public async Task<EndPointInfo?> LoadEndPointAsync(DeviceProfile deviceProfile, MessageBase message, ClientConfiguration configuration,
            ApplicationProfile appProfile, EventProfile eventProfile, long payloadSize, string correlationId)
        {
            var body = new { deviceProfile.ServiceTag, deviceProfile.DeviceActiveID, message.SchemaId, message.SchemaVersion, message.Priority, appProfile.ApplicationId, PayloadSize = payloadSize };
            return await SendAsync<EndPointInfo>(HttpMethod.Post, new Uri(new Uri(configuration.ServerURL!), "api/endpoints"), message.Token, Json(body),
                correlationId, message.ProxySettings, default);
        }

        public async Task<MessageUploadResult> UploadMessageAsync(ClientConfiguration configuration, SmallPayloadUploadPolicy policy, string metadata, string serviceTag,
            CancellationToken token, ProxySettings? proxySettings = null)
        {
            await SendAsync<object>(HttpMethod.Post, new Uri(policy.Url!), null, Json(metadata), null, proxySettings, token);
            return new MessageUploadResult { UploadStatus = true };
        }

        public async Task<MessageUploadResult> UploadMessageAsync(ClientConfiguration configuration, DEventIntakePolicy policy, Message message, string metadata,
            ApplicationProfile appProfile, CancellationToken token, string correlationId, ProxySettings? proxySettings = null)
        {
            await SendAsync<object>(HttpMethod.Post, new Uri(policy.Url!), message.Token, Json(metadata), correlationId, proxySettings, token);
            return new MessageUploadResult { UploadStatus = true };
        }

        public Task<BlobUploadResult> UploadLargePayloadToBlobStorageAsync(ClientConfiguration configuration, LargePayloadUploadPolicy policy, Stream data,
            long totalDataLength, string fileName, CancellationToken token, ProxySettings? proxySettings = null) =>
            PutBlobAsync(policy.Url!, null, data, fileName, null, proxySettings, token);

        public Task<BlobUploadResult> UploadLargePayloadToBlobIntakeAsync(ClientConfiguration configuration, DBlobIntakePolicy policy, Message message, Stream data,
            long totalDataLength, string fileName, ApplicationProfile appProfile, string correlationId, CancellationToken token, ProxySettings? proxySettings = null) =>
            PutBlobAsync(policy.Url!, message.Token, data, fileName, correlationId, proxySettings, token);

        public Task<SerializationConfiguration?> LoadSerializationConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null) =>
            LoadConfigAsync<SerializationConfiguration>(configuration, token, body, proxySettings);

        public Task<OrchestrationConfiguration?> LoadOrchestrationConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null) =>
            LoadConfigAsync<OrchestrationConfiguration>(configuration, token, body, proxySettings);

        public Task<EndpointConfiguration?> LoadEndpointConfigAsync(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings = null) =>
            LoadConfigAsync<EndpointConfiguration>(configuration, token, body, proxySettings);

        private static Task<T?> LoadConfigAsync<T>(ClientConfiguration configuration, string token, TransmissionConfigRequestBody body, ProxySettings? proxySettings) where T : class =>
            SendAsync<T>(HttpMethod.Post, new Uri(new Uri(configuration.ServerURL!), "api/configurations"), token, Json(body), null, proxySettings, default);

        private static async Task<BlobUploadResult> PutBlobAsync(string url, string? token, Stream data, string fileName, string? correlationId, ProxySettings? proxySettings, CancellationToken ct)
        {
            var started = DateTime.UtcNow;
            var content = new StreamContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            try
            {
                var result = await SendAsync<BlobUploadResult>(HttpMethod.Put, new Uri(url.TrimEnd('/') + "/" + Uri.EscapeDataString(fileName)), token, content, correlationId, proxySettings, ct);
                result!.UploadStatus = true;
                result.TimeTakenForUpload = (DateTime.UtcNow - started).TotalMilliseconds;
                return result;
            }
            catch (InvalidResponseException e)
            {
                return new BlobUploadResult { ExceptionMessage = e.Message, TimeTakenForUpload = (DateTime.UtcNow - started).TotalMilliseconds };
            }
        }

        private static StringContent Json(object body) =>
            new(body as string ?? JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");

        private static async Task<T?> SendAsync<T>(HttpMethod method, Uri uri, string? token, HttpContent content, string? correlationId, ProxySettings? proxySettings, CancellationToken ct)
            where T : class
        {
            using var handler = new HttpClientHandler { Proxy = proxySettings?.Proxy, UseProxy = proxySettings?.Proxy != null };
            using var client = new HttpClient(handler);
            using var request = new HttpRequestMessage(method, uri) { Content = content };
            if (!string.IsNullOrEmpty(token)) { request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token); }
            if (correlationId != null) { request.Headers.Add("X-Correlation-Id", correlationId); }
            using var response = await client.SendAsync(request, ct).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnAuthorizedDeviceRegException($"{uri} refused the device's token.");
            }
            if ((int)response.StatusCode >= 500)
            {
                throw new HttpRetryException($"{uri} answered {(int)response.StatusCode}.");
            }
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidResponseException($"{uri} answered {(int)response.StatusCode}: {text}");
            }
            return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
