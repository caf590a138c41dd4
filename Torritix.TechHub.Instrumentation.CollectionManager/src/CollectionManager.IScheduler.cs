using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.CollectionManager
{
    public sealed partial class CollectionManager
    {
        /// <summary>
        /// Represents the method that will handle expiration of requests for a datatype.
        /// </summary>
        public delegate Task DatatypeRequestsExpiredCallback(DatatypeId datatypeId);

        /// <summary>
        /// Store starts at 1, so DoNotStore is 2 and the default value 0 matches neither member. An
        /// uninitialized field of this type is therefore neither Store nor DoNotStore.
        /// </summary>
        private enum DatabaseBehavior { Store = 1, DoNotStore }

        /// <summary>
        /// 
        /// Manages the lifespan of all active collection requests.
        /// 
        /// Initially allows an fire and forget approach for scheduling activities from any client source to provide the management 
        /// infrastructure required for starting, stopping and tracking the lifespan of both singular and recurrent collection requests.
        /// 
        /// Supports the scheduling of both pre-expired and scheduled submits internally to accommodate the bootstrapping of collection manager upon its restart.
        /// 
        /// Allows for collection requests to be scheduled both from internal and external callers, e.g. Hosted or Out of Proc services via the Collection Manager's API, 
        /// with no advanced notice required.
        /// </summary>
        public interface IScheduler : IDisposable
        {
            /// <summary>
            /// Retrieves a pre-existing request from one of the active requests in the internal scheduler using <see cref="ItemId"/>.
            /// </summary>
            /// <returns>If one is found, the corresponding <see cref="CollectionRequestId"/>, otherwise an empty <see cref="CollectionRequestId"/>.
            /// </returns>
            CollectionRequestId GetActiveCollectionRequestId(DatatypeId datatypeId, ItemId itemId);

            /// <summary>
            /// Gets the active request ids. Typically for a specific datatype.
            /// </summary>
            /// <param name="datatypeId">The datatype identifier to look up.</param>
            List<CollectionRequestId> GetActiveCollectionRequestIds(DatatypeId datatypeId);

            /// <summary>
            /// Gets all <see cref="CollectionRequest"/> for a given <see cref="ClientAppId"/>.
            /// </summary>
            /// <param name="clientAppId">The <see cref="ClientAppId"/> to obtain requests for.</param>
            /// <param name="cancellationToken">A cancellation token.</param>
            /// <returns>
            /// A list of <see cref="CollectionRequest"/>.
            /// </returns>
            List<CollectionRequest> GetAllClientRequests(ClientAppId clientAppId, CancellationToken cancellationToken);
            
            /// <summary>
            /// Gets a <see cref="CollectionRequest"/> for a specific item and datatype for a given <see cref="ClientAppId"/>
            /// </summary>
            /// <param name="clientAppId">The client application ID.</param>
            /// <param name="datatypeId">The datatype ID.</param>
            /// <param name="itemId">The item ID.</param>
            /// <param name="cancellationToken">A cancellation token.</param>
            /// <returns>An instance of <see cref="CollectionRequest"/>.</returns>
            CollectionRequest GetClientRequest(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken);

            /// <summary>
            /// Gets the current state of execution for a given datatype.
            /// </summary>
            /// <param name="datatypeId"><see cref="DatatypeId"/> identifying the datatype for which to get the state.</param>
            /// <returns><see cref="DatatypeState"/> representing the current state of execution.</returns>
            DatatypeState GetDatatypeState(DatatypeId datatypeId);

            /// <summary>
            /// Reports whether or not the scheduler has been started.
            /// </summary>
            /// <returns>
            /// true if the scheduler has been started, otherwise false.
            /// </returns>
            bool IsStarted();

             /// <summary>
             /// Removes all requests from the scheduler for the given client.
             /// </summary>
             /// <param name="clientAppId">Client application ID.</param>
             /// <param name="ct">A cancellation token.</param>
            Task RemoveRequestsAsync(ClientAppId clientAppId, ItemId itemId, CancellationToken ct);

            /// <summary>
            /// Removes all requests from the scheduler for the given datatype.
            /// </summary>
            /// <param name="datatypeId">Datatype identifier.</param>
            /// <param name="ct">A cancellation token.</param>
            Task RemoveRequestsAsync(DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

            /// <summary>
            /// Removes all requests from the scheduler for the given client and datatype.
            /// </summary>
            /// <param name="datatypeId">Datatype identifier.</param>
            /// <param name="clientAppId">The <see cref="ClientAppId"/> for the provided request.</param>
            /// <param name="itemId">The <see cref="ItemId"/> for the provided request.</param>
            /// <param name="ct">A cancellation token.</param>
            Task RemoveRequestsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

            /// <summary>
            /// Removes the scheduled request, as defined by its <see cref="CollectionRequestId"/>, from the scheduler.
            /// </summary>
            /// <param name="requestId">The <see cref="CollectionRequestId"/> representing the identifier of the
            /// active collection request.</param>
            /// <param name="cancellationToken">A cancellation token.</param>
            Task RemoveRequestByIdAsync(CollectionRequestId requestId, CancellationToken cancellationToken);

            /// <summary>
            /// Sets the state of a given datatype to the provided state.
            /// </summary>
            /// <param name="datatypeId"><see cref="DatatypeId"/> identifying the datatype for which to set the state.</param>
            /// <param name="state"><see cref="DatatypeState"/> to set.</param>
            /// <param name="cancellationToken">A cancellation token.</param>
            Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, CancellationToken cancellationToken);

            /// <summary>
            /// Starts the scheduler.
            /// </summary>
            void Start();

            /// <summary>
            /// Stops the scheduler.
            /// </summary>
            void Stop();

            /// <summary>
            /// Submits a new request to the internal scheduler.
            /// </summary>
            /// <param name="request">The newly provided <see cref="CollectionRequest"/> to be submitted to the scheduler.</param>
            /// <param name="cancellationToken">A cancellation token.</param>
            Task SubmitAsync(CollectionRequest request, CancellationToken cancellationToken);

            /// <summary>
            /// An event that is fired when a watch loop for a datatype is completed.
            /// The event args may contain exception information and such in cases of loop aborts.
            /// <see cref="Task.IsFaulted"/>
            /// <see cref="Task.Exception"/>
            /// </summary>
            event EventHandler<WatchLoopCompletedEventArgs>? WatchLoopCompleted;

            /// <summary>
            /// Event triggered when all requests for a datatype have expired.
            /// </summary>
            event DatatypeRequestsExpiredCallback? AllDatatypeRequestsExpired;
        }
    }
}
