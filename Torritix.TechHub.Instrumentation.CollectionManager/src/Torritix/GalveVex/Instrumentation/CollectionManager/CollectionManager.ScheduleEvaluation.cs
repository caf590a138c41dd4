using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using System.Collections.Concurrent;
using System.Diagnostics;
using DataManager = Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using IDtpLog = Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public sealed partial class CollectionManager
{
    private sealed partial class Scheduler : DebugExProperty, IScheduler
    {
        #region Schedule management tasks

        /// <summary>
        /// <para><b>Continuously</b> monitor/evaluate collection schedule.</para>
        /// </summary>
        private async Task WatchCollectionRequests()
        {
            ExecutionMetrics metrics = new ();
            Stopwatch stopwatch = new ();

            while (!_tokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    stopwatch.Start();
                    DateTimeOffset now = DateTimeOffset.UtcNow;
                    // The SortedSet keeps times in ascending order, so FirstOrDefault is the
                    // earliest pending time. An empty set yields default and is skipped. Only keys
                    // of Running datatypes whose earliest time has been reached are picked.
                    var requestKeys = (from kvp in _evaluationSchedule
                                       where _datatypeStates[kvp.Key.DatatypeId] == DatatypeState.Active
                                       let d = new { kvp, nextEvalTime = kvp.Value.FirstOrDefault() }
                                       where (d.nextEvalTime != default && d.nextEvalTime <= now)
                                       select d.kvp.Key).ToList();

                    if (requestKeys.Any())
                    {
                        // Each due key is evaluated on a pool thread and waited on with the loop's
                        // token, so cancelling stops the whole pass. An exception from any key
                        // comes out as an AggregateException, lands in the general catch below,
                        // and skips the rest of this pass, including expiry handling and the
                        // delay.
                        Parallel.ForEach(requestKeys, new ParallelOptions { CancellationToken = _tokenSource.Token },
                            requestKey => EvaluateSchedule(requestKey).Wait(_tokenSource.Token));
                    }

                    // A key counts as expired only when every key of the same datatype has an
                    // empty app dictionary. The key is then yielded once per key of that datatype,
                    // so a datatype with three item keys gets three calls below.
                    var expiredKeys = (from kvp in _collectionRequests
                                        where _datatypeStates[kvp.Key.DatatypeId] == DatatypeState.Active
                                        let d = new { kvp, key = kvp.Key }
                                        where _collectionRequests.Where(x => x.Key.DatatypeId.Equals(d.key.DatatypeId)).All(k => k.Value.Count == 0)
                                        select d.key).ToList();

                    foreach (RequestKey r in expiredKeys)
                    {
                        await AllDatatypeRequestsExpired(r.DatatypeId);
                    }

                    stopwatch.Stop();
                    int elapsedMs = (int)stopwatch.ElapsedMilliseconds;
                    metrics.Register(elapsedMs);

                    // Logs timing stats once every 50 passes.
                    if (metrics.EvalCount % 50 == 0)
                    {
                        _log.Trace($"Schedule evaluation time stats: MIN: {metrics.Min} ms, AVG: {metrics.Average} ms, MAX: {metrics.Max} ms");
                    }

                    // Aims for about one pass per second with at least 500 ms between passes. A
                    // 200 ms pass waits 800 ms, and a 1200 ms pass still waits 500 ms.
                    await Task.Delay(Math.Max(500, 1000 - elapsedMs), _tokenSource.Token);
                    stopwatch.Reset();

                    // Listeners hear about a pass only after the delay, together with the keys
                    // evaluated and expired in that pass.
                    if (WatchLoopCompleted != null)
                    {
                        await WatchLoopCompleted.SafeInvokeAsync(this, new WatchLoopCompletedEventArgs(requestKeys, expiredKeys));
                    }
                }
                catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
                {
                    // The while condition then sees the cancelled token and ends the loop.
                    _log.Info("WatchCollectionRequests was cancelled");
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the loop keeps running.
                    _log.Warning(e, "WatchCollectionRequests generated an unexpected exception.");
                }
            }
            // Signals that the loop has exited after cancellation.
            _cancellationEvent.Set();
        }

#if COLLECTIONMANAGER_REPEATED_MEMBERS // older versions of the removal handlers; Scheduler.cs and CollectionManager.SchedulerActiveRequests.cs hold the ones built
        /// <summary>
        ///   <para>Handles the <see cref="IScheduler.RemoveCollectionRequests"/> event.</para>
        /// </summary>
        /// <returns>Task</returns>
        private async Task HandleRemoveCollectionRequests(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken)
        {
            // The lock is keyed by datatype, so a removal without a datatype locks on AnyDatatype
            // instead.
            using (await _collectionRequestsAccess.AcquireAsync(datatypeId ?? AnyDatatype, cancellationToken))
            {
                // With both ids only that app's request for the datatype and item goes. Without an
                // app id every app's request for the datatype goes. Without a datatype id that
                // app's requests go across datatypes.
                if (clientAppId != null && datatypeId != null)
                {
                    _collectionRequests.DeleteKeyByAppIdDatatypeIdItemId(clientAppId, datatypeId, itemId);
                }
                else if (clientAppId == null)
                {
                    _collectionRequests.DeleteKeyByDatatypeId(datatypeId, itemId);
                }
                else if (datatypeId == null)
                {
                    _collectionRequests.DeleteKeyByAppIdItemId(clientAppId, itemId);
                }
                else
                {
                    throw new InvalidOperationException("At least one of datatypeId or clientAppId must be specified");
                }
            }
        }

        /// <summary>
        ///   <para>Handles the <see cref="IScheduler.RemoveRequestsFromCollectionOperations"/> event.</para>
        /// </summary>
        /// <returns>Task</returns>
        private async Task HandleRemoveActiveCollectionRequests(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        {
            using (await _activeCollectionOperationsAccess.AcquireAsync(datatypeId ?? AnyDatatype, ct))
            {
                if (clientAppId != null && datatypeId != null)
                {
                    _activeCollectionOperations.DeleteKeyByAppIdDatatypeIdItemId(clientAppId, datatypeId, itemId);
                }
                else if (clientAppId == null)
                {
                    _activeCollectionOperations.DeleteKeyByDatatypeId(datatypeId, itemId);
                }
                else if (datatypeId == null)
                {
                    _activeCollectionOperations.DeleteKeyByAppIdItemId(clientAppId, itemId);
                }
            }
        }

        /// <summary>
        ///   <para>Handles the <see cref="IScheduler.RemoveCollectionOperations"/> event.</para>
        /// </summary>
        private async Task HandleRemoveCollectionOperations(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken)
        {
            using (await _activeCollectionOperationsAccess.AcquireAsync(datatypeId ?? AnyDatatype, cancellationToken))
            {
                if (clientAppId != null && datatypeId != null)
                {
                    _activeCollectionOperations.DeleteKeyByAppIdDatatypeIdItemId(clientAppId, datatypeId, itemId);
                }
                else if (clientAppId != null)
                {
                    _activeCollectionOperations.DeleteKeyByAppId(clientAppId);
                }
                else
                {
                    _activeCollectionOperations.DeleteKeyByDatatypeId(datatypeId, itemId);
                }
            }
        }

#endif
        /// <summary>
        ///   <para>Update collection requests data structure with new request</para>
        ///   <remarks><para>/!\ this MUST be called BEFORE <see cref="UpdateEvaluationSchedule(CollectionRequest, CancellationToken)"/></para></remarks>
        /// </summary>
        private async Task UpdateCollectionRequests(CollectionRequest request, CancellationToken cancellationToken)
        {
            try
            {
                RequestKey requestKey = new (request);

                using (await _collectionRequestsAccess.AcquireAsync(request.DatatypeId, cancellationToken))
                {
                    // Gives each stored request a way to ask which apps are requesting a given
                    // datatype and item.
                    request.GetRequestingAppIds = (d, itemId) => FindClientsForDatatype(d, itemId);
                    // One dictionary per key holds one request per client app. A repeat request
                    // from the same app replaces its earlier one in the existing dictionary.
                    _collectionRequests.AddOrUpdate(
                        requestKey,
                        _ => new Dictionary<ClientAppId, CollectionRequest> { { request.ClientAppId, request } },
                        (_, dict) =>
                        {
                            dict[request.ClientAppId] = request;
                            return dict;
                        });
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to write the collection request to the scheduler")
                    .Debug(ex);
                throw;
            }
        }

        /// <summary>
        ///   <para>Update evaluation time table with updated request - Updates evaluation time table data structure with new key value</para>
        ///   <para>/!\ this MUST be called AFTER <paramref name="request"/> is in <see cref="_collectionRequests"/></para>
        /// </summary>
        private async Task UpdateEvaluationSchedule(CollectionRequest request, CancellationToken cancellationToken)
        {
            const string methodName = nameof(UpdateEvaluationSchedule);

            try
            {
                RequestKey requestKey = new (request);

                using (await _evaluationScheduleAccess.AcquireAsync(request.DatatypeId, cancellationToken))
                {
                    var addedStart = false;
                    var addedStop = false;

                    _evaluationSchedule.AddOrUpdate(requestKey,
                        _ =>
                        {
                            // No requests with this requestKey yet, so create a new entry.
                            addedStart = true;
                            addedStop = true;
                            return new SortedSet<DateTimeOffset>
                            {
                                request.Received,
                                request.Expires
                            };
                        },
                        (_, sortedDateTimes) =>
                        {
                            // An entry already exists in the schedule for this datatype|itemId. Add the received and expired times.
                            // Note: SortedSet.Add() ignores if the date already exists in the set.
                            addedStart = sortedDateTimes.Add(request.Received);
                            addedStop = sortedDateTimes.Add(request.Expires);
                            return sortedDateTimes;
                        });

                    // The flags are false when the time was already in the set, so only new
                    // timetable entries are logged.
                    if (addedStart)
                    {
                        _log.Verbose($"{methodName}: Updated evaluation time table for {requestKey} upon receiving request {request.RequestId} " +
                                     $"Time received: {request.Received}.");
                    }

                    if (addedStop)
                    {
                        _log.Verbose($"{methodName}: Updated evaluation time table for {requestKey} upon receiving request {request.RequestId} " +
                                     $"Time to expire: {request.Expires}.");
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = $"Failed to update the evaluation schedule for request {request.RequestId}";
                _log.Error(request.DatatypeId, msg)
                    .Debug(request.DatatypeId, ex, msg);
                throw;
            }
        }
        #endregion Schedule management tasks

        #region Schedule evaluation method

        /// <summary>
        ///   <para>Evaluate data store to determine if we need to launch new data collection.</para>
        /// </summary>
        private async Task EvaluateSchedule(RequestKey requestKey)
        {
            _log.Verbose(requestKey.DatatypeId, $"{nameof(EvaluateSchedule)}: Evaluating schedule for datatype|itemId {requestKey}...");
            // The timetable is consumed before a candidate is chosen. An exception from either
            // step ends evaluation of this key without touching the collection operation.
            await ConsumeTimetableEntry(requestKey);
            CollectionRequest activeRequestCandidate = await GetActiveRequestCandidate(requestKey);
            // The collection operation is updated only when the candidate needs promotion.
            if (!await PromoteIfNeedsPromotion(activeRequestCandidate))
            {
                return;
            }
            
            await UpdateDatatypeCollectionOperation(activeRequestCandidate);
        }

        /// <summary>
        ///   <para>
        ///     Clears the evaluation time if the dates were reached (<see cref="_evaluationSchedule"/>)
        ///   </para>
        /// </summary>
        private async Task ConsumeTimetableEntry(RequestKey requestKey)
        {
            using (await _evaluationScheduleAccess.AcquireAsync(requestKey.DatatypeId, _tokenSource.Token))
            {
                // Delete times that are in the past, we no longer need them.
                if (!_evaluationSchedule.TryGetValue(requestKey, out var sortedDates) || sortedDates.RemoveWhere(date => date <= DateTimeOffset.UtcNow) <= 0)
                {
                    // Thrown when the key has no timetable entry or none of its times had been
                    // reached.
                    throw new DtpException($"Failed to process schedule evaluation for {requestKey}.");
                }
            }
        }

        /// <summary>
        ///   <para>
        ///     Updates <see cref="_collectionRequests"/> data structure by removing requests which have timed out.
        ///     Gets a live request via querying request dictionary indexed by datatype|itemId composite key.
        ///   </para>
        /// </summary>
        /// <returns>Request from <see cref="_collectionRequests"/> with the shortest requested interval.</returns>
        private async Task<CollectionRequest> GetActiveRequestCandidate(RequestKey requestKey)
        {
            CollectionRequest activeRequestCandidate = null;
            using (await _collectionRequestsAccess.AcquireAsync(requestKey.DatatypeId, _tokenSource.Token))
            {
                if (_collectionRequests.TryGetValue(requestKey, out var collectionRequests))
                {
                    // Keeps only unexpired requests. A key whose requests have all expired is left
                    // with an empty dictionary rather than being removed, and the watch loop's
                    // Count == 0 check depends on that.
                    _collectionRequests[requestKey] = collectionRequests
                        .Where(kvp => kvp.Value.Expires > DateTimeOffset.UtcNow)
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                    // The request with the shortest Interval becomes the candidate.
                    activeRequestCandidate = _collectionRequests[requestKey].OrderBy(kvp => kvp.Value.Interval).FirstOrDefault().Value;
                }

                // Also reached when the key is absent or holds no requests.
                if (activeRequestCandidate == null)
                {
                    throw new DtpException($"Failed to get requests for datatype|itemId {requestKey}.");
                }
            }

            return activeRequestCandidate;
        }
        #endregion        
    }
}
