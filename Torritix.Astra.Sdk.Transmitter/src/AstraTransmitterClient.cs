using Newtonsoft.Json.Linq;
using Torritix.Astra.Sdk.Transmitter.Common;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Helper;
using Torritix.Astra.Sdk.Transmitter.Interfaces;

namespace Torritix.Astra.Sdk.Transmitter
{
    /// <summary>
    /// The SDK's entry: sends messages, pings, heartbeats and files through <see cref="MessageUpload"/> and fetches the
    /// configurations through <see cref="TransmissionConfigReceiver"/>, both over <see cref="AstraServiceProxy"/>.
    /// </summary>
    public sealed class AstraTransmitterClient : IMessageTransmitter
    {
        private static readonly object Sync = new();
        private static AstraTransmitterClient? _instance;

        private readonly ClientConfiguration _configuration;
        private readonly IMessageUpload _messageUpload;
        private readonly ITransmissionConfigReceiver _configReceiver;

        private AstraTransmitterClient(ClientConfiguration configuration)
        {
            _configuration = configuration;
            var proxy = new AstraServiceProxy();
            _messageUpload = new MessageUpload(proxy, proxy, proxy, proxy, proxy);
            _configReceiver = new TransmissionConfigReceiver(proxy);
        }

        public event ExceptionEventHandler? ExceptionEvent;

        /// <summary>The client for the configuration; a new configuration replaces the client.</summary>
        public static IMessageTransmitter GetInstance(ClientConfiguration configuration)
        {
            lock (Sync)
            {
                if (_instance == null || !ReferenceEquals(_instance._configuration, configuration))
                {
                    _instance = new AstraTransmitterClient(configuration);
                }
                return _instance;
            }
        }

        public Task<bool> SendOneTimePingAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile, ProxySettings? proxySettings = null,
            int schemaId = (int)MessageSchemaType.Application, int schemaVersion = (int)MessageSchemaVersion.V1, CancellationToken canToken = default) =>
            SendSignalAsync("OneTimePing", token, AppProfile, eventProfile, proxySettings, schemaId, schemaVersion, canToken);

        public Task<bool> SendHeartBeatAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile, ProxySettings? proxySettings = null,
            int schemaId = (int)MessageSchemaType.System, int schemaVersion = (int)MessageSchemaVersion.V1, CancellationToken canToken = default) =>
            SendSignalAsync("HeartBeat", token, AppProfile, eventProfile, proxySettings, schemaId, schemaVersion, canToken);

        public Task<UploadResult> SendMessageAsync(Message message, ApplicationProfile Appprofile, EventProfile eventProfile, CancellationToken canToken = default) =>
            RaiseOnException(_messageUpload.UploadMessageAsync(message, _configuration, Appprofile, eventProfile, canToken));

        /// <summary>Without a server configuration no schema is sent as JSON.</summary>
        public bool BaseSerConfigEnabled(int schemaId, int schemaVersion, int priority) => false;

        public async Task<SerializationConfigInfoResult> GetSerializationConfigAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile,
            CancellationToken canToken = default, ProxySettings? proxy = null) =>
            await _configReceiver.LoadSerializationConfigAsync(_configuration, token, AppProfile, eventProfile, canToken, proxy).ConfigureAwait(false);

        public async Task<OrchestrationConfigInfoResult> GetOrchestrationConfigAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile,
            CancellationToken canToken = default, ProxySettings? proxy = null) =>
            await _configReceiver.LoadOrchestrationConfigAsync(_configuration, token, AppProfile, eventProfile, canToken, proxy).ConfigureAwait(false);

        public Task<UploadResult> UploadFileAsync(FileUploadMessage message, ApplicationProfile AppProfile, EventProfile eventProfile, CancellationToken canToken = default) =>
            RaiseOnException(_messageUpload.UploadFileAsync(message, _configuration, AppProfile, eventProfile, canToken));

        public void Dispose()
        {
            lock (Sync)
            {
                if (ReferenceEquals(_instance, this)) { _instance = null; }
            }
        }

        private async Task<bool> SendSignalAsync(string kind, string token, ApplicationProfile appProfile, EventProfile eventProfile, ProxySettings? proxySettings,
            int schemaId, int schemaVersion, CancellationToken ct)
        {
            var message = new Message
            {
                SchemaId = schemaId,
                SchemaVersion = schemaVersion,
                Token = token,
                ProxySettings = proxySettings,
                Payload = new JObject { [kind] = DateTime.UtcNow.ToString("O") },
            };
            return (await SendMessageAsync(message, appProfile, eventProfile, ct).ConfigureAwait(false)).Success;
        }

        private async Task<UploadResult> RaiseOnException(Task<UploadResult> upload)
        {
            var result = await upload.ConfigureAwait(false);
            if (result.Exception != null)
            {
                ExceptionEvent?.Invoke(this, new ExceptionReachedEventArgs(result.Exception));
            }
            return result;
        }
    }
}
