/*
 * Keeps the bookkeeping for four shared keyed stores: every collection request, the pending
 * evaluation times for each key, the active request for each Datatype and Item key, and the
 * running collection operation for each key. The counting properties lock one store and build
 * per-Datatype totals. PromoteIfNeedsPromotion records a request as active, and
 * UpdateDatatypeCollectionOperation starts or replaces the operation for a request. Each works
 * under its own per-Datatype access gate and the scheduler's shared cancellation token. The
 * removal helpers take entries out of the active stores and stop or dispose them, and Dispose
 * cancels the token, disposes every running operation and drops all stores and gates.
 */
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public sealed partial class CollectionManager
{
    /// <summary>
    /// This class is used by the CollectionManager to route collection
    /// requests, and then to manage the actual/immediate scheduling of that
    /// process. The CollectionManager "asks" the Scheduler to evaluate all of
    /// the collection requests it has and to manage them - e.g. how and when
    /// to actually trigger DataCollectors.
    /// </summary>
    private sealed partial class Scheduler : DebugExProperty, IScheduler, IDisposable
    {
        /// <summary>
        /// Represents a fictitious DatatypeId that can be used to allow the
        /// Scheduler.Evaluate(...) API to evaluate considerations for any
        /// Datatype
        /// </summary>
        internal static readonly DatatypeId AnyDatatype = new("{ffffffff-eeee-dddd-cccc-bbbbbbbbbbbb}");

        /// <summary>
        /// Sums, for each Datatype, the client requests held across all of its Item keys. For
        /// example, key (D, item1) with two clients and key (D, item2) with one client give D = 3.
        /// A new dictionary is built under the lock, so the caller can read the result without
        /// holding the lock.
        /// </summary>
        private Dictionary<DatatypeId, int> CountCollectionRequestsByDatatype
        {
            get
            {
                Dictionary<DatatypeId, int> result;
                lock (_collectionRequests)
                {
                    result = [];
                    foreach (KeyValuePair<RequestKey, Dictionary<ClientAppId, CollectionRequest>> request in _collectionRequests)
                    {
                        // The first time a Datatype is seen it is seeded with zero, so the +=
                        // below has an entry to add to.
                        if (!result.ContainsKey(request.Key.DatatypeId))
                        {
                            result[request.Key.DatatypeId] = 0;
                        }
                        result[request.Key.DatatypeId] += request.Value.Count;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Works like the request count, but totals the pending evaluation times held in each key's
        /// sorted set.
        /// </summary>
        private Dictionary<DatatypeId, int> CountEvaluationTimesByDatatype
        {
            get
            {
                Dictionary<DatatypeId, int> result;
                lock (_evaluationSchedule)
                {
                    result = [];
                    foreach (KeyValuePair<RequestKey, SortedSet<DateTimeOffset>> request in _evaluationSchedule)
                    {
                        if (!result.ContainsKey(request.Key.DatatypeId))
                        {
                            result[request.Key.DatatypeId] = 0;
                        }
                        result[request.Key.DatatypeId] += request.Value.Count;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Locks the store for the read, so the count is taken while no other lock holder is
        /// changing it.
        /// </summary>
        private int CountActiveRequests
        {
            get
            {
                lock (_activeCollectionRequests)
                {
                    return _activeCollectionRequests.Count;
                }
            }
        }

        /// <summary>
        /// Same locked read as the active request count, applied to the running operations.
        /// </summary>
        private int CountActiveOperations
        {
            get
            {
                lock (_activeCollectionOperations)
                {
                    return _activeCollectionOperations.Count;
                }
            }
        }

        /// <summary>
        /// Builds a readable phrase for reporting requests, and a null client or Datatype widens
        /// it. With no client, no Datatype and a non-specific Item it yields only "all Datatypes".
        /// With a client and a specific Item it yields "made by application …", then the resolved
        /// Datatype name, then "whose Item is" with the quoted Item.
        /// </summary>
        internal static string DescribeRequests(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId)
        {
            StringBuilder description = new StringBuilder();
            if (clientAppId is not null)
            {
                description.Append($"made by application {clientAppId} for ");
            }

            // Uses the Datatype's resolved name, or "all Datatypes" when no Datatype is given.
            description.Append(datatypeId is not null ? DatatypeNameResolver.GetName(datatypeId) : "all Datatypes");

            // Only a specific Item narrows the phrase; an Item that is not specific adds nothing.
            if (itemId.IsSpecific)
            {
                description.Append($" whose Item is \"{itemId}\"");
            }

            return description.ToString();
        }

        /// <summary>
        /// Reports whether the given request id is the one currently active for the Datatype and
        /// Item key. A key with no active request throws KeyNotFoundException rather than returning
        /// false, so callers must know the key exists.
        /// </summary>
        private bool IsActiveRequest(DatatypeId datatypeId, ItemId itemId, CollectionRequestId requestId)
        {
            if (!_activeCollectionRequests.TryGetValue(new RequestKey(datatypeId, itemId), out CollectionRequest activeRequest))
            {
                throw new KeyNotFoundException($"There is no active operation for datatypeId {datatypeId} and itemId {itemId}");
            }

            return activeRequest.RequestId == requestId;
        }

        /// <summary>
        /// Same check against the running operation's request. When the key is missing, the
        /// exception message lists every key currently present, written as "Datatype,Item" pairs
        /// joined by "|".
        /// </summary>
        private bool IsActiveOperation(DatatypeId datatypeId, ItemId itemId, CollectionRequestId requestId)
        {
            if (!_activeCollectionOperations.TryGetValue(new RequestKey(datatypeId, itemId), out CollectionOperation operation))
            {
                throw new KeyNotFoundException($"There is no active operation for datatypeId {datatypeId} and itemId {itemId}: " +
                    $"{string.Join("|", _activeCollectionOperations.Keys.Select(k => $"{k.DatatypeId},{k.ItemId}"))}.");
            }

            return operation.Request.RequestId == requestId;
        }

        /// <summary>
        /// Returns the faulted flag of the running operation for the key, and throws
        /// KeyNotFoundException when no operation exists. The canceled and completed checks below
        /// follow the same pattern.
        /// </summary>
        private bool OperationIsFaulted(DatatypeId datatypeId, ItemId itemId)
        {
            if (!_activeCollectionOperations.TryGetValue(new RequestKey(datatypeId, itemId), out CollectionOperation operation))
            {
                throw new KeyNotFoundException($"There is no active operation for datatypeId {datatypeId} and itemId {itemId}");
            }

            return operation.IsFaulted;
        }

        private bool OperationIsCanceled(DatatypeId datatypeId, ItemId itemId)
        {
            if (!_activeCollectionOperations.TryGetValue(new RequestKey(datatypeId, itemId), out CollectionOperation operation))
            {
                throw new KeyNotFoundException($"There is no active operation for datatypeId {datatypeId} and itemId {itemId}");
            }

            return operation.IsCanceled;
        }

        private bool OperationIsCompleted(DatatypeId datatypeId, ItemId itemId)
        {
            if (!_activeCollectionOperations.TryGetValue(new RequestKey(datatypeId, itemId), out CollectionOperation operation))
            {
                throw new KeyNotFoundException($"There is no active operation for datatypeId {datatypeId} and itemId {itemId}");
            }

            return operation.IsCompleted;
        }

        /// <summary>
        /// Makes the candidate the active request for its key unless an equal request is already
        /// active. Datatypes in the NotApplicable or Disabled state are never promoted and return
        /// false. Requests count as equal only when RequestId, Interval and Duration all match, so
        /// the same id with a new Interval is still promoted. Returns true when the store was
        /// written.
        /// </summary>
        private async Task<bool> PromoteIfNeedsPromotion(CollectionRequest activeRequestCandidate)
        {
            bool promoted = false;
            if (_datatypeStates[activeRequestCandidate.DatatypeId] is DatatypeState.NotApplicable or DatatypeState.Disabled)
            {
                return false;
            }

            RequestKey requestKey = new RequestKey(activeRequestCandidate);
            // The gate is keyed by Datatype, so promotions for different Items of one Datatype
            // wait for each other, and the wait ends early if the shared token is cancelled.
            using (await _activeCollectionRequestsAccess.AcquireAsync(activeRequestCandidate.DatatypeId, _tokenSource.Token))
            {
                // Promote this request to active if there isn't an active request
                // or if the requests are different in any way
                bool needsPromotion = !(_activeCollectionRequests.TryGetValue(requestKey, out CollectionRequest activeRequest) &&
                    activeRequest.RequestId == activeRequestCandidate.RequestId &&
                    activeRequest.Interval == activeRequestCandidate.Interval && activeRequest.Duration == activeRequestCandidate.Duration);
                if (needsPromotion)
                {
                    // Inserts the candidate or overwrites the existing entry with it; the request
                    // it replaces is not stopped here.
                    _ = _activeCollectionRequests.AddOrUpdate(requestKey, _ => activeRequestCandidate, (_, _) => activeRequestCandidate);

                    _log.Verbose($"{nameof(EvaluateSchedule)}: For datatype {activeRequestCandidate.DatatypeMetadata.Name}, set request {activeRequestCandidate.RequestId} " +
                        $"as the active request.");

                    promoted = true;
                }

                if (needsPromotion && !promoted)
                {
                    throw new DtpException($"Failed to promote request {activeRequestCandidate.RequestId} to ACTIVE.");
                }
            }

            return promoted;
        }

        /// <summary>
        /// For the request's key, either starts a new CollectionOperation or disposes the running
        /// one and starts a replacement, all under the per-Datatype operations gate. A
        /// DatatypeNotApplicableException is handled by removing this client's requests for the
        /// Datatype and logging at debug level, so it does not propagate. Any other exception is
        /// logged and rethrown.
        /// </summary>
        private async Task UpdateDatatypeCollectionOperation(CollectionRequest activeRequest)
        {
            try
            {
                RequestKey requestKey = new RequestKey(activeRequest);
                using (await _activeCollectionOperationsAccess.AcquireAsync(activeRequest.DatatypeId, _tokenSource.Token))
                {
                    _activeCollectionOperations.AddOrUpdate(
                        requestKey,
                        _ =>
                        {
                            CollectionOperation operation = new CollectionOperation(activeRequest, _log, _tokenSource.Token);
                            _log.Info($"{nameof(EvaluateSchedule)}: Starting collection operations for {activeRequest.DatatypeMetadata.Name} using request {activeRequest.RequestId}");
                            operation.Start();
                            return operation;
                        },
                        (_, operation) =>
                        {
                            _log.Info($"{nameof(EvaluateSchedule)}: Updating collection operations for {activeRequest.DatatypeMetadata.Name} to align with request {activeRequest.RequestId}...");
                            // The old operation is disposed before its replacement is built and
                            // started, so this update does not leave both running for the key.
                            operation?.Dispose();

                            operation = new CollectionOperation(activeRequest, _log, _tokenSource.Token);
                            operation.Start();
                            return operation;
                        });
                }
            }
            catch (DatatypeNotApplicableException dnae)
            {
                // ItemId.All widens the removal to every Item of this Datatype for this client,
                // not only the request that failed.
                await RemoveRequestsAsync(activeRequest.ClientAppId, activeRequest.DatatypeId, ItemId.All, _tokenSource.Token);
                _log.Debug(dnae, "Datatype " + activeRequest.DatatypeMetadata.Name + " no longer applicable for collection");
            }
            catch (Exception e)
            {
                _log.Error("Failed to update the collection operations for " + activeRequest.DatatypeMetadata.Name).Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Removes one client's active requests for one Datatype, either for a single Item or, with
        /// ItemId.All, for every Item, and stops each removed request. A failure while stopping is
        /// only logged as a warning. All() stops at the first key that TryRemove no longer finds,
        /// skipping the remaining keys, and a DtpException is then thrown.
        /// </summary>
        private void HandleRemoveActiveCollectionRequests(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId)
        {
            _log.Debug(datatypeId, $"Removing client {clientAppId} datatype {datatypeId} item {itemId} request");

            if (!_activeCollectionRequests
                .Where(kvp => kvp.Key.DatatypeId == datatypeId && (itemId.IsAll || kvp.Key.ItemId == itemId) && kvp.Value.ClientAppId == clientAppId)
                .Select(kvp => kvp.Key)
                .All(k =>
                {
                    if (!_activeCollectionRequests.TryRemove(k, out CollectionRequest request))
                    {
                        return false;
                    }

                    try
                    {
                        request.Stop();
                    }
                    catch (Exception e)
                    {
                        _log.Warning($"Failed while disposing an active collection request with id {request.RequestId}: {e}");
                    }
                    return true;
                }))
            {
                throw new DtpException("Failed to remove some requests from the scheduler");
            }
        }

        /// <summary>
        /// Same removal and stop sequence, but without a client filter, so the active requests of
        /// all clients for the Datatype, limited to the Item unless ItemId.All, are cleared.
        /// </summary>
        private void HandleRemoveCollectionRequestsByDatatypes(DatatypeId datatypeId, ItemId itemId)
        {
            if (!_activeCollectionRequests
               .Where(kvp => kvp.Key.DatatypeId == datatypeId && (itemId.IsAll || kvp.Key.ItemId == itemId))
               .Select(kvp => kvp.Key)
               .All(k =>
               {
                   if (!_activeCollectionRequests.TryRemove(k, out CollectionRequest request))
                   {
                       return false;
                   }

                   try
                   {
                       request.Stop();
                   }
                   catch (Exception e)
                   {
                       _log.Warning($"Failed while disposing an active collection request with id {request.RequestId}: {e}");
                   }
                   return true;
               }))
            {
                throw new DtpException("Failed to remove some requests from the scheduler");
            }
        }

        /// <summary>
        /// Clears one client's active requests across every Datatype, limited to one Item unless
        /// ItemId.All. It fails in the same way when a key disappears before TryRemove.
        /// </summary>
        private void HandleRemoveCollectionRequestsByClient(ClientAppId clientAppId, ItemId itemId)
        {
            _log.Debug($"Removing client {clientAppId} all datatypes requests");

            if (!_activeCollectionRequests
               .Where(kvp => kvp.Value.ClientAppId == clientAppId && (itemId.IsAll || kvp.Key.ItemId == itemId))
               .Select(kvp => kvp.Key)
               .All(k =>
               {
                   if (!_activeCollectionRequests.TryRemove(k, out CollectionRequest request))
                   {
                       return false;
                   }

                   try
                   {
                       request.Stop();
                   }
                   catch (Exception e)
                   {
                       _log.Warning($"Failed while disposing an active collection request with id {request.RequestId}: {e}");
                   }
                   return true;
               }))
            {
                throw new DtpException("Failed to remove some requests from the scheduler");
            }
        }

        /// <summary>
        /// Removes and disposes the running operations whose request belongs to the given client
        /// and Datatype, and also to the given Item unless itemId is All. When nothing matches, it
        /// logs at info level and returns without error, whereas the request removal helpers throw
        /// when a removal fails.
        /// </summary>
        private void HandleRemoveCollectionOperations(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId)
        {
            Func<KeyValuePair<RequestKey, CollectionOperation>, bool> operationFilter;
            if (itemId.IsAll)
            {
                operationFilter = kvp =>
                    kvp.Key.DatatypeId == datatypeId
                    && kvp.Value.Request.ClientAppId == clientAppId;
            }
            else
            {
                operationFilter = kvp =>
                    kvp.Key.DatatypeId == datatypeId
                    && kvp.Value.Request.ClientAppId == clientAppId
                    && kvp.Value.Request.ItemId == itemId;
            }

            // The query is lazy: Any() and the foreach each enumerate the live dictionary
            // separately, so they can see different entries if the dictionary changes between
            // them.
            IEnumerable<(RequestKey, CollectionOperation)> operations = _activeCollectionOperations.Where(operationFilter).Select(kvp => (kvp.Key, kvp.Value));
            if (operations?.Any() != true)
            {
                _log.Info(datatypeId, $"There was no active operation for datatype {datatypeId}, itemId {itemId} by client {clientAppId}");
                return;
            }

            foreach ((RequestKey key, CollectionOperation operation) in operations)
            {
                // A failed TryRemove is logged and skipped, and that operation is then not
                // disposed by this call.
                if (!_activeCollectionOperations.TryRemove(key, out CollectionOperation removed))
                {
                    _log.Error($"Failed to remove an active operation");
                    continue;
                }

                // Disposes the operation captured during enumeration, which is the one the key
                // pointed to when the pair was read.
                operation?.Dispose();
            }
        }

        #region IDisposable support

        /// <summary>
        /// Destructor for this class that will execute only in cases where
        /// the user didn't properly dispose the service.
        /// </summary>
        ~Scheduler()
        {
            Dispose(false);
        }

        /// <summary>
        /// The managed cleanup runs here, and SuppressFinalize stops the finalizer from running
        /// later for an object already released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once; every later call returns at the _disposed check. Only the explicit path
        /// (disposing true) releases managed members, while the finalizer path only sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The shared token is cancelled first, so waits on the access gates and operations
                // created with this token see the cancellation before their resources are
                // released.
                _tokenSource?.Cancel();
                _tokenSource = null;
                _scheduleEvaluator?.Dispose();
                _scheduleEvaluator = null;

                _cancellationEvent?.Dispose();
                _cancellationEvent = null;

                _collectionRequests = null;
                _evaluationSchedule = null;
                _activeCollectionRequests = null;

                // Each running operation is cancelled and then disposed. This loop reads the
                // field, so it must run before the field is set to null.
                foreach (CollectionOperation operation in _activeCollectionOperations.Values)
                {
                    operation.Cancel();
                    operation.Dispose();
                }
                _activeCollectionOperations = null;

                // The four access gates are disposed last, after the stores they guard have been
                // dropped.
                _collectionRequestsAccess.Dispose();
                _collectionRequestsAccess = null;
                _evaluationScheduleAccess.Dispose();
                _evaluationScheduleAccess = null;
                _activeCollectionRequestsAccess.Dispose();
                _activeCollectionRequestsAccess = null;
                _activeCollectionOperationsAccess.Dispose();
                _activeCollectionOperationsAccess = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Validates the scheduler's inputs: a null log or a null cache-update callback throws
        /// ArgumentException naming that parameter.
        /// </summary>
        private void ValidateSchedulerParams(
            IDtpLog log,
            Action<DatatypeId,
            List<ICollectionDatatypeItem>> updateDatatypeCache,
            CancellationToken cancellationToken)
        {
            string message;
            if (log is null)
            {
                message = "The log object can't be null.";
                throw new ArgumentException(message, nameof(log));
            }

            if (updateDatatypeCache is null)
            {
                message = "The method to update the cache should not be null.";
                throw new ArgumentException(message, nameof(updateDatatypeCache));
            }

            // A default CancellationToken can never be cancelled, so it is rejected; this case is
            // also logged before the exception is thrown.
            if (cancellationToken == default)
            {
                message = $"Must not use a default cancellation token.";
                _log.Error("ValidateSchedulerParams: " + message);
                throw new ArgumentException(message, nameof(cancellationToken));
            }
        }
        #endregion IDisposable support
    }
}
