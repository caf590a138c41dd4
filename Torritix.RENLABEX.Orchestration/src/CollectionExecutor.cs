/*
 * Gates client data requests behind two checks and forwards them to an injected client request
 * handler: the executor must report Available and the client app id must be in a local
 * registration set. Status comes either from the handler's plugin condition or, when the handler
 * does not expose conditions, straight from its initialization state. The batch collect and
 * retrieve methods look up each datatype id in a static id-to-Type map, query the handler one pair
 * at a time and tag every returned item with its Type. Registration keeps the local set and the
 * handler's registration in step, rolling back the local entry when the handler refuses or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;


namespace Torritix.RENLABEX.Orchestration
{
    public class CollectionExecutor : ICollectionExecutor, IExecutor
    {
        /// <summary>
        /// Shared by all instances and filled once from DatatypeIdMapper; every read and write
        /// locks on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<DatatypeId, Type> _collectionDatatypeIdToTypeMap = new();

        private readonly IDtpLog _log;
        private readonly IClientRequestHandler ClientRequestHandler;
        /// <summary>
        /// Local record of registered ids; every access in this class locks on this set.
        /// </summary>
        private HashSet<ClientAppId> RegisteredAppIds = new HashSet<ClientAppId>();
        public CollectionExecutor(IClientRequestHandler crh, IDtpLog log)
        {
            _log = log;
            ClientRequestHandler = crh;
            // Each construction calls the initializer, but only the first call that finds the map
            // empty fills it.
            InitAllCollectionDatatypeIdToTypeDictionary();
        }

        private static void InitAllCollectionDatatypeIdToTypeDictionary()
        {
            lock (_collectionDatatypeIdToTypeMap)
            {
                // If a duplicate id threw on an earlier call, the entries added before it stay, so
                // this check returns early next time and the map remains partial.
                if (_collectionDatatypeIdToTypeMap.Any())
                {
                    return;
                }

                IEnumerable<Type> allCollectionDatatypes = DatatypeIdMapper.GetCollectionDatatypes();
                foreach (Type dataType in allCollectionDatatypes)
                {
                    DatatypeId datatypeId = DatatypeIdMapper.GetDatatypeId(dataType);
                    // Two collection types that map to the same datatype id would make the lookup
                    // ambiguous, so construction fails instead of keeping either.
                    if (!_collectionDatatypeIdToTypeMap.TryAdd(datatypeId, dataType))
                    {
                        throw new DtpException($"Datatype id [{datatypeId}] of {dataType.Name} is duplicated");
                    }
                }
            }
        }

        private static bool GetCollectionDatatypeByDatatypeId(DatatypeId datatypeId, out Type type)
        {
            lock (_collectionDatatypeIdToTypeMap)
            {
                return _collectionDatatypeIdToTypeMap.TryGetValue(datatypeId, out type);
            }
        }

        /// <summary>
        /// The returned async sequence comes straight from the handler, so only the status and
        /// registration checks run when this task is awaited; items are produced, and can fail,
        /// later during enumeration. No lookup in the datatype map happens here.
        /// </summary>
        public async Task<IAsyncEnumerable<ICollectionDatatypeItem>> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct)
        {
            await ValidateStatusAsync(nameof(CollectDatatypeAsync), clientAppId).ConfigureAwait(false);
            return ClientRequestHandler.CollectDatatypeAsync(clientAppId, datatypeId, itemId, maximumAge, ct);
        }

        public async Task<IAsyncEnumerable<ICollectionDatatypeItem>> RetrieveDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct)
        {
            await ValidateStatusAsync(nameof(RetrieveDataAsync), clientAppId).ConfigureAwait(false);

            return ClientRequestHandler.RetrieveClientDataAsync(clientAppId, datatypeId, itemId, from, to, ct);
        }

        /// <summary>
        /// Pairs are queried one after another, not in parallel. For pairs (A,1) and (B,2) where B
        /// is not in the map, B is logged and skipped and the result holds only A's items, each
        /// wrapped with A's Type. The input sequence is enumerated twice, once by Any and once by
        /// the loop.
        /// </summary>
        public async Task<IEnumerable<CollectionDatatypeWithItem>> CollectDatatypeAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, TimeSpan maximumAge, CancellationToken ct)
        {
            await ValidateStatusAsync(nameof(CollectDatatypeAsync), clientAppId).ConfigureAwait(false);

            if (!datatypeIdWithItemId.Any())
            {
                return Enumerable.Empty<CollectionDatatypeWithItem>();
            }

            List<CollectionDatatypeWithItem> result = new();
            foreach ((DatatypeId datatypeId, ItemId itemId) in datatypeIdWithItemId)
            {
                if (!GetCollectionDatatypeByDatatypeId(datatypeId, out Type type))
                {
                    _log?.Error($"{nameof(CollectDatatypeAsync)}: {datatypeId} not found in the collection datatype.");
                    continue;
                }

                // Any exception from the handler, a cancellation from ct included, is caught and
                // logged here and turns into null, so one failing pair never aborts the rest of
                // the batch.
                async Task<IEnumerable<ICollectionDatatypeItem>> collectionDatatypeItemsAsync(DatatypeId datatypeId, ItemId itemId)
                {
                    try
                    {
                        _log?.Debug($"{nameof(ClientRequestHandler.CollectDatatypeAsync)}: running {nameof(ClientRequestHandler.CollectDatatypeAsync)} {datatypeId}.");
                        // ToListAsync drains the whole stream before returning, so a pair's items
                        // are all present or, on failure, none are.
                        return await ClientRequestHandler.CollectDatatypeAsync(clientAppId, datatypeId, itemId, maximumAge, ct).ToListAsync(ct).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex, $"{nameof(ClientRequestHandler.CollectDatatypeAsync)}: Exception during execution of the {datatypeId} collection.");
                        return null;
                    }
                }

                IEnumerable<ICollectionDatatypeItem> collectionDatatypeItems = await collectionDatatypeItemsAsync(datatypeId, itemId).ConfigureAwait(false);
                // Both null (a failed query) and an empty list add nothing.
                if (collectionDatatypeItems != null && collectionDatatypeItems.Any())
                {
                    result.AddRange(collectionDatatypeItems.Select(item => new CollectionDatatypeWithItem(type, item)));
                }
            }

            return result;
        }

        /// <summary>
        /// Works the same way as the batch collect above, but asks the handler for data in the
        /// fromTime to toTime range instead of data within a maximum age; unknown datatype ids and
        /// failing pairs are logged and skipped.
        /// </summary>
        public async Task<IEnumerable<CollectionDatatypeWithItem>> RetrieveDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        {
            await ValidateStatusAsync(nameof(RetrieveDataAsync), clientAppId).ConfigureAwait(false);

            if (!datatypeIdWithItemId.Any())
            {
                return Enumerable.Empty<CollectionDatatypeWithItem>();
            }
            List<CollectionDatatypeWithItem> result = new();
            foreach ((DatatypeId datatypeId, ItemId itemId) in datatypeIdWithItemId)
            {
                if (!GetCollectionDatatypeByDatatypeId(datatypeId, out Type type))
                {
                    _log?.Error($"{nameof(RetrieveDataAsync)}: {datatypeId} not found in the collection datatype.");
                    continue;
                }

                async Task<IEnumerable<ICollectionDatatypeItem>> collectionDatatypeItemsAsync(DatatypeId datatypeId, ItemId itemId)
                {
                    try
                    {
                        _log?.Debug($"{nameof(ClientRequestHandler.RetrieveClientDataAsync)}: running {nameof(ClientRequestHandler.RetrieveClientDataAsync)} {datatypeId}.");
                        return await ClientRequestHandler.RetrieveClientDataAsync(clientAppId, datatypeId, itemId, fromTime, toTime, ct).ToListAsync(ct).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex, $"{nameof(ClientRequestHandler.RetrieveClientDataAsync)}: Exception during execution of the {datatypeId} collection.");
                        return null;
                    }
                }

                IEnumerable<ICollectionDatatypeItem> collectionDatatypeItems = await collectionDatatypeItemsAsync(datatypeId, itemId).ConfigureAwait(false);
                if (collectionDatatypeItems != null && collectionDatatypeItems.Any())
                {
                    result.AddRange(collectionDatatypeItems.Select(item => new CollectionDatatypeWithItem(type, item)));
                }
            }

            return result;
        }

        /// <summary>
        /// The method is not async, so the exception is thrown to the caller directly rather than
        /// returned in a faulted task.
        /// </summary>
        public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
        {
            throw new NotSupportedException("Subscription is not supported.");
        }

        public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> typeIdAndItemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
        {
            throw new NotSupportedException("Subscription is not supported.");
        }

        public bool IsRegistered(ClientAppId clientAppId)
        {
            lock (RegisteredAppIds)
            {
                return RegisteredAppIds.Contains(clientAppId);
            }
        }
        /// <summary>
        /// The id is added before the handler call because await is not allowed inside a lock. A
        /// concurrent second call for the same id then sees it and returns true at once, even while
        /// the first call is still waiting on the handler.
        /// </summary>
        public async Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct)
        {
            lock (RegisteredAppIds)
            {
                if (RegisteredAppIds.Contains(clientAppId))
                {
                    _log?.Info($"{nameof(RegisterAsync)} {clientAppId} is already registered");
                    return true;
                }
                RegisteredAppIds.Add(clientAppId);
            }
            
            try
            {
                // A false answer from the handler undoes the local entry, so the set holds only
                // ids the handler accepted or is still processing.
                if (!(await ClientRequestHandler.RegisterAsync(clientAppId, ct)
                            .ConfigureAwait(false)))
                {
                    RemoveRegisteredAppId(clientAppId);
                    return false;
                }
            }
            catch (Exception ex) when (ex is not ClientAlreadyRegisteredException)
            {
                RemoveRegisteredAppId(clientAppId);
                throw new ExecutorNotInitializedException($"Register {clientAppId} failed. {ex.Message}");
            }
            return true;
        }

        private void RemoveRegisteredAppId(ClientAppId clientAppId)
        {
            lock (RegisteredAppIds)
            {
                RegisteredAppIds.Remove(clientAppId);
            }
        }

        /// <summary>
        /// Returns false without calling the handler when the id is not in the local set. The id is
        /// removed only after the handler confirms, so a false answer or a thrown exception leaves
        /// it registered locally.
        /// </summary>
        public async Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct)
        {
            lock (RegisteredAppIds)
            {
                if (!RegisteredAppIds.Contains(clientAppId))
                {
                    _log?.Warning($"{nameof(UnregisterAsync)} {clientAppId} not registered");
                    return false;
                }
            }            

            try
            {
                if (!(await ClientRequestHandler.UnregisterAsync(clientAppId, ct).ConfigureAwait(false)))
                {
                    return false;
                }
            }
            catch (Exception ex) when (ex is not ClientNotRegisteredException)
            {
                throw new ExecutorNotInitializedException($"Unregister {clientAppId} failed. {ex.Message}");
            }
            lock (RegisteredAppIds)
            {
                RegisteredAppIds.Remove(clientAppId);
            }
            
            return true;
        }

        private CancelPeriodicCollectionRequest CreateCancelRequestDelegate(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        {
            return async () => await ClientRequestHandler.CancelPeriodicCollectionRequestAsync(clientAppId, datatypeId, itemId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// With no plugin condition support the handler is cast to
        /// IInitializationNotificationSupport; a failed cast or a failing state query is caught
        /// below and yields Unknown.
        /// </summary>
        private async Task<IExecutor.ExecutorStatus> GetStatusAsync()
        {
            if (ClientRequestHandler is not IFrameworkPluginConditionNotification frameworkPluginConditionNotification)
            {
                try
                {
                    return await ((IInitializationNotificationSupport)ClientRequestHandler).GetCurrentInitializationStateAsync() == InitializationState.Initialized
                                ? IExecutor.ExecutorStatus.Available
                                : IExecutor.ExecutorStatus.Unavailable;
                }
                catch (Exception exception)
                {
                    _log?.Error(exception, "GetStatusAsync: An exception occurred while executing GetCurrentInitializationStateAsync()");
                }

                return IExecutor.ExecutorStatus.Unknown;
            }

            try
            {
                PluginCondition condition = await frameworkPluginConditionNotification.CurrentConditionAsync().ConfigureAwait(false);

                // A running plugin still has to be Initialized to count as Available; an error
                // condition is Unavailable, and any other condition is Unknown.
                return condition switch
                {
                    PluginRunningCondition => DetermineExecutorStatus(),
                    PluginErrorCondition => IExecutor.ExecutorStatus.Unavailable,
                    _ => IExecutor.ExecutorStatus.Unknown
                };
            }
            catch (InvalidOperationException invalidOperationException)
            {
                _log?.Warning("GetStatusAsync is currently unavailable: " + invalidOperationException.Message);
                return IExecutor.ExecutorStatus.Unavailable;
            }
            catch (Exception exception)
            {
                _log?.Warning("GetStatusAsync: An exception occurred: " + exception.Message);
            }

            return IExecutor.ExecutorStatus.Unknown;
        }
        private IExecutor.ExecutorStatus DetermineExecutorStatus()
        {
            // Blocks on the state task through Result because the switch arm above is synchronous;
            // a failure comes out wrapped in an AggregateException and is caught by the general
            // handler in GetStatusAsync, giving Unknown.
            InitializationState relayState = ((IInitializationNotificationSupport)ClientRequestHandler).GetCurrentInitializationStateAsync().Result;
            _log?.Trace($"{nameof(CollectionExecutor)}.{nameof(GetStatusAsync)}: the state is {relayState}");
            if (relayState != InitializationState.Initialized)
            {
                return IExecutor.ExecutorStatus.Unavailable;
            }

            return IExecutor.ExecutorStatus.Available;
        }

        /// <summary>
        /// Status is checked before registration, so while the executor is not Available every
        /// caller gets the status error, whether or not its id is registered.
        /// </summary>
        private async Task ValidateStatusAsync(string method, ClientAppId clientAppId)
        {
            IExecutor.ExecutorStatus status = await GetStatusAsync().ConfigureAwait(false);
            if (status != IExecutor.ExecutorStatus.Available)
            {
                throw new ExecutorNotInitializedException($"{method}(): Collection is unavailable due to the status being {status}.");
            }
            lock (RegisteredAppIds)
            {
                // Equals is used for the match, so ids match by value; the null test assumes the
                // id type's default is null.
                if (RegisteredAppIds.FirstOrDefault(x => x.Equals(clientAppId)) == null)
                {
                    throw new ExecutorNotInitializedException(
                        $"{method}(): The ClientAppId [{clientAppId}] is not registered.");
                }
            }
        }
        
        /// <summary>
        /// Unknown and Unavailable both count as not available.
        /// </summary>
        public async Task<bool> IsAvailableAsync()
        {
            return await GetStatusAsync().ConfigureAwait(false) == IExecutor.ExecutorStatus.Available;
        }
        #region IExecutor Implementation

        Task<IExecutor.ExecutorStatus> IExecutor.GetStatusAsync()
        {
            return GetStatusAsync();
        }

        /// <summary>
        /// No setup is done here, so availability depends only on the handler's own state as read
        /// by GetStatusAsync.
        /// </summary>
        Task IExecutor.InitializeAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        Task IExecutor.InitializeAsync(TimeSpan timeout, CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        Task<bool> IExecutor.UninitializeAsync(CancellationToken ct)
        {
            // no uninitialize to implement
            return Task.FromResult(false);
        }

        Task<bool> IExecutor.UninitializeAsync(TimeSpan timeout, CancellationToken ct)
        {
            // no uninitialize to implement
            return Task.FromResult(false);
        }

        #endregion
    }
}
