using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common;

namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    /// <summary>
    /// Sends messages, heartbeats, one-time pings and file uploads, and fetches configuration. The
    /// ping defaults to the Application schema and the heartbeat to the System schema, both at
    /// version V1.
    /// </summary>
    public interface IMessageTransmitter
    {
        /// <summary>
        /// Send a outband messges to send a non-production data to production server if application offline mode is set to offline-prod.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="AppProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="proxySettings"></param>
        /// <param name="canToken"></param>
        /// <returns></returns>
        Task<bool> SendOneTimePingAsync(
            string token,
            ApplicationProfile AppProfile,
            EventProfile eventProfile,
            ProxySettings? proxySettings = null,
            int schemaId = (int)MessageSchemaType.Application,
            int schemaVersion = (int)MessageSchemaVersion.V1,
            CancellationToken canToken = default);

        /// <summary>
        /// HeartBeat message that required to disable device offline and deactive soft error.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="Appprofile"></param>
        /// <param name="proxySettings"></param>
        /// <param name="canToken"></param>
        /// <returns></returns>
        Task<bool> SendHeartBeatAsync(
            string token,
            ApplicationProfile AppProfile,
            EventProfile eventProfile,
            ProxySettings? proxySettings = null,
            int schemaId = (int)MessageSchemaType.System,
            int schemaVersion = (int)MessageSchemaVersion.V1,
            CancellationToken canToken = default);

        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="Appprofile"></param>
        /// <param name="canToken"></param>
        /// <returns></returns>
        Task<UploadResult> SendMessageAsync(Message message, ApplicationProfile Appprofile, EventProfile eventProfile, CancellationToken canToken = default);

        /// <summary>
        /// Determine whether base serialization configuration is enabled.
        /// </summary>
        /// <param name="schemaId"></param>
        /// <param name="schemaVersion"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public bool BaseSerConfigEnabled(int schemaId, int schemaVersion, int priority);

        /// <summary>
        /// Get the SerializationConfig from the config service
        /// </summary>
        /// <param name="token"></param>
        /// <param name="AppProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="canToken"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        Task<SerializationConfigInfoResult> GetSerializationConfigAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile, CancellationToken canToken = default, ProxySettings? proxy = null);
        /// <summary>
        /// Get the OrchestrationConfig from the config service
        /// </summary>
        /// <param name="token"></param>
        /// <param name="AppProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="canToken"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        Task<OrchestrationConfigInfoResult> GetOrchestrationConfigAsync(string token, ApplicationProfile AppProfile, EventProfile eventProfile, CancellationToken canToken = default, ProxySettings? proxy = null);

        /// <summary>
        /// Upload file in sync
        /// </summary>
        /// <param name="message"></param>
        /// <param name="Appprofile"></param>
        /// <param name="canToken"></param>
        /// <returns></returns>
        Task<UploadResult> UploadFileAsync(FileUploadMessage message, ApplicationProfile AppProfile, EventProfile eventProfile, CancellationToken canToken = default);

        /// <summary>
        /// Declared on the interface so callers holding only IMessageTransmitter can release the
        /// transmitter.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Raised with exceptions from the transmitter; it is nullable, so it may have no
        /// subscribers.
        /// </summary>
        event ExceptionEventHandler? ExceptionEvent;
    }
}
