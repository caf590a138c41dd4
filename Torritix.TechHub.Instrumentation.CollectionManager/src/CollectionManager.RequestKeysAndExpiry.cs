/*
 * Extends the collection manager with its start-up hook, plugin assembly discovery, the
 * request-side handling of secure files and expiry, the key and event types used for request
 * bookkeeping, and the cache-first datatype collection path. Plugin discovery splits a path
 * wildcard into a folder and a file pattern and returns the matching files, logging failures
 * instead of throwing. Collection first asks the datatype cache; on a hit it returns cached items
 * at once and still schedules a collection in the background, and on a miss it schedules a job and
 * waits on the task manager for a change or a timeout. Expiry watching is ended early by
 * cancelling the request's own token source, in which case the handler is not called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginSource;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Logging;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Newtonsoft.Json.Linq;

namespace Torritix.TechHub.Instrumentation.CollectionManager
{
    /// <summary>
    /// <para>Manages all collectors.</para>
    /// </summary>
    public sealed partial class CollectionManager :
        BaseMetadataAggregator<ICollector, ICollectionDatatypeMetadata>,
        IAgentPlugin,
        ICollectionManager,
        IDatatypeRestrictions,
        IDatatypeStateManagement
    {
        /// <summary>
        /// Initializes the collection manager.
        /// </summary>
        private async Task FinalizeInitializationAsync()
        {
            // The handler only reacts to later state changes, so the check below is needed for the
            // case where shared initialization had already reached Initialized before the handler
            // was attached; without it no change event would arrive and OnBaseInitialized would
            // never run.
            AddSharedInitializationToMonitor((s, e) => OnBaseInitialized(e.CurrentState));

            if (await _initializationStateAccessor.GetValueAsync() == InitializationState.Initialized)
            {
                OnBaseInitialized(InitializationState.Initialized);
            }
        }

        /// <summary>
        /// Plugin source for plugins of type T whose candidate assembly files are found by a single
        /// path wildcard rather than by scanning folders.
        /// </summary>
        private class CollectionPlugins<T> : PluginSource<T>
            where T : IAgentPlugin
        {
            private readonly string _wildcard;

            public CollectionPlugins(IDtpLog log, string wildcard) :
                base(log.DcfLog, typeof(T))
            {
                // A null or empty wildcard is rejected here, so GetAssemblies can assume a
                // non-empty pattern.
                if (string.IsNullOrEmpty(wildcard))
                {
                    throw new ArgumentException("Invalid plugin wildcard", nameof(wildcard));
                }

                _wildcard = wildcard;
            }

            protected override IEnumerable<FileInfo>? GetAssemblies()
            {
                Log?.Debug($"{nameof(GetAssemblies)} for {typeof(T).Name}: {Directory.GetCurrentDirectory()}");

                var assemblies = new List<FileInfo>();

                try
                {
                    var directory = Path.GetDirectoryName(_wildcard);
                    if (string.IsNullOrEmpty(directory))
                    {
                        directory = Directory.GetCurrentDirectory();
                    }

                    var searchentry = Path.GetFileName(_wildcard);

                    var di = new DirectoryInfo(directory);
                    var entries = di.GetFiles(searchentry);

                    assemblies.AddRange(entries);
                }
                catch (System.Exception ex)
                {
                    // Any failure here, such as a missing folder or invalid path characters, is
                    // logged at debug level only. Because AddRange runs after GetFiles, the caller
                    // then gets an empty list rather than an exception.
                    Log?.Debug(ex, "Exception parsing wildcard " + _wildcard);
                }

                Log?.Debug($"{nameof(GetAssemblies)} found {assemblies.Count} entries for {typeof(T).Name}");

                return assemblies;
            }
        }

        /// <summary>
        /// Carries key data for collection request scheduling and maintenance.
        /// </summary>
        public sealed partial class CollectionRequest :
            ICollectionRequest
        {
            /// <summary>
            /// Persists the secure files associated with the collected items.
            /// </summary>
            /// <param name="items"></param>
            /// <param name="ct"></param>
            /// <returns></returns>
            public async Task FulfillAsync(
                List<ICollectionDatatypeItem> items,
                CancellationToken ct)
            {
                // Without a store plugin nothing is persisted: the items are left untouched and
                // only an error is logged.
                if (SecureFileStorePlugin is not null)
                {
                    // Keeps only items that provide secure files and list at least one; when
                    // SecureFilesystemItems is null the null-conditional comparison is false, so
                    // such items are skipped. Both queries are lazy and run during the loop below.
                    var itemsWithFiles = items.Where(item => item is ISecureFilesystemItemProvider s && s.SecureFilesystemItems?.Count() > 0);
                    var itemFilePaths = itemsWithFiles.SelectMany(item => ((ISecureFilesystemItemProvider)item).SecureFilesystemItems);

                    // Each (fileId, path) pair is stored separately. If one file fails, the error
                    // is logged and the loop goes on, so the remaining files are still persisted.
                    foreach (var (fileId, path) in itemFilePaths)
                    {
                        try
                        {
                            // Every file gets the same retention,
                            // MaximumSecureFilesystemItemRetention, whatever item it came from.
                            await SecureFileStorePlugin.StoreFileAsync(fileId, path, MaximumSecureFilesystemItemRetention, ct);
                        }
                        catch (System.Exception ex)
                        {
                            var msg = $"While persisting {DatatypeId} datatype associated files.";
                            Log.Error(msg)
                                .Debug(ex, $"{msg} (fileId({fileId}), path(\"{path}\")");
                        }
                    }
                }
                else
                {
                    Log.Error($"Unexpected null {nameof(SecureFileStorePlugin)}.");
                }
            }

            /// <summary>
            /// On expiration, this method will call the onExpiry handler parameter.
            /// </summary>
            /// <param name="onExpiry"></param>
            /// <returns></returns>
            public async Task WatchExpiry(
                Func<CollectionRequest, Task> onExpiry)
            {
                try
                {
                    // Remaining lifetime of the request. If Expires is 30 s ahead, the delay is 30
                    // s; if it passed 5 s ago, the negative span is clamped to zero so the handler
                    // runs immediately.
                    var waitFor = Expires - DateTimeOffset.UtcNow;
                    // Cancelling _cts ends the delay with OperationCanceledException, which skips
                    // onExpiry and lands in the warning branch below.
                    await Task.Delay((waitFor > TimeSpan.Zero) ? waitFor : TimeSpan.Zero, _cts.Token);
                    // Exceptions from the handler are caught and logged, not rethrown, so awaiting
                    // WatchExpiry does not fault. A cancellation thrown by the handler itself is
                    // also reported as a warning.
                    await onExpiry(this);
                }
                catch (OperationCanceledException ex)
                {
                    Log.Warning($"The expiration watch was cancelled before the collection request could be cancelled: {ex}");
                }
                catch (System.Exception ex)
                {
                    Log.Error($"An unkown exception occurred while notifying an expired collection request: {ex}");
                }
            }
        }

        /// <summary>
        /// This encapulates a collection request key data: <seealso cref="DatatypeId"/> and, optionally, an <seealso cref="ItemId"/>.
        /// </summary>
        public record RequestKey
        {
            /// <summary>
            /// The requested datatype.
            /// </summary>
            public DatatypeId DatatypeId
            {
                // The private init setter means the value is set only through the constructors. As
                // a record, two keys with equal DatatypeId and ItemId compare equal and hash
                // alike.
                get; private init;
            }

            /// <summary>
            /// The requested item.
            /// </summary>
            public ItemId ItemId
            {
                // ToString prints a key as "datatype|item". Scheduler.AnyDatatype is shown as "Any
                // Datatype" and an ItemId whose IsAll is true as "Any Item", so a wildcard key on
                // both parts reads "Any Datatype|Any Item".
                get; private init;
            }

            /// <summary>
            /// C'tor.
            /// </summary>
            /// <param name="datatypeId"></param>
            /// <param name="itemId"></param>
            public RequestKey(
                DatatypeId datatypeId,
                ItemId itemId)
            {
                DatatypeId = datatypeId;
                ItemId = itemId;
            }

            /// <summary>
            /// Create a request key from the present request.
            /// </summary>
            /// <param name="request"></param>
            public RequestKey(
                CollectionRequest request) :
                this(
                    request.DatatypeId,
                    request.ItemId)
            {
            }

            /// <summary>
            /// Readable form of the key.
            /// </summary>
            /// <returns></returns>
            public override string ToString() =>
                $"{((DatatypeId != CollectionManager.Scheduler.AnyDatatype) ? DatatypeId.ToString() : "Any Datatype")}|{((ItemId.IsAll) ? "Any Item" : $"{ItemId}")}";
        }

        /// <summary>
        /// Event argument returned by <seealso cref="WatchLoopCompleted"/> event. Carries detail about the just-completed action evaulation
        /// watch loop.
        /// </summary>
        public class WatchLoopCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// All <seealso cref="RequestKey"/>s included in the loop.
            /// </summary>
            public IEnumerable<RequestKey> EvaluatedRequestKeys
            {
                get; private init;
            }

            /// <summary>
            /// All subset of the total evaluated <seealso cref="RequestKey"/>s each of 
            /// which were included in a collection client action evaulation. Represents the number of 
            /// active subscriptions.
            /// </summary>
            public IEnumerable<RequestKey> ExpiredRequestKeys
            {
                get; private init;
            }

            /// <summary>
            /// C'tor.
            /// </summary>
            /// <param name="evaluated"></param>
            /// <param name="expired"></param>
            public WatchLoopCompletedEventArgs(
                IEnumerable<RequestKey> evaluated,
                IEnumerable<RequestKey> expired)
            {
                // Both sequences are stored as passed in, with no null checks; consumers enumerate
                // whatever the raiser supplied.
                EvaluatedRequestKeys = evaluated;
                ExpiredRequestKeys = expired;
            }
        }

        /// <summary>
        /// Returns cached items when the cache can satisfy maximumAge; otherwise it schedules a
        /// collection for this requestor and waits for its job result.
        /// </summary>
        private async Task<CollectionResponse<List<ICollectionDatatypeItem>>> CollectDatatypeAsync(
            DatatypeId datatypeId,
            ItemId itemId,
            TimeSpan maximumAge,
            ClientAppId clientAppId,
            CancellationToken ct)
        {
            // A cache hit returns straight away in FromCache mode, without the PopulateMetadata
            // step that job results get below.
            var cachedItems = GetCachedItems();
            if (cachedItems is not null)
            {
                return new(cachedItems, DatatypeCollectionMode.FromCache);
            }

            // Create or update score for cached age if bigger
            var jobId = await ScheduleCollectionAsync(datatypeId, [itemId], maximumAge, clientAppId, ct);

            // Waits up to WaitOnChangeMs for the scheduled job to change or time out; the returned
            // mode records which of these happened and is passed on to the caller.
            var (data, mode) = await _taskManager.WaitOnChangeAndOrTimeout(jobId, WaitOnChangeMs, ct);

            _log.Verbose($"{nameof(CollectDatatypeAsync)} response mode \"{mode}\".");

            // Metadata is filled in from datatypeId and the scheduled jobId, which links the
            // response to the job that produced it.
            return new CollectionResponse<List<ICollectionDatatypeItem>>(data, mode).PopulateMetadata(datatypeId, jobId);

            // Returns null for a cache miss, for an empty result and for any cache error, so all
            // three fall through to a scheduled collection.
            List<ICollectionDatatypeItem>? GetCachedItems()
            {
                try
                {
                    Performance performance = new();
                    // Only the cache lookup itself is timed, and the elapsed time is used in the
                    // trace message below.
                    var items = performance.MeasureExecution(() => _datatypeCache.Get(datatypeId, itemId, maximumAge));
                    if (items?.Any() == true)
                    {
                        _log.Trace($"{nameof(CollectDatatypeAsync)} {datatypeId}'s {items.Count} item(s) retrieved from the cache in {performance.ExecutionTimeSpan.TotalMilliseconds} ms.");

                        // Still schedule a collection so we maintain an active collection session for this requestor.
                        ScheduleForRequestor(items, clientAppId, ct);
                        return items;
                    }
                }
                catch (System.Exception cacheEx)
                {
                    // A failing cache is logged at debug level together with the request
                    // parameters and then treated as a miss rather than failing the request.
                    _log.Debug(cacheEx, $"clientAppId({clientAppId}), datatypeId({datatypeId}), itemId({itemId}), maximumAge({maximumAge.TotalMilliseconds}ms)");
                }

                return null;
            }

            // The returned task is discarded and not awaited, so the cached response is not
            // delayed by scheduling, and any exception from that call is not seen here.
            void ScheduleForRequestor(List<ICollectionDatatypeItem> items, ClientAppId requestorId, CancellationToken token) =>
                _ = ScheduleCollectionAsync(datatypeId, [itemId], maximumAge, requestorId, token);
        }
    }
}
