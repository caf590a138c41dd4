namespace Torritix.TechHub.Instrumentation.CollectionManager
{
    using Common;
    using Common.Attributes;
    using Common.Utilities.Extensions;
    using Common.Utilities.Helpers;
    using Common.PluginInterfaces.Instrumentation;
    using Configuration;
    using Client.Framework.Common;
    using Client.Framework.Interfaces;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Exceptions;
    using Interfaces;
    using Sdk.Common.Identifiers;
    using Sdk.Common.Utilities.Extensions;
    using Sdk.Common.Utilities.Helpers;
    using Sdk.Metadata;
    using Common.PluginInterfaces;
    using Sdk.Common.PluginInterfaces;
    using Sdk.Common.PluginInterfaces.DataManager;
    using TechHub.Metadata;
    using Sdk.Common.Utilities.BaseClasses;
    using Sdk.Common.Utilities.Logging;
    using Sdk.Exceptions;
    using Sdk.Common.Exceptions;
    using DatatypeId = Sdk.Common.Identifiers.DatatypeId;

    /// <summary>
    /// Collection manager plugin. Handles routing and scheduling collection requests. This lives in the 
    /// Instrumentation sub-agent and is exposed to UA.
    /// </summary>
#pragma warning disable CS0067
    public sealed partial class CollectionManager : BaseMetadataAggregator<ICollector, ICollectionDatatypeMetadata>,
                                            ICollectionManager, IDatatypeStateManagement, IDatatypeRestrictions
    {
        /// <summary>
        /// Checks the incoming metadata for duplicate datatype ownership.
        /// </summary>
        /// <param name="datatypeMetadata">
        /// The list of collected <see cref="ICollectionDatatypeMetadata"/>.
        /// Can be an empty list but not null.
        /// </param>
        /// <exception cref="DtpException">
        /// Thrown if there are duplicate datatype claims in <paramref name="datatypeMetadata"/>. 
        /// The exception message will explain which datatype and all culprit plugins.
        /// </exception>
        private static void ThrowIfDuplicateDatatypes(ICollectionDatatypeMetadata[] datatypeMetadata)
        {
            // Groups the claims by datatype ID; any group with more than one entry means two or
            // more collectors claim the same datatype. An empty array yields no groups and the
            // method returns without throwing.
            var duplicateOwners = datatypeMetadata.GroupBy(m => m.DatatypeId)
                                                  .Where(g => g.Count() > 1)
                                                  .Select(g => g.Key)
                                                  .ToList();
            if (duplicateOwners?.Any() == true)
            {
                var messages = new StringBuilder();
                // Every claim for each duplicated ID is listed, so the message names all plugins
                // involved. For example, two collectors both claiming the same ID produce two
                // lines under that ID.
                foreach (var id in duplicateOwners)
                {
                    foreach (var meta in Array.FindAll(datatypeMetadata, m => m.DatatypeId == id))
                    {
                        messages.Append($"\tDatatype ID: {meta.DatatypeId}, Datatype Name: {meta.Name}, "
                                      + $"Plugin ID: {meta.PluginId}\n");
                    }
                }

                // This is thrown after all duplicates are gathered, so a single failure reports
                // every conflicting datatype rather than only the first one found.
                throw new DtpException($"There are multiple {nameof(ICollector)} plugins claiming ownership of the "
                                     + $"following datatype IDs: \n{messages}");
            }
        }

        /// <summary>
        /// Validates whether the dependency on the data manager has been resolved.
        /// </summary>
        /// <exception cref="PluginNotReadyException">
        /// Thrown if the dependency resolution progress is not verified.
        /// </exception>
        private void ValidateDataManagerDependency()
        {
            if (_instrumentationDm == null)
            {
                throw new PluginNotReadyException("The Data Manager dependency has not been "
                                                + "initialized yet");
            }
        }

        /// <summary>
        /// Submits persisted requests to the scheduler.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token</param>
        private async Task LoadCollectionRequestsAsync(CancellationToken cancellationToken)
        {
            // The data manager is used below to read and delete persisted requests, so this throws
            // PluginNotReadyException before any of that is attempted.
            ValidateDataManagerDependency();

            _log.Trace($"{nameof(LoadCollectionRequestsAsync)}: Attempting to load collection requests");
            // The result is consumed with await foreach. A null result means nothing was
            // persisted, and the method returns before any removal pass.
            var schedulables = _instrumentationDm.LoadCollectionRequestsAsync(cancellationToken);

            var requestsToRemove = new List<CollectionRequestData>();
            if (schedulables == null)
            {
                _log.Info("There weren't any collection requests to restore.");
                return;
            }

            // Each restored request is handled on its own. A failure is logged and the loop moves
            // on, so one bad record cannot stop the others from reaching the scheduler.
            await foreach (var request in schedulables)
            {
                try
                {
                    // The unknown-ID check must run before NotApplicable(), which reads
                    // ShortestCollectionInterval from the metadata lookup and assumes a match was
                    // found.
                    if (InvalidRequest(request))
                    {
                        continue;
                    }

                    // Requests whose interval is now shorter than the allowed minimum are skipped
                    // but not deleted. Only requests with unknown IDs are queued for removal.
                    if (NotApplicable(request))
                    {
                        continue;
                    }
                    // DoNotStore is used because these requests were just read from the database.
                    // Storing them again would write a second copy of each record.
                    await RegisterCollectionRequestInternalAsync(request, DatabaseBehavior.DoNotStore, cancellationToken);
                }
                catch (Exception e)
                {
                    _log.Error("Failed to restore a request to the scheduler").Debug(request.DatatypeId, e);
                }
            }

            _log.Verbose($"Restored collection requests and pre-loaded the scheduler.");

            // Deletion runs only after the whole stream has been read, so the persisted store is
            // not changed while it is being enumerated.
            await removeInvalidRequestsAsync();

            #region Local Functions

            bool InvalidRequest(CollectionRequestData request)
            {
                if (AvailableDatatypeMetadata.FirstOrDefault(m => m.DatatypeId == request.DatatypeId) != null)
                {
                    // Datatype ID is known by a plugin (all good). 
                    return false;
                }

                // Datatype ID is unknown by anyone. That's a shame, but is harmless to our operation. We'll mark
                // this request to remove it later as it takes up a not-insignificant amount of database space.
                requestsToRemove.Add(request);
                _log.Warning("Ignoring restoring persisted request " +
                                $"{request}. It references an unquantifiable DatatypeId.");
                return true;
            }

            bool NotApplicable(CollectionRequestData request)
            {
                var meta = AvailableDatatypeMetadata.FirstOrDefault(m => m.DatatypeId == request.DatatypeId);
                
                // A zero interval is exempt from the minimum-interval rule. For example, with a
                // minimum of 5 minutes, a request of 1 minute is skipped, while a request of zero
                // is still restored.
                if (request.Interval < meta.ShortestCollectionInterval && TimeSpan.Zero != request.Interval)
                {
                    _log.Warning("Ignoring restoring persisted request " +
                                $"{request}. it is not applicable.");
                    return true;
                }

                return false;
            }

            async Task removeInvalidRequestsAsync()
            {
                foreach (var request in requestsToRemove)
                {
                    try
                    {
                        _log.Info($"Removing the invalid persisted request " +
                                 $"{request.ClientAppId} -> {request.DatatypeId} ");
                        // Each deletion is attempted on its own. A failed delete is logged at
                        // debug level only, and the remaining removals still run.
                        await _instrumentationDm.RemoveCollectionRequestsAsync(request.DatatypeId,
                            request.ClientAppId,
                            request.ItemId,
                            cancellationToken);
                    }
                    catch (Exception e)
                    {
                        _log.Debug(e,
                                   $"Removal of persisted request for {request.ClientAppId} -> {request.DatatypeId} " +
                                   $"failed");
                    }
                }
            }

            #endregion
        }

        private void OnDatatypeValueChanged(object sender, DatatypeValueChangedArg e)
        {
            var datatypeId = e.DatatypeId;
            var itemId = e.ItemId;
            var name = DatatypeNameResolver.GetName(e.DatatypeId);

            try
            {
                // We will need to store early events if we don't have a scheduler or dependency data manager.
                if (!_schedulerInitialized || _instrumentationDm == null)
                {
                    _log.Info($"Early event for {name} stored for later fulfillment");
                    lock (_earlyDatatypeValueChangedEvents)
                    {
                        _earlyDatatypeValueChangedEvents.Value.Add((sender, e));
                    }

                    return;
                }

                // This blocks the event-raising thread until notification support has started, or
                // until the plugin token is cancelled.
                _notificationSupport.WaitForStart(_tokenSource.Token);

                // Avoid creating and spawning a task that would end up completing very quickly.
                // Run conditions that prevent fulfillment.
                if (_datatypeCollectionRestrictions.IsRestricted(datatypeId))
                {
                    return;
                }


                // Fulfillment runs as fire-and-forget, so the event source is not held up by
                // collection. Errors inside the task are caught and logged there, and the task
                // itself is discarded.
                _ = Task.Run(async () =>
                           {
                               // A shared reader lock is taken so an event can run alongside other
                               // readers while a state change, which needs the writer lock, is
                               // held off.
                               var rwLock = await _datatypeStatesAccess.AcquireReaderAsync(datatypeId, _tokenSource.Token);
                               
                               try
                               {
                                   // Check after acquiring the lock since the state could have changed by the time
                                   // we got here.
                                   var currentState = _scheduler.GetDatatypeState(datatypeId);
                                   // Event collection proceeds only when the datatype is Active.
                                   // Dormant and Disabled both skip collection.
                                   if (currentState is DatatypeState.Dormant or DatatypeState.Disabled)
                                   {
                                       _log.Verbose($"Datatype {name} was not collected since its current state is "
                                                  + "disabled or dormant");
                                       return;
                                   }

                                   CollectionRequest request = default;

                                   try
                                   {
                                       request = new CollectionRequest(this,
                                                                       new CollectionRequestData(_eventAppId,
                                                                                                 datatypeId,
                                                                                                 itemId,
                                                                                                 CollectionReason.EventBased));

                                       _log.Trace($"{nameof(OnDatatypeValueChanged)}: Fulfilling client app "
                                                + $"{request.ClientAppId} request for {request.DatatypeMetadata.Name}...");


                                       await request.FulfillAsync(_tokenSource.Token);

                                       _log.Trace($"{nameof(OnDatatypeValueChanged)}: Returning results to client app"
                                                + $" {request.ClientAppId}.");
                                   }
                                   catch (DatatypeNotApplicableException)
                                   {
                                       // A non-applicable datatype has its event-app requests for
                                       // every item removed, so later events for it stop reaching
                                       // the collector.
                                       try
                                       {
                                           // We can't leave this unprocessed. Remove the event-based request since
                                           // it is not going to be processed.
                                           await _scheduler.RemoveRequestsAsync(_eventAppId, datatypeId, ItemId.All,
                                                                                _tokenSource.Token);
                                           _log.Error(datatypeId, "Not applicable for collection. Request removed.");
                                           return;
                                       }
                                       catch (Exception ex)
                                       {
                                           _log.Error(datatypeId, "Failed to remove a non-applicable request.")
                                               .Debug(ex);
                                           return;
                                       }
                                   }
                                   catch (Exception exception)
                                   {
                                       _log.Error($"Failed to fulfill the event-based request for datatype "
                                                + $"{e.DatatypeId}").Debug(exception,
                                                                             $"Fulfilling the event-based request for "
                                                                           + $"datatype {e.DatatypeId}");
                                   }
                                   finally
                                   {
                                       // The request is stopped on every path. It may still be
                                       // null if construction itself threw, hence the
                                       // null-conditional call.
                                       request?.Stop();
                                   }
                               }
                               finally
                               {
                                   rwLock?.Dispose();
                               }
                           }, _tokenSource.Token);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to handle the event-based request for datatype "
                         + $"{e.DatatypeId}").Debug(ex, $"Receiving the event-based request for datatype {e.DatatypeId}");
            }
        }

        private async Task<CollectionRequestId> RegisterCollectionRequestInternalAsync(CollectionRequestData collectionRequest,
            DatabaseBehavior behavior,
            CancellationToken cancellationToken)
        {
            ValidateDataManagerDependency();

            // Guard against a null scheduler. This can happen if a client submits a request before we've finished
            // initializing, or if the scheduler ends up not starting for some reason.
            if (!_schedulerInitialized)
            {
                throw new DtpException("The scheduler has not been started yet");
            }

            // This check runs before any interval lookup or lock, so a blocked or throttled
            // datatype is rejected cheaply. The message says "blocked" if IsBlocked is true, and
            // "throttled" otherwise.
            if (_datatypeCollectionRestrictions.IsRestricted(collectionRequest.DatatypeId))
            {
                throw new DatatypeCollectionRestrictionException($"{DatatypeNameResolver.GetName(collectionRequest.DatatypeId)} is currently " +
                                                $"{(_datatypeCollectionRestrictions.IsBlocked(collectionRequest.DatatypeId) ? "blocked" : "throttled")}");
            }

            var shortestCollectionInterval = 
                await GetShortestCollectionIntervalAsync(collectionRequest.DatatypeId, cancellationToken).ConfigureAwait(false);

            // There is no zero-interval exemption here, unlike in the restore path, so a zero
            // interval passes only when the shortest allowed interval is zero or less.
            if(collectionRequest.Interval < shortestCollectionInterval)
            {
                throw new DisallowedIntervalException($"Collection interval should not be less than allowed shortest interval {shortestCollectionInterval}");
            }

            var request = new CollectionRequest(this, collectionRequest);
            // An upgradeable reader lets the state be read together with readers, and converts to
            // a writer only when a Dormant-to-Active change is needed.
            var rwLock = await _datatypeStatesAccess.AcquireUpgradeableReaderAsync(collectionRequest.DatatypeId, cancellationToken);

            try
            {
                var currentState = _scheduler.GetDatatypeState(collectionRequest.DatatypeId);
                // A Disabled datatype rejects new requests. The lock is still released in the
                // finally block.
                if (currentState == DatatypeState.Disabled)
                {
                    _log.Error($"{collectionRequest.ClientAppId} attempted to request {collectionRequest.DatatypeId}, "
                             + $"which is currently disabled.");
                    throw new DisabledDatatypeException($"{collectionRequest.DatatypeId} is currently disabled.");
                }

                // As soon as someone asks for the datatype's services we set it to active, regardless of whether the
                // collection of the actual hardware is ever successful or possible on the system.

                if (currentState is DatatypeState.Dormant or DatatypeState.Idle)
                {
                    _log.Info($"{nameof(RegisterCollectionRequestAsync)}: Marking datatype "
                              + $"{collectionRequest.DatatypeId} as {DatatypeState.Active} now that it has been requested.");

                    // Upgrade to a writeable lock for state change.
                    await rwLock.UpgradeAsync(cancellationToken);

                    // The Owner role is used here. The lock-free setter refuses Owner only for
                    // transitions into or out of Disabled, and this one is Dormant to Active.
                    await LockFreeSetDatatypeStateInternalAsync(collectionRequest.DatatypeId,
                                                                DatatypeState.Active,
                                                                UserRole.Plugin,
                                                                cancellationToken);
                }
            }
            finally
            {
                rwLock?.Dispose();
            }

            _log.Info($"{nameof(RegisterCollectionRequestAsync)}: Prepared client app {request.ClientAppId} request "
                      + $"{request.RequestId} for datatype {request.DatatypeMetadata.Name}.");
            _log.Trace($"{nameof(RegisterCollectionRequestAsync)}: Request details: "
                      + $"{JsonConvert.SerializeObject(request, Formatting.Indented)}");

            // If the service consumer want to expire the request, we will use a cancellation token
            // on the request to wait for the expiry time and then stop the request.
            request.WatchExpiry(async r =>
            {
                try
                {
                    // Cancel the client request first before stopping the expiry request watch since the watch
                    // has access to collection metadata.
                    _log.Info($"Removing expired request {r.RequestId} for {r.DatatypeId} by {r.ClientAppId}");
                    // The client request is cancelled before Stop, because the expiry watch still
                    // reads request metadata during the cancel.
                    await CancelClientRequestAsync(r.ClientAppId, r.DatatypeId, r.ItemId, _tokenSource.Token);
                    r.Stop();
                }
                catch (Exception e)
                {
                    _log.Warning($"An exception occurred while handling an expired collection request: {e}");
                }
            });

            // Submit the scheduler request and the expiration token value.
            _log.Info($"{nameof(RegisterCollectionRequestAsync)}: " +
                              $"Notifying the scheduler of request {request.RequestId}...");
            // The request is submitted before it is persisted. If the save fails, the submission
            // is rolled back, so the scheduler never keeps a request the caller was told had
            // failed.
            await _scheduler.SubmitAsync(request, cancellationToken);

            try
            {
                // Store the request to the database.
                if (behavior == DatabaseBehavior.Store)
                {
                    _log.Info($"{nameof(RegisterCollectionRequestAsync)}: Saving the request to the "
                              + "DataManager...");
                    await _instrumentationDm.SaveCollectionRequestAsync(collectionRequest, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Rollback the schedule addition.
                _log.Error("Failed to store collection request to the database")
                    .Debug(ex, "Storing submitted request to the database");
                try
                {
                    await _scheduler.RemoveRequestByIdAsync(request.RequestId, cancellationToken);
                }
                catch (Exception ex2)
                {
                    _log.Error($"Failed to fully rollback the schedule submission of request {request.RequestId}")
                        .Debug(request.DatatypeId, ex2);
                    // If both the save and the rollback fail, both exceptions are surfaced
                    // together, and the scheduler may still hold the request.
                    throw new AggregateException(ex, ex2);
                }

                throw;
            }

            // Return requestId to the calling CA.
            _log.Info($"{nameof(RegisterCollectionRequestAsync)}: Returning request ID {request.RequestId} to client "
                         + $"app {request.ClientAppId}.");
            return request.RequestId;
        }

        private async Task SetDatatypeStateInternalAsync(DatatypeId datatypeId,
                                                         DatatypeState state,
                                                         UserRole role,
                                                         CancellationToken ct)
        {
            // The exclusive writer lock serialises state changes per datatype against the readers
            // in the event and register paths.
            var rwLock = await _datatypeStatesAccess.AcquireWriterAsync(datatypeId, ct);
            try
            {
                await LockFreeSetDatatypeStateInternalAsync(datatypeId, state, role, ct);
            }
            finally
            {
                rwLock?.Dispose();
            }
        }

        /// <summary>
        /// The caller must already hold the writer lock, or an upgraded lock, for this datatype.
        /// Nothing in this method takes one.
        /// </summary>
        private async Task LockFreeSetDatatypeStateInternalAsync(DatatypeId datatypeId,
                                                                 DatatypeState state,
                                                                 UserRole role,
                                                                 CancellationToken cancellationToken)
        {
            if (!_schedulerInitialized)
            {
                throw new DtpException("Cannot call SetDatatypeStateAsync before the scheduler has been started.");
            }

            if (AvailableDatatypeMetadata == null)
            {
                throw new DtpException("Cannot call SetDatatypeStateAsync before the collectors have been started.");
            }

            // Get metadata, even if the datatype is currently disabled. Unless the datatype id itself
            // is garbage (this is unlikely), we should be able to pull metadata up (since authoring is decoupled from
            // how or when individual collectors are instantiated).
            var metadata = GetMetadata(datatypeId)
                ?? throw new ArgumentException("No metadata corresponds to id datatypeId", nameof(datatypeId));

            var previousState = _scheduler.GetDatatypeState(datatypeId);
            // Any move into or out of Disabled needs Admin, whatever the other state is.
            // Transitions between Active and Dormant are open to any role.
            if (previousState == DatatypeState.Disabled || state == DatatypeState.Disabled)
            {
                if (role != UserRole.Admin)
                {
                    throw new ConfigurationException($"A caller with role {role} cannot change a datatype from/to "
                        + $"{DatatypeState.Disabled}");
                }
            }

            // Persist the admin change keeping in mind that an admin change to the datatype state for which a collection
            // scheduler hasn't been registered could not reach here in the first place. This means that for admin's
            // usage atleast, an invalid datatype id would be caught before we actually make it here.
            //
            // This may seem redundant, but need to validate that all client apps are able to treat persisted state
            // changes to disable as idempotent if possible for a given datatype at startup.
            if (role == UserRole.Admin)
            {
                try
                {
                    // Admin changes are persisted before the scheduler is touched. If persistence
                    // fails or returns false, the method throws and the in-memory state is left
                    // unchanged.
                    if (!await _instrumentationDm.UpdateDatatypeStateAsync(datatypeId, state, cancellationToken))
                    {
                        throw new DtpException("The admin state change was not persisted to the DB");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"Failed to persist admin state change");
                    throw;
                }

                // If this datatype exhibits event-based behavior, stop or start default request as needed
                if (metadata.Trigger == CollectionTrigger.Event)
                {
                    // Default requests are adjusted before the scheduler state changes, so the
                    // scheduler sees the request set that belongs to the new state.
                    await ControlRequestsAsync(metadata, state, cancellationToken);
                }
            }

            // Change the state in the scheduler. The scheduler will throw if it does not understand the datatype or if
            // it is not able to accept the state transition requested (this includes the cases when the datatype
            // happens to be disabled or disallowed).
            try
            {
                // An event-triggered datatype that still has active requests is not moved from
                // Active to Dormant. It returns without raising the changed event or notifying the
                // plugin.
                if (metadata.Trigger == CollectionTrigger.Event
                    && previousState == DatatypeState.Active
                    && state == DatatypeState.Dormant
                    && _scheduler.GetActiveCollectionRequestIds(datatypeId).Any())
                {
                    _log.Info($"Ignoring request for {metadata.Name} to become dormant as it is currently enabled with "
                              + $"active requests");
                    return;
                }

                await _scheduler.SetDatatypeStateAsync(datatypeId, state, cancellationToken);
            }
            catch (Exception e)
            {
                _log.Error("Failed to change the state of datatype").Debug(datatypeId, e);
                throw;
            }

            // Subscribers are notified only after the scheduler has accepted the new state.
            if (DatatypeStateChanged != null)
            {
                await DatatypeStateChanged.SafeInvokeAsync(this,
                                                           new DatatypeStateChangedEventArgs(metadata.DatatypeId,
                                                                                             previousState,
                                                                                             state));
            }

            await NotifyPluginOfStateChangeAsync(metadata, state, previousState, cancellationToken);
        }


        private async Task ControlRequestsAsync(ICollectionDatatypeMetadata metadata, DatatypeState newState, CancellationToken cancellationToken)
        {
            using var _ = DebugEx.TraceEntryAndExit();

            try
            {
                // Start or stop default requests
                var haveDefaultRequest = _defaultsSubmitted.TryGetValue(metadata.DatatypeId, out var submitted) && submitted;

                // The default request covers all items, uses the metadata's default interval and
                // never expires, since the timeout is infinite.
                if (newState == DatatypeState.Active && !haveDefaultRequest)
                {
                    var collectionRequestData = new CollectionRequestData(_defaultAppId,
                                                                          metadata.DatatypeId,
                                                                          ItemId.All,
                                                                          metadata.DefaultCollectionInterval,
                                                                          Timeout.InfiniteTimeSpan);

                    await _scheduler.SubmitAsync(new CollectionRequest(this, collectionRequestData), cancellationToken);
                    _defaultsSubmitted[metadata.DatatypeId] = true;

                    _log.Info($"Successfully added default request for {metadata.Name}");
                }
                else if (newState == DatatypeState.Dormant & haveDefaultRequest)
                {
                    await _scheduler.RemoveRequestsAsync(_defaultAppId, metadata.DatatypeId, ItemId.All, cancellationToken);
                    _defaultsSubmitted[metadata.DatatypeId] = false;

                    _log.Info($"Successfully removed default request for {metadata.Name}");
                }
                else if (newState == DatatypeState.Disabled)
                {
                    // Disabling removes requests from every client for the datatype, not only the
                    // default one, and clears the default flag so a later Active transition
                    // submits it again.
                    await _scheduler.RemoveRequestsAsync(metadata.DatatypeId, ItemId.All, cancellationToken);
                    _defaultsSubmitted[metadata.DatatypeId] = false;

                    _log.Info($"Successfully removed all requests for {metadata.Name}");
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to perform an admin config operation").Debug(e, "Performing an admin config operation");
                throw;
            }
        }
    }

    #pragma warning restore CS0067
}
