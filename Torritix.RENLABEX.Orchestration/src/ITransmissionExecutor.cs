using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Provides wrapper operations for all calls around transmission.
    /// </summary>
    internal interface ITransmissionExecutor : IExecutor
    {
        /// <summary>
        /// Transmits given collection and analysis datatypes.
        /// </summary>
        /// <param name="clientInfo">Client info</param>
        /// <param name="configuration">Transmission configuration</param>
        /// <param name="collectionData">Collection data to transmit</param>
        /// <param name="analysisData">Analysis data to transmit</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Transmission Id</returns>
        public Task<TransmissionId> TransmitCollectionAndAnalysisDatatypeItems(ClientInformation clientInfo,
                                                                               TransmissionConfiguration configuration,
                                                                               IEnumerable<CollectionDatatypeWithItem> collectionData,
                                                                               IEnumerable<AnalysisDatatypeWithItem> analysisData,
                                                                               CancellationToken ct);

        /// <summary>
        /// Transmits given alert datatypes.
        /// </summary>
        /// <param name="clientInfo">Client info</param>
        /// <param name="configuration">Transmission configuration</param>
        /// <param name="data">Alert data to transmit</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Transmission Id</returns>
        public Task<TransmissionId> TransmitAlertDatatypeItems(ClientInformation clientInfo,
                                                               TransmissionConfiguration configuration,
                                                               IEnumerable<AlertDatatypeWithItem> data,
                                                               CancellationToken ct);

        /// <summary>
        /// Register to receive notifications around ongoing transmission.
        /// </summary>
        /// <param name="func">Method to be invoked when transmission happens.</param>
        public void RegisterTransmissionStateChanged(TransmissionNotificationCallback func);

        /// <summary>
        /// Unregister to receive notifications around ongoing transmission.
        /// </summary>
        /// <param name="func">Method to be unregistered.</param>
        public void UnregisterTransmissionStateChanged(TransmissionNotificationCallback func);

        /// <summary>
        /// Register ThinClientApp to Transmission service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="clientAppId">Thin Client ID</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor registration is successful.</returns>
        public Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Unregister ThinClientApp from Transmission service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor is unregistered.</returns>
        public Task<bool> UnregisterAsync(CancellationToken ct);
        /// <summary>
        /// Calculates whether Transmission subsystem is registered for clientAppId.
        /// </summary>
        /// <returns>Returns boolean that indicates whether Transmission executor is registered</returns>
        public bool IsRegistered(ClientAppId clientAppId);
    }
}
