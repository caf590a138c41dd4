using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Transmission;

/// <summary>
/// The transmission manager plugin: queues the data units its clients hand over, has them transmitted
/// and tells each client's observer how its transmissions stand.
/// </summary>
public interface ITransmissionManager : IAgentPlugin, IInitializationNotificationSupport
{
	Task<TransmissionId> TransmitDataAsync(TransmissionData data, CancellationToken ct);

	Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct = default);

	Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

	Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

	Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default);

	Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct);

	Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);

	/// <summary>
	/// Applies the user's proxy settings to the transmissions.
	/// </summary>
	Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken ct);

	/// <summary>
	/// Drops the user's proxy settings; the transmissions use the system proxy again.
	/// </summary>
	Task ResetProxySettingsAsync(CancellationToken ct);
}
