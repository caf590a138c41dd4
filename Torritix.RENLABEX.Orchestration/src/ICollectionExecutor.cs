using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Provides Subsystem's client wrapper operations for all calls around collection.
    /// </summary>
    internal interface ICollectionExecutor : IExecutor
    {
        /// <summary>
        /// Kickstart a collection process post assertion of the subsystem being Ready. This must complete within a given timeout,
        /// canceled by ct, or be queued to execute when the Subsystem is assessed to be available. If the timeout has expired,
        /// cancellation will be initiated, or the Subsystem is assessed to be unavailable, the Task will be faulted.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="datatypeId">The id of the datatype being requested to collect and to resolve the returned Task with once complete.</param>
        /// <param name="itemId">The id of the item instance within the given datatype.</param>
        /// <param name="maximumAge">How young this data needs to be when we return it to the caller of this method.</param>
        /// <param name="ct">A cancellation token to enable signalling the operation in progress to stop.</param>
        /// <returns>A Task which, upon resolution with a value, delivers a singular collection of the last collected data for 
        /// the given datatype instance and that which was requested to be collected during this operation.</returns>
        public Task<IAsyncEnumerable<ICollectionDatatypeItem>> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct);

        /// <summary>
        /// Retrieves cached collection data for the given formal request parameters.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="datatypeId">The id of the datatype being requested to collect and to resolve the returned Task with once complete.</param>
        /// <param name="itemId">The id of the item instance within the given datatype.</param>
        /// <param name="from">Oldest time to acquire data from.</param>
        /// <param name="to">Youngest time to acquire data to.</param>
        /// <param name="ct">A receiver of a cancel signal from an external authority to signal the issuer to terminate immediately.</param>
        /// <returns>A Task that signals when the platform client library has been notified of the request, or an exception if notifying the
        /// platform activity client library failed for any reason.</returns>
        public Task<IAsyncEnumerable<ICollectionDatatypeItem>> RetrieveDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct);

        /// <summary>
        /// Kickstart a collection process post assertion of the subsystem being Ready. This must complete within a given timeout,
        /// canceled by ct, or be queued to execute when the Subsystem is assessed to be available. If the timeout has expired,
        /// cancellation will be initiated, or the Subsystem is assessed to be unavailable, the Task will be faulted.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="datatypeIdWithItemId">List of tuples of Datatype id and Item Id that need to be collected.</param>
        /// <param name="maximumAge">How young this data needs to be when we return it to the caller of this method.</param>
        /// <param name="ct">A cancellation token to enable signalling the operation in progress to stop.</param>
        /// <returns>A Task which, upon resolution with a value, delivers a singular collection of the last collected data for 
        /// the given datatype instance and that which was requested to be collected during this operation.</returns>
        public Task<IEnumerable<CollectionDatatypeWithItem>> CollectDatatypeAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, TimeSpan maximumAge, CancellationToken ct);

        /// <summary>
        /// Retrieves cached collection data for the given formal request parameters.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="datatypeIdWithItemId">List of tuples of Datatype, Item Id that need to be collected.</param>
        /// <param name="from">Oldest time to acquire data from.</param>
        /// <param name="to">Youngest time to acquire data to.</param>
        /// <param name="ct">A receiver of a cancel signal from an external authority to signal the issuer to terminate immediately.</param>
        /// <returns>A Task that signals when the platform client library has been notified of the request, or an exception if notifying the
        /// platform activity client library failed for any reason.</returns>
        public Task<IEnumerable<CollectionDatatypeWithItem>> RetrieveDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct);

        /// <summary>
        /// Susbscribe to StreamingDatatype for a given clientAppId.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="datatypeId">The id of the datatype being requested to collect and to resolve the returned Task with once complete.</param>
        /// <param name="itemId">The id of the item instance within the given datatype.</param>
        /// <param name="observer">Stream Observer to get notification of StreamingDatatype</param>
        /// <param name="ct">A receiver of a cancel signal from an external authority to signal the issuer to terminate immediately.</param>
        /// <returns>A Task that signals when the platform client library has been notified of the request, or an exception if notifying the
        /// activity client library failed for any reason.</returns>
        public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct);

        /// <summary>
        /// Susbscribe to StreamingDatatypes for a given clientAppId.
        /// </summary>
        /// <param name="clientAppId">The id of the application requesting the collection.</param>
        /// <param name="typeIdAndItemId">The id of the datatype being requested to collect and to resolve the returned Task with once complete.</param>
        /// <param name="observer">Stream Observer to get notification of StreamingDatatype</param>
        /// <param name="ct">A receiver of a cancel signal from an external authority to signal the issuer to terminate immediately.</param>
        /// <returns>A Task that signals when the platform client library has been notified of the request, or an exception if notifying the
        /// activity client library failed for any reason.</returns>
        public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId,ItemId)> typeIdAndItemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct);


        /// <summary>
        /// Register ThinClientApp to Collection service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="clientAppId">Thin Client ID</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor registration is successful.</returns>
        public Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Unregister ThinClientApp from Collection service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="clientAppId">Thin Client ID</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor is unregistered.</returns>
        public Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct);
        /// <summary>
        /// Calculates whether Collection subsystem is registered for clientAppId.
        /// </summary>
        /// <returns>Returns boolean that indicates whether Collection executor is registered</returns>
        public bool IsRegistered(ClientAppId clientAppId);
    }
}
