using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Transmission;

/// <summary>
/// Represents a utility for sending telemetry data
/// </summary>
public interface IClientRequestHandler : IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
{
	/// <summary>
	/// The method to transmit telemetry data to internal transmitter.
	/// </summary>
	/// <param name="dataUnit">The instance of <see cref="TransmissionData"/>.</param>
	/// <returns>A TransmissionId value represents a unique identifier for the transmission of data.</returns>
	Task<TransmissionId> TransmitDataAsync(TransmissionData dataUnit, CancellationToken ct);

	/// <summary>
	/// Uploads a file to Torritix Technologies for processing and analysis.
	/// When you're done, you'll get a <see cref="TransmissionId"/> you can use to track the upload's progress.
	/// </summary>
	/// <param name="path">The fully qualified path to the file to be uploaded.</param>
	/// <param name="clientInformation">Information about the client app/plugin.</param>
	/// <param name="transmissionConfiguration">Payload type, source identifier, and other information to include in the upload.</param>
	/// <param name="appMetadata">A dictionary of key/value pairs to add to the server upload handshake. Optional.</param>
	/// <param name="requestId">A unique ID that you provide that corresponds to a particular upload request.</param>
	/// <param name="ct">Used to signal that the async operation should be cancelled early.</param>
	/// <returns>A <see cref="TransmissionId"/> value that uniquely identifies the result of sending the files to Torritix.</returns>
	Task<TransmissionId> FileUploadAsync(
		string path,
		ClientInformation clientInformation,
		TransmissionConfiguration transmissionConfiguration,
		IEnumerable<KeyValuePair<string, string>> appMetadata,
		string requestId,
		CancellationToken ct = default
	);

	/// <summary>
	/// Method used by client application to register its observer and deliver telemetry data transmission status.
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="observer">An <see cref="IObserver{T}"/> interface variable that will notify the registering client app on transmission status.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct = default);

	/// <summary>
	/// Method used by client application to subscribe to event for receiving notification of telemetry data transmission status.
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="transmissionId">A unique identifier for the transmitted data.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

	/// <summary>
	/// Method used by client application to unsubscribe from event for receiving notification of telemetry data transmission status.
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="transmissionId">A unique identifier for the transmitted data.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default);

	/// <summary>
	/// Method used by client application to unregister its observer.
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default);

	/// <summary>
	/// Method used by client  to get status of all data being transmitted
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct);

	/// <summary>
	/// Method used by client application to fetch the current status of data being transmitted.
	/// </summary>
	/// <param name="clientAppId">The unique identification of the client app.</param>
	/// <param name="transmissionId">A unique identifier for the transmitted data.</param>
	/// <param name="ct">The instance of <see cref="CancellationToken"/>.</param>
	Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);
}
