namespace Torritix.TechHub.Instrumentation.CollectionManager;

using System.Collections.Concurrent;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Newtonsoft.Json;

/// <summary>
/// The collection manager plugin
/// </summary>
/// <seealso cref="IFrameworkPlugin" />
/// <seealso cref="ICollectionManager" />
public sealed partial class CollectionManager :
    BaseMetadataAggregator<ICollector, ICollectionDatatypeMetadata>,
    IFrameworkPlugin, ICollectionManager, IInitializationNotificationSupport, IDatatypeRestrictions,
    IMetadataAggregator<ICollectionDatatypeMetadata>, IDatatypeStateManagement
{
    /// <summary>
    ///     A collection request operation.
    /// </summary>
    private sealed partial class CollectionOperation : DebugExProperty, IDisposable
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CollectionOperation" /> class.
        /// </summary>
        /// <param name="request">The collection request.</param>
        /// <param name="log">The log object for logging events.</param>
        /// <param name="cancellationToken">The source cancellation token.</param>
        public CollectionOperation(
            CollectionRequest request,
            IDtpLog log,
            CancellationToken cancellationToken)
            : base(log)
        {
            ValidateOperationParams(request, log, cancellationToken);
            Request = request;
            _log = log;
            _fulfillmentOperations = [];
            // Owning a linked source lets Cancel and the duration timer stop this operation alone,
            // while cancellation of the caller's token still propagates into it.
            _tokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.None, cancellationToken);
        }

        /// <summary>
        ///     Validates the parameters required to initialize the class.
        /// </summary>
        /// <param name="request">The collection request.</param>
        /// <param name="log">The log object for logging events.</param>
        /// <param name="cancellationToken">The source cancellation token.</param>
        /// <exception cref="ArgumentException">Request</exception>
        /// <exception cref="System.ArgumentException">cancellationToken</exception>
        private void ValidateOperationParams(CollectionRequest request, IDtpLog log, CancellationToken cancellationToken)
        {
            if (log == null)
            {
                throw new ArgumentException("The log object can't be null.", nameof(log));
            }

            const string nullRequestMessage = "The request object was null.";
            const string defaultCancellationToken = "Invalid default cancellation token.";

            if (request == null)
            {
                log.Error($"ValidateOperationParams: {nullRequestMessage}");
                throw new ArgumentException(nullRequestMessage, nameof(request));
            }

            // A linked source is built from this token, so an operation created with None could
            // only be stopped through Cancel or its timer. Such tokens are rejected instead.
            if (cancellationToken == CancellationToken.None)
            {
                log.Error($"ValidateOperationParams: {defaultCancellationToken}");
                throw new ArgumentException(defaultCancellationToken, nameof(cancellationToken));
            }
        }

        /// <summary>
        ///     Starts the current operation.
        /// </summary>
        public void Start()
        {
            // If the token is already canceled, Task.Run never invokes FulfillRequest and the
            // returned task ends up canceled.
            _requestFulfillment = Task.Run(() => FulfillRequest(), _tokenSource.Token);
        }

        /// <summary>
        ///     Cancels the current operation.
        /// </summary>
        public void Cancel()
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        ///     Attempts to fulfill the specified request.
        /// </summary>
        /// <exception cref="System.NotImplementedException">Thrown if CollectionReason == Event.</exception>
        private async Task FulfillRequest()
        {
            switch (Request.Reason)
            {
                case CollectionReason.EventBased:
                    throw new NotImplementedException("This should not be called, as event-based collection has no definition as of yet.");

                case CollectionReason.Periodic:
                    try
                    {
                        var duration = 
                            Request.Duration != TimeSpan.MaxValue ?
                            Request.Duration : 
                            Timeout.InfiniteTimeSpan;

                        // Timer is created even for an unbounded request: TimeSpan.MaxValue
                        // exceeds the timer's limit, so it is mapped to Timeout.InfiniteTimeSpan
                        // beforehand, and an infinite due time means the timer never fires. For a
                        // bounded request, the callback cancels the shared token source, which
                        // ends the loop and any in-flight delay.
                        using var cancellationTimer = new Timer(
                            state => Cancel(),
                            null,
                            duration,
                            Timeout.InfiniteTimeSpan
                        );

                        // Each pass starts a collection without awaiting it, so a slow collector
                        // can overlap the next pass. Passes are spaced by Interval, regardless of
                        // how long a collection takes.
                        while (_tokenSource.IsCancellationRequested == false)
                        {
                            var fulfillmentOperation =
                                Task.Run(
                                    async () => await Request.FulfillAsync(_tokenSource.Token),
                                    _tokenSource.Token
                                );

                            // Operations are tracked so the finally block can await every
                            // outstanding collection before clearing the list. Pruning finished
                            // tasks on each pass keeps the list from growing for the life of a
                            // long-running request.
                            _fulfillmentOperations.Add(fulfillmentOperation);

                            //remove completed/faulted/canceled operations from collection of fulfillment operations.
                            _fulfillmentOperations.RemoveAll(x => x.IsCompleted || x.IsCanceled || x.IsFaulted);

                            _log.Trace(Request.DatatypeMetadata.DatatypeId, $"Collecting data as scheduled for client {Request.ClientAppId} per request {Request.RequestId}.");
                            // Cancellation usually lands here: the delay throws
                            // OperationCanceledException carrying this token, and the first catch
                            // logs it as a warning rather than an error.
                            await Task.Delay(Request.Interval, _tokenSource.Token);
                        }
                    }
                    catch (OperationCanceledException oce) when (oce.CancellationToken == _tokenSource.Token)
                    {
                        _log.Warning("FulfillRequest: Periodic collection task was canceled.");
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                        _log.Error("FulfillRequest: Periodic collection failed").Debug(e, "FulfillRequest: An exception occurred while performing Periodic collection");
                    }
                    finally
                    {
                        // Cancel first so that remaining collections see the token and stop early,
                        // then wait for them all. If any of them faulted or were canceled, WhenAll
                        // rethrows out of FulfillRequest.
                        Cancel();
                        await Task.WhenAll(_fulfillmentOperations);
                        _fulfillmentOperations.Clear();
                    }

                    break;

                case CollectionReason.OnDemand:
                default:
                    throw new NotImplementedException("There is no default / on-demand mechanism defined within FulfillRequest. On-demand collection should be triggered through the CollectDatatypeAsync method.");
            }
        }

        #region IDisposable Support
        
        /// <summary>
        /// Finalizes an instance of the <see cref="CollectionOperation"/> class.
        /// </summary>
        ~CollectionOperation() => Dispose(false);

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> if disposing; otherwise, <c>false</c>.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls, or a finalizer run after Dispose, do nothing.
            if (_disposed)
                return;

            if (disposing)
            {
                try
                {
                    // Cancelling before the source is disposed stops the loop and in-flight
                    // collections from touching a disposed source. Running tasks are dropped, not
                    // awaited.
                    Cancel();
                    _fulfillmentOperations?.Clear();
                    _requestFulfillment = null;
                }
                finally
                {
                    _tokenSource?.Dispose();
                    _tokenSource = null;
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    ///     Represents a collection request.
    /// </summary>
    public sealed partial class CollectionRequest : ICollectionRequest
    {
        [JsonIgnore] 
        private readonly CollectionManager CollectionManager;

        [JsonIgnore]
        private IDataManager DataManager => CollectionManager._instrumentationDm;

        [JsonIgnore]
        private Action<DatatypeId, List<ICollectionDatatypeItem>> UpdateDatatypeCache
            => CollectionManager._updateDatatypeCache;

        [JsonIgnore]
        private IDtpLog Log => CollectionManager._log;

        [JsonIgnore]
        private ISecureFileStorePlugin SecureFileStorePlugin
            => CollectionManager._secureFileStore;

        public ClientAppId ClientAppId => _requestData.ClientAppId;
        public DatatypeId DatatypeId => _requestData.DatatypeId;
        public ItemId ItemId => _requestData.ItemId;
        public CollectionRequestId RequestId => _requestData.RequestId;
        public DateTimeOffset Received => _requestData.Received;
        public DateTimeOffset Expires => _requestData.Expires;
        public TimeSpan Interval => _requestData.Interval;
        public TimeSpan Duration => _requestData.Duration;
        public CollectionReason Reason => _requestData.Reason;
        public Func<DatatypeId, ItemId, IEnumerable<ClientAppId>> GetRequestingAppIds { get; set; }

        /// <summary>
        /// Gets the collector to use for this request.
        /// </summary>
        [JsonIgnore] public readonly ICollector Collector;

        [JsonIgnore] 
        private readonly CollectionRequestData _requestData;

        [JsonIgnore]
        public readonly ICollectionDatatypeMetadata DatatypeMetadata;

        private Task _expirationTask;

        [JsonIgnore] 
        private readonly TimeSpan MaximumSecureFilesystemItemRetention = TimeSpan.FromDays(30);

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly TimeSpan MimimumCollectionInterval = TimeSpan.FromSeconds(1);
        private readonly TimeSpan MimimumCollectionDuration = TimeSpan.FromSeconds(1);

        /// <summary>
        ///     Initializes a new instance of the <see cref="CollectionRequest" /> class.
        /// </summary>
        /// <param name="collectionManager">The collection manager owning this request.</param>
        /// <param name="collectionRequest">The request to create a new request object from.</param>
        /// <exception cref="ArgumentException">datatypeId</exception>
        /// <exception cref="ArgumentException">datatypeId</exception>
        /// <exception cref="InvalidIntervalException">collectionInterval</exception>
        /// <exception cref="ArgumentOutOfRangeException">collectionInterval</exception>
        public CollectionRequest(
            CollectionManager collectionManager,
            CollectionRequestData collectionRequest)
        {
            CollectionManager = collectionManager;
            // Metadata must exist before any other check runs. An unknown datatype ID throws
            // ArgumentException before reason or timing are validated.
            var datatypeMetadata = GetMetadata(collectionManager, collectionRequest.DatatypeId);
            ValidateReason(datatypeMetadata, collectionRequest.Reason);

            // Interval and duration are checked only for periodic requests. On-demand and event
            // requests skip the minimum and shortest-interval rules entirely.
            if (collectionRequest.Reason == CollectionReason.Periodic)
            {
                ValidateTemporalParams(
                    datatypeMetadata,
                    collectionRequest.Interval,
                    collectionRequest.Duration,
                    collectionManager._retentionDuration
                );
            }

            // Resolved last, so a request with an invalid reason or timing fails validation before
            // any started-plugin lookup happens. The owner is the first started plugin whose
            // PluginGuid equals the metadata's PluginId.
            Collector = GetCollector(collectionManager, datatypeMetadata);
            _requestData = collectionRequest;
            DatatypeMetadata = datatypeMetadata;
        }

        private static ICollectionDatatypeMetadata GetMetadata(
            CollectionManager collectionManager,
            DatatypeId datatypeId)
            => collectionManager?.AvailableDatatypeMetadata?.FirstOrDefault(m => m?.DatatypeId == datatypeId)
               ?? throw new ArgumentException(
                   $"No datatype with ID {datatypeId} is defined.",
                   nameof(datatypeId)
               );

        private static ICollector GetCollector(
            CollectionManager collectionManager,
            ICollectionDatatypeMetadata metadata)
            => (ICollector)collectionManager?.StartedPlugins?.Cast<IAgentPlugin>()?.FirstOrDefault(
                   collector => collector?.GetAgentPluginInfo()
                                          ?.PluginGuid == metadata.PluginId
               )
               ?? throw new ArgumentException(
                   $"No plugin owning datatype ID {metadata.DatatypeId} could be found.",
                   nameof(metadata)
               );

        internal static void SetItemPluginInfo(
            IEnumerable<ICollectionDatatypeItem> items,
            Guid pluginId,
            Version pluginVersion,
            CollectionId collectionId)
        {
            foreach (var item in items)
            {
                item.CollectionId = collectionId;
                item.PluginId = pluginId;
                item.PluginVersion = pluginVersion;
            }
        }

        internal static void SetItemIntervals(
            IEnumerable<ICollectionDatatypeItem> items, TimeSpan interval)
        {
            // A zero interval is stored on items as null. For example, an on-demand request with
            // Interval zero yields items whose Interval is null.
            var timeSpan = interval == TimeSpan.Zero ? (TimeSpan?)null : interval;

            foreach (var item in items)
            {
                item.Interval = timeSpan;
            }
        }

        private static bool ItemProvidesSecureFilesystemItems(
            ICollectionDatatypeItem item)
            => item is ISecureFilesystemItemProvider provider && provider.SecureFilesystemItems?.Count() is not (null or 0);

        /// <summary>
        ///     Fulfills the collection request.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Generated collection data as datatype objects.</returns>
        public async Task<List<ICollectionDatatypeItem>> FulfillAsync(CancellationToken ct)
        {
            var performance = new Performance();
            try
            {
                // A reader lock per datatype lets several collections of the same datatype run at
                // once, while blocking whatever takes the writer side of this lock.
                using (await CollectionManager._datatypeStatesAccess.AcquireReaderAsync(DatatypeId, ct))
                {
                    var items = performance.MeasureExecution( 
                        () => 
                        {
                            return Collector.CollectData(_requestData.DatatypeId, _requestData.ItemId, ct);
                        }
                    );

                    // An empty result returns before any item stamping, secure file storage, cache
                    // update or save, so nothing is persisted for it.
                    if (items.Any() == false)
                    {
                        return items;
                    }

                    SetItemPluginInfo(
                        items,
                        DatatypeMetadata.PluginId,
                        DatatypeMetadata.PluginVersion,
                        CollectionId.New()
                    );

                    SetItemIntervals(items, Interval);

                    // We cannot yet demand the SecureFilesystemItems plugin since it is therefore required to have that plugin started
                    // even when we're not using them. Since we are going to be asking the plugin for items only in the case that we know we have them,
                    // we can dynamically resolve it.
                    await ProcessSecureFilesystemItems(
                        items.Where(ItemProvidesSecureFilesystemItems).Cast<ISecureFilesystemItemProvider>(),
                        ct
                    );

                    // The cache is refreshed before the DataManager save. A failed save therefore
                    // still leaves the cache updated.
                    UpdateDatatypeCache?.Invoke(_requestData.DatatypeId, items);
                    Log.Trace(_requestData.DatatypeId, $"{nameof(FulfillAsync)}: Received {Enum.GetName(typeof(CollectionReason), _requestData.Reason)} result: {JsonConvert.SerializeObject(items, Formatting.Indented)}");

                    // Lazily evaluated, so GetRequestingAppIds runs inside the save call. It must
                    // be set before FulfillAsync, or this throws NullReferenceException.
                    var wrappedItems = items.Select(item => new ItemAndAppIds<ICollectionDatatypeItem>(item, GetRequestingAppIds(DatatypeId, item.ItemId)));
                    await DataManager.SaveCollectionDatatypeAsync(_requestData.DatatypeId, wrappedItems, _requestData.Reason, ct);
                    Log.Trace(_requestData.DatatypeId, $"{nameof(FulfillAsync)}: Saved {Enum.GetName(typeof(CollectionReason), _requestData.Reason)} {DatatypeMetadata.Name} results to the DataManager.");

                    return items;
                }                
            }
            catch (OperationCanceledException oce) when (oce.CancellationToken == ct)
            {
                Log.Warning(_requestData.DatatypeId, $"request {_requestData.RequestId} has been canceled");
                throw;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                var message = "Failed to collect (" + Enum.GetName(typeof(CollectionReason), _requestData.Reason) + " trigger)";

                if (_requestData.RequestId != null)
                {
                    message += $" request {_requestData.RequestId}";
                }

                Log.Error(_requestData.DatatypeId, message)
                   .Debug(_requestData.DatatypeId, e, message);
               
                throw;
            }
            finally
            {
                // Runs on every exit path. When the collector threw, the logged time covers only
                // the part that had run.
                Log.Trace(_requestData.DatatypeId, $"{nameof(Performance)}: Execution of collection: {performance.ExecutionTimeSpan.TotalMilliseconds} ms");
            }
        }

#if COLLECTIONMANAGER_REPEATED_MEMBERS // a second version of WatchExpiry; the fuller one in CollectionManager.RequestKeysAndExpiry.cs (a stopped request skips the handler, a past deadline runs it at once) is built
        /// <summary>
        /// Invokes the expiration handler.
        /// </summary>
        /// <param name="onExpiry">The expiration handler.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void WatchExpiry(Func<CollectionRequest, Task> onExpiry)
        {
            ArgumentNullException.ThrowIfNull(onExpiry, nameof(onExpiry));

            // Zero, negative, infinite or MaxValue durations never expire, so no watcher task is
            // started and onExpiry is never called.
            if (Duration <= TimeSpan.Zero || Duration == Timeout.InfiniteTimeSpan || Duration == TimeSpan.MaxValue)
            {
                return;
            }

            _expirationTask = WaitForExpiryAsync();

            async Task WaitForExpiryAsync()
            {
                // A deadline already in the past gives a negative wait, which is clamped to zero
                // so that onExpiry runs at once.
                var waitDuration = Expires - DateTimeOffset.Now;
                if (waitDuration < TimeSpan.Zero)
                {
                    waitDuration = TimeSpan.Zero;
                }

                try
                {
                    // ReSharper disable once PossiblyMistakenUseOfCancellationToken
                    await Task.Delay(waitDuration, _cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Ignored.
                }

                await onExpiry(this);
            }
        }

#endif

        private async Task ProcessSecureFilesystemItems(IEnumerable<ISecureFilesystemItemProvider> providers, CancellationToken ct)
        {
            var sfsMap = new ConcurrentDictionary<ISecureFilesystemItemProvider, List<SecureFilesystemItem>>();

            await Parallel.ForEachAsync(providers, ct, (provider, token) =>
            {
                // TryAdd keeps only the first entry for a provider, so a provider listed twice
                // contributes its items once.
                sfsMap.TryAdd(provider, provider.SecureFilesystemItems.ToList());
                return ValueTask.CompletedTask;
            });

            var sfsItems = sfsMap.SelectMany(kv => kv.Value).ToList();

            await ProcessFilesystemItemsForRequestAsync(ClientAppId, sfsItems, ct)
                .ContinueWith(
                    task =>
                    {
                        foreach (var (provider, secureFilesystemItems) in sfsMap)
                        {
                            // Results are matched back to providers by full path. If two providers
                            // list the same path, both are notified of that result.
                            var results = task.Result.Where(
                                itemResult => secureFilesystemItems.Any(
                                    item => item.Path == itemResult.FullPath
                                )
                            );

                            foreach (var result in results)
                            {
                                provider.OnSecureFilesystemItemFulfilled(result);
                            }
                        }
                    },
                    ct
                );
        }

        private async Task<List<SecureFilesystemItemResult>> ProcessFilesystemItemsForRequestAsync(ClientAppId clientAppId, List<SecureFilesystemItem> filesystemItems, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // Retention is capped at MaximumSecureFilesystemItemRetention of 30 days. For example,
            // a configured 45 days stores files for 30, 10 days stays 10, and an infinite setting
            // uses 7.
            var retentionDateTime = CollectionManager._filesystemRetentionDuration == Timeout.InfiniteTimeSpan ? DateTimeOffset.Now.AddDays(7) : DateTimeOffset.Now.Add(CollectionManager._filesystemRetentionDuration < MaximumSecureFilesystemItemRetention ? CollectionManager._filesystemRetentionDuration : MaximumSecureFilesystemItemRetention);

            Log.Debug($"Storing {filesystemItems.Count} SecureFilesystemItems for client: {this.ClientAppId}");

            var results = await Task.WhenAll(
                    filesystemItems.Select(
                        async item =>
                        {
                            Log.Trace($"Storing results to: {Path.Combine(item.AppDataStorePath, item.RelativePath)}");

                            switch (item)
                            {
                                // If the item is flagged for obfuscation, the underlying store implementation shall encrypt the contents of the item
                                // before persisting it to disk.
                                case SecureFilesystemObfuscatedItem obfuscatedItem:
                                    return await SecureFileStorePlugin.StoreFileAsync(clientAppId, obfuscatedItem, retentionDateTime, token);
                                // If the file is not to be obfuscated, simply store it.
                                case SecureFilesystemItem regularItem:
                                    return await SecureFileStorePlugin.StoreFileAsync(clientAppId, regularItem, retentionDateTime, token);

                                default:
                                    throw new InvalidOperationException($"Unsupported {nameof(SecureFilesystemItem)} type: {item.GetType().Name}");
                            }
                        }
                    )
                )
                .ContinueWith(task => task.Result.ToList(), token);

            Log.Debug($"Finished storing {results.Count} SecureFilesystemItemResults for client: {this.ClientAppId}");

            return results;

        }

        #region Extra Parameter Validation

        /// <summary>
        ///     Validates whether the collection request is valid and meets all dependency/resource requirements as defined in
        ///     the Datatype metadata.
        /// </summary>
        /// <param name="metadata">The metadata of the datatype to validate.</param>
        /// <param name="interval">The requested collection interval. This parameter is sanitized.</param>
        /// <param name="duration">The requested collection duration. This parameter is sanitized.</param>
        /// <param name="maximumInterval">The maximum allowed interval for the collection operation.</param>
        /// <exception cref="InvalidIntervalException">
        ///     The optional interval is shorter than the minimum amount of seconds.
        /// </exception>
        /// <exception cref="DisallowedIntervalException">
        ///     The optional interval is shorter than the the minimum interval specified by the datatype. This
        ///     exception is ignored for OnDemand collections.
        /// </exception>
        private void ValidateTemporalParams(
            ICollectionDatatypeMetadata metadata,
            TimeSpan interval,
            TimeSpan duration,
            TimeSpan maximumInterval)
        {
            // Applies to every periodic request: an interval under one second is always rejected,
            // before any per-datatype limit is checked.
            if (interval < MimimumCollectionInterval)
            {
                throw new InvalidIntervalException(
                    $"The specified collection interval {interval} is shorter than {MimimumCollectionInterval} second(s)."
                );
            }

            // An oversized interval is allowed and only logged, because the request may expire
            // before the second pass.
            if (interval > maximumInterval)
            {
                Log.Warning(metadata.DatatypeId, $"The request interval is too big ({interval} > {maximumInterval}) so it will only collect once.");
            }

            // Infinite duration (minus one millisecond) is exempt from the one-second minimum,
            // which would otherwise reject it as negative.
            if (duration < MimimumCollectionDuration && duration != Timeout.InfiniteTimeSpan)
            {
                throw new InvalidIntervalException(
                    $"The requested collection duration {duration} is shorter than {MimimumCollectionDuration} second(s)."
                );
            }

            // Blocks synchronously, because a constructor cannot await.
            var shortestCollectionInterval = CollectionManager
                .GetShortestCollectionIntervalAsync(metadata.DatatypeId, CancellationToken.None)
                .GetAwaiter()
                .GetResult();

            // A default (zero) shortest interval means no datatype-specific limit applies.
            if (shortestCollectionInterval != default && interval < shortestCollectionInterval)
            {
                throw new DisallowedIntervalException(
                    $"The specified collection interval {interval} is shorter than the minimum allowed interval {shortestCollectionInterval} for requested datatype {metadata.DatatypeId}."
                );
            }

            if (metadata.ShortestCollectionInterval != default 
                && duration != Timeout.InfiniteTimeSpan 
                 && duration < metadata.ShortestCollectionInterval) 
            {
                Log.Warning(metadata.DatatypeId, $"The request duration is too short ({duration} < {metadata.ShortestCollectionInterval}) so it will only collect once.");
            }
        }

        /// <summary>
        ///     Validates that the specified collection reason is valid for the specified collection trigger.
        /// </summary>
        /// <param name="metadata">The metadata associated with the datatype being collected.</param>
        /// <param name="reason">The collection reason.</param>
        private static void ValidateReason(ICollectionDatatypeMetadata metadata, CollectionReason reason)
        {
            // On-demand datatypes accept only on-demand requests. Periodic and event datatypes
            // accept their own reason or an on-demand one.
            if ((((metadata.Trigger == CollectionTrigger.OnDemand) && (reason != CollectionReason.OnDemand)) ||
                 ((metadata.Trigger == CollectionTrigger.Periodic) && (reason != CollectionReason.Periodic) &&
                  (reason != CollectionReason.OnDemand)) ||
                 ((metadata.Trigger == CollectionTrigger.Event) && (reason != CollectionReason.EventBased) &&
                  (reason != CollectionReason.OnDemand))))
            {
                var triggerString = Enum.GetName(typeof(CollectionTrigger), metadata.Trigger);
                var reasonString = Enum.GetName(typeof(CollectionReason), reason);

                throw new DtpException(
                    $"The {triggerString} triggered \"{metadata.Name}\" datatype cannot be collected using a {reasonString} trigger."
                );
            }
        }

        /// <summary>
        ///     Signals the collection request to stop.
        /// </summary>
        public void Stop()
        {
            this._cts.Cancel();
        }

        #endregion
    }

}
