using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.Client.Platinum
{
    /// <summary>
    /// The Platinum client SDK plugin: registers a client app, logs its events for transmission and
    /// reports the state of each transmission.
    /// </summary>
    public interface IPlatinumClientSdk : IFrameworkPlugin
    {
        event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        Task InitializeAsync(ClientAppId clientAppId, CancellationToken cancellationToken = default);

        Task<TransmissionId> LogEventAsync(string eventTag, string eventInfo, DataClassificationId dataClassification);

        Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId);

        Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId);

        Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassification);
    }

    public class TransmissionUpdatedEventArgs : EventArgs
    {
        public TransmissionUpdatedEventArgs(TransmissionStatus status)
        {
            Status = status;
        }

        public TransmissionStatus Status { get; }
    }
}

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// The Platinum client request handler plugin, as the plugins that wait for it look it up.
    /// </summary>
    public interface IPlatinumClientRequestHandler : IFrameworkPlugin
    {
        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, string eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration platinumConfiguration, string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default);

        Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct);

        Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

        Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

        Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default);

        Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct = default);

        Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

        Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct);
    }

    /// <summary>Who sends a Platinum event: the client app and the plugin (id, version) the items are stamped with.</summary>
    public class PlatinumConfiguration
    {
        public PlatinumConfiguration(ClientInformation clientInfo, Guid pluginId, string pluginVersion)
        {
            ClientInfo = clientInfo;
            PluginId = pluginId;
            PluginVersion = pluginVersion;
        }

        public ClientInformation ClientInfo { get; }

        public Guid PluginId { get; }

        public string PluginVersion { get; }
    }
}
