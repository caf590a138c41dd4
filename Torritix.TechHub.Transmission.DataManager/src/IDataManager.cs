using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.FileData;

namespace Torritix.TechHub.Transmission;

/// <summary>The transmission data manager: the persisted queue, the subscribers and the notification states.</summary>
public interface IDataManager : IAgentPlugin, IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport
{
    Task PersistQueueItemAsync(DateTimeOffset actionTime, TransmissionDataUnit dataUnit, CancellationToken cancellationToken);

    Task RemoveQueueItemAsync(TransmissionId id, CancellationToken cancellationToken);

    Task<IEnumerable<StoredQueueItem>> ReadPersistedQueueAsync(CancellationToken cancellationToken);

    Task PersistCurrentNotificationStateAsync(ClientAppId clientAppId, TransmissionStatus transmissionStatus, CancellationToken ct);

    Task<(TransmissionState? CurrentState, string? message)> GetCurrentNotificationStateAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

    Task PersistNotifiedStateAsync(ClientAppId clientAppId, TransmissionStatus transmissionStatus, CancellationToken ct);

    Task<TransmissionState?> GetNotifiedStateAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

    Task PersistSubscriberAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

    Task<List<(ClientAppId clientAppId, TransmissionId)>> GetSubscribersAsync(CancellationToken ct);

    Task RemoveSubscriberAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);
}
