/*
 * Persists transmission work on top of the base data manager's data store, in three tables and one
 * file store. A queued transmission is a TransmissionQueue row (id plus action time) paired with a
 * JSON file of the whole data unit held in the secure file store. Per-client state is kept in two
 * more tables: SubscriberNotification holds subscription and last notified state, and
 * TransmissionStatus holds current state, transmitter and message. A background task in the
 * constructor waits for the base to initialize, then OnBaseInitialized registers known apps,
 * creates the three tables, hooks data store condition changes, and signals readiness once all
 * four readiness conditions hold. Every table operation goes through the registered table
 * references, so nothing works before that point. PeriodicCleanupAsync waits for readiness and
 * then deletes status and subscriber rows older than the retention period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Exceptions;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.DataManager;
using Torritix.TechHub.Sdk.Common.Extensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.FileData;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Newtonsoft.Json;

namespace Torritix.TechHub.Transmission
{
    /// <summary>
    ///     Data Manager Plugin for Transmission-Phase 1
    /// </summary>
    [DtpPlugin("{755fa043-3b6c-45c6-8eb5-8b5a80e0ea14}", "Transmission Data Manager Plugin", "Provides access to transmission data and entity methods")]
    [DtpPublisher]
    [PublishedInterface(typeof(IDataManager))]
    [PluginRequires(Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}", Version = "3.1.3.8174", AllowDynamicResolving = true)] // Transmission data store will use Data Store plugin
    [PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}", Version = "3.1.3.8174", AllowDynamicResolving = true)] // Will use the FileStore (iSecure Storage) plugin to encrypt the data before storing

    //To send back these types to the front (To Comm channel) from the DataManager we need to register them with the agent
    [DependencyKnownTypes(typeof(IDataStorePlugin), typeof(ISecureFileStorePlugin))]
    public sealed class TransmissionDataManager : BaseDataManager, IDataManager, IInitializationNotificationSupport
    {
        /// <summary>
        /// Name and Description are reported by GetAgentPluginInfo; LogId is passed to the base
        /// constructor.
        /// </summary>
        private const string Name = "Transmission Data Manager Plugin";
        private const string LogId = "TrnsData";
        private const string Description = "Provides access to transmission data and entity methods";

        /// <summary>
        /// Set only by OnBaseInitialized. It is the first of the four readiness conditions checked
        /// by _notificationSupport.
        /// </summary>
        private bool _baseInitialized; // Keeps track of our base DataManager init state
        /// <summary>
        /// Holds the four readiness predicates built in the constructor and raises the
        /// initialization event that this class re-raises as its own.
        /// </summary>
        private readonly InitializationNotificationSupport _notificationSupport;

        /// <summary>
        /// Cache for the lazily resolved secure file store. It stays null until the
        /// SecureFileStorePlugin property first finds the plugin.
        /// </summary>
        private ISecureFileStorePlugin _secureFileStorePlugin;

        // Any objects we create a reference to in the Data Store need to be kept in variables of RegisteredObject.
        private bool _didLoseDataManagerConnection;
        /// <summary>
        /// Assigned by CreateTransmissionTablesAsync and reassigned when the data store recovers
        /// from an error condition. While it is null, TransmissionQueue() throws and the readiness
        /// condition for it fails.
        /// </summary>
        private RegisteredObject? _transmissionQueue;

        /// <summary>
        /// Assigned by CreateSubscriberNotificationsTablesAsync. It backs every subscriber and
        /// notified-state query through SubscriberNotifications().
        /// </summary>
        private RegisteredObject? _subscriberNotifications;

        /// <summary>
        /// Assigned by CreateTransmissionStatusTablesAsync. It backs the current-state queries and
        /// the UpdatedTime part of cleanup.
        /// </summary>
        private RegisteredObject? _transmissionStatus;

        /// <summary>
        ///     Gets how long entries are retained before they are cleaned up.
        /// </summary>
        public ValueTask<TimeSpan> GetRetentionDurationAsync()
        {
            // Completes synchronously with the fixed retention field. PeriodicCleanupAsync
            // subtracts it from the current UTC time to get the expiry cutoff.
            return new ValueTask<TimeSpan>(_retentionDuration);
        }

        private ISecureFileStorePlugin SecureFileStorePlugin
        {
            get
            {
                // The lookup runs only while the cache is empty. A failed lookup throws before
                // assigning, so the next access tries again.
                if (_secureFileStorePlugin == null)
                {
                    // Asks the agent's plugin manager for any plugin implementing
                    // ISecureFileStorePlugin. If nothing is found, or the result is not of that
                    // type, the as-cast yields null and UnavailablePluginDependencyException is
                    // thrown.
                    _secureFileStorePlugin = ((IPluginManagerExposer)AgentInstance.Current).PluginManager
                        .FindPluginByType(typeof(ISecureFileStorePlugin), default(PluginResolution)) as ISecureFileStorePlugin
                        ?? throw new UnavailablePluginDependencyException("Failed to find ISecureFileStorePlugin");
                }

                return _secureFileStorePlugin;
            }
        }

        /// <summary>
        /// The contract's known applications plus two more client applications. OnBaseInitialized
        /// registers this list with the data manager before creating any table.
        /// </summary>
        private readonly List<ClientApplication> _knownApplications = ApplicationContracts.KnownApplications
            .Concat(new[]
            {
                new ClientApplication(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"),
                    "SampleSubAgent"),
                new ClientApplication(new ClientAppId("{37c52535-10f2-4365-b610-cdc6dcacbaa9}"), "RenlabexPlatinumUtil")
            })
            .ToList();

        /// <summary>
        /// Application id under which queued data-unit files are retrieved from the secure file
        /// store. It also names the client folder that ReadPersistedQueueAsync deletes to recover
        /// from an IOException.
        /// </summary>
        private readonly ClientAppId _transmissionAppId = new("{85b1d067-d3df-4620-8db9-ae49f334715d}");


        /// <summary>
        /// Thirty days. Rows whose UpdatedTime or NotifiedTime is at or before now minus this span
        /// are deleted by cleanup.
        /// </summary>
        private readonly TimeSpan _retentionDuration = TimeSpan.FromDays(30);

        /// <summary>
        /// Its token is passed to the spin lock wait in the condition handler. Cancelling it would
        /// abandon a handler still waiting for the lock.
        /// </summary>
        private readonly CancellationTokenSource _pluginConditionCancellation = new();
        /// <summary>
        /// Serializes runs of DataStorePluginConditionChangeHandlerAsync. The read and update of
        /// _didLoseDataManagerConnection therefore happen inside the lock and do not interleave
        /// between runs.
        /// </summary>
        private AsyncSpinLock _asyncSpinLock = new();

        /// <summary>
        ///     Constructor to create an instance of the <see cref="TransmissionDataManager"/> class.
        /// </summary>
        /// <param name="agent">
        ///     An instance of <see cref="IAgent" />, which represents the Torritix Client Framework's
        ///     agent.
        /// </param>
        public TransmissionDataManager(IAgent agent)
            : base(LogId, SupportFlags.Data | SupportFlags.File, "Transmission")
        {
            // Readiness requires the base to be initialized and all three table references to be
            // non-null. Table creation sets the references, so readiness can only be signaled
            // after CreateTransmissionTablesAsync, CreateSubscriberNotificationsTablesAsync and
            // CreateTransmissionStatusTablesAsync have all finished.
            _notificationSupport = new InitializationNotificationSupport(this, _log,
                [() => _baseInitialized, () => _transmissionQueue != null, () => _subscriberNotifications != null, () => _transmissionStatus != null]);
            // Re-raises the support object's readiness event as this class's
            // InitializationStateNotification, using the same sender and arguments.
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

            // Runs off the constructor thread, so constructing the plugin does not wait for the
            // base data manager to initialize.
            _ = Task.Run(async () =>
            {
                // The handler is attached before the current state is read. A transition that
                // happens in between is then still delivered through the event.
                base.InitializationStateNotification += (s, e) =>
                {
                    OnBaseInitialized(e.CurrentState);
                };

                // This covers a base that finished initializing before the handler was attached,
                // where no further event would arrive.
                var state = await base.GetCurrentInitializationStateAsync();
                if (state == InitializationState.Initialized)
                {
                    OnBaseInitialized(state);
                }
            });
        }

        /// <inheritdoc />
        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        /// <inheritdoc />
        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            return await _notificationSupport.GetCurrentInitializationStateAsync();
        }

        /// <summary>
        ///     Persists a queue reference to the data store.
        /// </summary>
        /// <param name="actionTime">The action time to persist.</param>
        /// <param name="dataUnit">The data unit to persist.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="DataStoreException">Thrown when the operation failed.</exception>
        public async Task PersistQueueItemAsync(DateTimeOffset actionTime, TransmissionDataUnit dataUnit,
            CancellationToken cancellationToken)
        {
            // The linked source is disposed at method exit. Every store call below uses its token
            // rather than the caller's token directly.
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            var id = dataUnit.Id;

            // The table row is written first and the data-unit file second. If the row cannot be
            // added, nothing is written and the helper's exception is surfaced, wrapped as a
            // DataStoreException when it is not one already.
            var (added, exception) = await AddQueueItemToTableAsync(id, actionTime, ct);
            if (!added)
            {
                throw exception == null ? GetGenericDataStoreException("An unknown failure occurred while adding the queue item to the table") : ExceptionToDataStoreException(exception);
            }

            // Serializes the data unit and hands it to the secure file store. Success ends the
            // method with both parts persisted.
            var (stored, storeException) = await StoreDataUnitAsync(dataUnit, ct);
            if (stored)
            {
                _log.Debug($"Successfully persisted an item to the queue: {id}");
                return;
            }

            // Compensation step: the file could not be stored, so the row added above is removed
            // to avoid a queue row with no file behind it.
            var (removed, removeException) = await RemoveItemFromTableAsync(id, ct);
            // RemoveItemFromTableAsync returns a non-null exception whenever it fails, so this
            // branch runs whenever the rollback failed. The row then stays in the table without a
            // file.
            if (!removed && removeException != null)
            {
                Exception fail;
                // When both the store and the rollback failed, both causes are reported together
                // in an AggregateException holding two DataStoreExceptions.
                if (storeException != null)
                {
                    var exceptions = new[] { ExceptionToDataStoreException(storeException), ExceptionToDataStoreException(removeException) };
                    fail = new AggregateException(exceptions);
                }
                else
                {
                    fail = new DataStoreException(removeException);
                }

                throw fail;
            }

            // Reached when the rollback succeeded. The caller sees the original store failure, and
            // the queue table is back to its state before the call.
            throw storeException == null ? GetGenericDataStoreException("An unknown failure occurred while adding the queue item to the table") : ExceptionToDataStoreException(storeException);
        }

        /// <summary>
        ///     Removes a data unit from the data store and file store.
        /// </summary>
        /// <param name="id">The data unit id to remove.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="DataStoreException">Throw when the operation failed.</exception>
        public async Task RemoveQueueItemAsync(TransmissionId id, CancellationToken cancellationToken)
        {
            // The linked token covers the lookup, both removals and the possible re-add below.
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;

            // The action time is read before anything is deleted because the rollback below must
            // re-insert the row with its original value. If the id is not in the table, this
            // throws and nothing is removed.
            var actionTime = await GetActionTimeByIdAsync(id, ct);
            // The row is removed before the file. A file failure can then be undone by re-adding
            // the row, which is cheaper than restoring a deleted file.
            var (removed, exception) = await RemoveItemFromTableAsync(id, ct);
            if (!removed)
            {
                throw exception == null ? GetGenericDataStoreException("An unknown failure occurred while removing a data unit reference from the table") : new DataStoreException(exception);
            }

            // Removes the data-unit file stored under the same id by StoreDataUnitAsync.
            var (fileRemoved, fileException) = await RemoveFileFromStoreAsync(id, ct);
            if (fileRemoved)
            {
                _log.Debug($"Successfully removed item from the queue: {id}");
                return;
            }

            //Rollback , add it back
            var (rollbackAdded, rollbackException) = await AddQueueItemToTableAsync(id, actionTime, ct);
            // The re-add failed. The row and possibly the file are now gone, and the errors below
            // report both the file failure and the rollback failure where each is known.
            if (!rollbackAdded)
            {
                // AddQueueItemToTableAsync always returns an exception on failure, so this branch
                // is the one taken in practice. The generic messages below cover a failure with no
                // exception.
                if (rollbackException != null)
                {
                    Exception fail;
                    if (fileException != null)
                    {
                        var exceptions =
                            new[] { ExceptionToDataStoreException(fileException), ExceptionToDataStoreException(rollbackException) };
                        fail = new AggregateException(exceptions);
                    }
                    else
                    {
                        fail = new DataStoreException(rollbackException);
                    }

                    throw fail;
                }

                // No rollback exception exists. A generic DataStoreException stands in for it,
                // combined with the file exception when there is one.
                Exception ex;
                if (fileException != null)
                {
                    var exceptions = new[] { ExceptionToDataStoreException(fileException), GetGenericDataStoreException("An unknown failure occurred while adding a queue item back to the table")};
                    ex = new AggregateException(exceptions);
                }
                else
                {
                    ex = GetGenericDataStoreException("An unknown failure occurred while adding a queue item back to the table");
                }

                throw ex;
            }

            // The rollback succeeded, so the queue row is back. Only the file removal failure is
            // reported, wrapped in a new DataStoreException.
            throw fileException == null ? GetGenericDataStoreException("An unknown failure occurred while removing a data unit from the file store") : new DataStoreException(fileException);
        }

        /// <summary>
        ///     Read queue items from the Message Queue
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DataStoreException">Throw when the operation failed.</exception>
        public async Task<IEnumerable<StoredQueueItem>> ReadPersistedQueueAsync(CancellationToken cancellationToken)
        {
            // The linked token is captured by the local function
            // RestoreTransmissionDataUnitFromFile below as well as used by the table read.
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;

            // Reads every row of the queue table, with no filter.
            var ds = await _dataStore.ReadRecordByReferenceAsync(TransmissionQueue(), cancellationToken: ct);
            // A missing result or an empty table collection is treated as failure and thrown. A
            // table with zero rows is not a failure and yields an empty list.
            if (ds is not { Tables.Count: > 0 } || ds.Tables[0].AsEnumerable() is not {} rows)
            {
                const string msg = "Failed to retrieve the transmission queue table";
                _log.Error(msg);
                throw GetGenericDataStoreException(msg);
            }

            var items = new List<StoredQueueItem>();
            // Each row is restored on its own. A row that fails is logged and skipped while the
            // others are still returned, and skipped rows stay in the table.
            foreach (var row in rows)
            {
                // Built outside the per-row try, so a row whose TransmissionId cannot be turned
                // into an id ends the whole read instead of being skipped.
                var id = new TransmissionId(row.Field<string>("TransmissionId")!);
                // Catches everything from parsing, file retrieval and deserialization for this
                // row, including the exception of the retry below.
                try
                {
                    // ActionTime is stored as text in the data store's date format. The data
                    // store's own parser turns it back into a DateTimeOffset.
                    var actionTime = await _dataStore.ParseDateTimeDbFormatAsync(row.Field<string>("ActionTime")!, ct);
                    try
                    {
                        // The queued item keeps the action time from the table row, not any time
                        // inside the file.
                        var item = await RestoreTransmissionDataUnitFromFile(id, actionTime);
                        items.Add(new StoredQueueItem(actionTime, item));
                    }
                    catch (DataStoreException ex) when (ex.InnerException is IOException)
                    {
                        // Only a DataStoreException wrapping an IOException triggers recovery. Any
                        // other failure goes straight to the outer catch and the row is skipped.
                        _log.Warning(ex, "Clean out our client folder");
                        // try to recover from an IOError
                        var appFolder = Path.Combine(KnownFolders.Clients, _transmissionAppId.ToString());
                        // Recursively deletes this application's folder under the known clients
                        // folder before trying the same item once more. There is no further retry.
                        if (Directory.Exists(appFolder))
                        {
                            Directory.Delete(appFolder, true);
                        }

                        // try to do it again, the caller will be responsible for the exception that may be thrown here.
                        var item = await RestoreTransmissionDataUnitFromFile(id, actionTime);
                        // Reached only when the second attempt succeeds. A second failure is
                        // caught by the outer handler and the row is skipped.
                        items.Add(new StoredQueueItem(actionTime, item));
                    }
                }
                catch (Exception ex)
                {
                    // The message includes the full exception text. The item is not added and no
                    // attempt is made to remove its row or file.
                    _log.Warning($"Failed to restore a queue item: {ex}");
                }
            }

            // The count covers only items that were restored. Rows skipped above are not reflected
            // in it.
            _log.Debug($"Successfully read {items.Count()} items from the queue");
            return items;

            // Fetches the data-unit file for the id to a local path, parses it as JSON or as the
            // line format, and always deletes the local copy afterwards.
            async Task<TransmissionDataUnit> RestoreTransmissionDataUnitFromFile(TransmissionId id, DateTimeOffset actionTime)
            {
                // The returned path points to a local copy of the stored file. The finally block
                // below deletes it.
                var (fileName, _) = await SecureFileStorePlugin.RetrieveFileAsync(new SecureFileId(id.ToString()), _transmissionAppId, ct);

                // The finally block deletes the retrieved file after either parse path, whether it
                // succeeds or throws.
                try
                {
                    // We are forced to deserialize the data unit as we do not have the serialization facilities to use the
                    // built-in methods for the polymorphic type.
                    var data = JsonConvert.DeserializeObject<TransmissionDataUnit>(File.ReadAllText(fileName), new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                    });
                    // A JSON literal null parses without a reader error. It is rejected here with
                    // a SerializationException, which skips the row through the outer catch.
                    if (data is null)
                    {
                        this._log.Error($"Failed to deserialize data unit from disk, the JSON type was incorrect: {id}.");
                        throw new SerializationException($"Failed to deserialize the JSON for {id}");
                    }
                    return data;
                }
                catch (JsonReaderException _)
                {
                    // Only a JSON syntax failure falls back to the line format. Other exceptions
                    // from the JSON path propagate to the caller's handlers.
                    _log.Error($"Failed to deserialize the JSON for {id} (file name: {fileName}). The data will be inspected to see if it's in the legacy format.");

                    var lines = File.ReadAllLines(fileName);
                    if (lines.Length < 4)
                    {
                        _log.Error($"Failed to deserialize data unit from disk: {id}.");
                        throw new DataStoreException($"Failed to load the data for {id}");
                    }

                    // Each header line is deserialized with default settings, without the
                    // type-name handling used by the JSON path.
                    var config = JsonConvert.DeserializeObject<TransmissionConfiguration>(lines[0]);
                    var clientInfo = JsonConvert.DeserializeObject<ClientInformation>(lines[1]);
                    var queuedTime = JsonConvert.DeserializeObject<DateTimeOffset>(lines[2]);
                    // The range lines[3..] takes every line from index 3 to the end. Select is
                    // lazy, so payload lines are converted only when the sequence is enumerated.
                    var payload = lines[3..].Select(PayloadUnitExtensions.DeserializeFromDb);

                    return new TransmissionDataUnit(new TransmissionData(clientInfo, config, payload), id, queuedTime);
                }
                finally
                {
                    // Runs after both the JSON and the line-format paths, including when they
                    // throw, so no retrieved copy is left behind.
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Persist current notification state
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionStatus"></param>
        /// <param name="ct"></param>
        /// <exception cref="DataStoreException"></exception>
        public async Task PersistCurrentNotificationStateAsync(ClientAppId clientAppId, TransmissionStatus transmissionStatus, CancellationToken ct)
        {
            // An already-cancelled token fails here before the linked source is created or any
            // query runs.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // Looks up an existing status row by the (TransmissionId, ClientAppId) pair to
                // decide between insert and update.
                var existingNotificationRow = await GetTransmissionNotificationEntryAsync(transmissionStatus.Id, clientAppId, ct).ConfigureAwait(false);

                // Transmitter is stored as its JSON text and State as its integer value.
                // UpdatedTime is set to the current UTC time, and cleanup later compares that time
                // against the retention cutoff.
                var transmissionStatusParameters = new List<IDbDataParameter>
                {
                 await CreateParameterAsync("TransmissionId", transmissionStatus.Id, ct).ConfigureAwait(false),
                 await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false),
                 await CreateParameterAsync("UpdatedTime", DateTime.UtcNow, ct).ConfigureAwait(false),
                 await CreateParameterAsync("Transmitter", JsonConvert.SerializeObject(transmissionStatus.Transmitter), ct).ConfigureAwait(false),
                 await CreateParameterAsync("CurrentState", (int)transmissionStatus.State, DbType.Int32, ct).ConfigureAwait(false),
                 await CreateParameterAsync("StatusMessage", transmissionStatus.Message, DbType.String, ct).ConfigureAwait(false)
                };

                var recordsAffected = -1;

                // Upsert pattern: create when no single matching row exists, otherwise update the
                // row matched by the same id pair.
                if (existingNotificationRow == null)
                {
                    // No existing row, add a new one
                    recordsAffected = await _dataStore.CreateRecordByReferenceAsync(TransmissionsStatus(), transmissionStatusParameters, ct)
                        .ConfigureAwait(false);
                }
                else
                {
                    // The where clause uses the same two keys as the lookup, so the update targets
                    // the row that was found.
                    var whereParams = new List<IDbDataParameter>
                    {
                        await CreateParameterAsync("TransmissionId", transmissionStatus.Id, ct).ConfigureAwait(false),
                        await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false)

                    };

                    // Every column in the parameter list is rewritten, including the keys, which
                    // are set to the values they already have.
                    recordsAffected = await this._dataStore
                        .UpdateRecordByReferenceAsync(TransmissionsStatus(), whereParams, transmissionStatusParameters, cancellationToken).ConfigureAwait(false);
                }

                // Unlike the two subscriber upserts below, this check also covers the insert path.
                // A create or update that does not affect exactly one row is reported as a
                // failure.
                if (recordsAffected != 1)
                {
                    throw new DataStoreException("Failed to add or update a record to the transmission status");
                }
            }
            catch (DataStoreException ex)
            {
                // DataStoreExceptions, including the one thrown just above, are logged and
                // rethrown unchanged.
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while trying add or update a record to the transmission status ({transmissionStatus.Id}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and rethrown as a DataStoreException, so callers
                // only need to handle that type.
                _log.Error(
                    $"An unexpected exception occurred while trying add or update a record to the transmission status ({transmissionStatus.Id}): {ex}");
                throw ExceptionToDataStoreException(ex);
            }


        }

        /// <summary>
        /// Get current notification state
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        /// <returns>Current State and message, otherwise throwing an exception</returns>
        /// <exception cref="TransmissionIdNotFoundException">When transmission id is not found</exception>
        public async Task<(TransmissionState? CurrentState, string? message)> GetCurrentNotificationStateAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            // A null entry means no row matched, or more than one did. Both cases are reported as
            // TransmissionIdNotFoundException.
            var state = await GetTransmissionNotificationEntryAsync(transmissionId, clientAppId, ct).ConfigureAwait(false);
            if (state == null)
            {
                var msg = $"{nameof(GetCurrentNotificationStateAsync)} No Entry found for {transmissionId}";
                _log.Error(msg);
                throw new TransmissionIdNotFoundException(transmissionId, msg);
            }
            // The helper always fills CurrentState and turns a missing message into an empty
            // string. A found entry therefore never yields a null state or message.
            return (state.Value.CurrentState, state.Value.message);
        }

        /// <summary>
        /// Persist notification state
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionStatus"></param>
        /// <param name="ct"></param>
        /// <exception cref="DataStoreException"></exception>
        public async Task PersistNotifiedStateAsync(ClientAppId clientAppId, TransmissionStatus transmissionStatus, CancellationToken ct)
        {
            // Same upsert shape as PersistCurrentNotificationStateAsync, applied to the subscriber
            // notification table.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // The entry also reports Subscribed, but only its presence is used here to choose
                // between insert and update.
                var existingNotificationRow = await GetSubscriberNotificationEntryAsync(transmissionStatus.Id, clientAppId, ct).ConfigureAwait(false);

                // The update leaves Subscribed untouched because it is not in this list. Recording
                // a notification therefore does not change a subscription.
                var notifiedStatusparameters = new List<IDbDataParameter>
                {
                    await CreateParameterAsync("TransmissionId", transmissionStatus.Id, ct).ConfigureAwait(false),
                    await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("NotifiedTime", DateTime.UtcNow, ct).ConfigureAwait(false),
                    await CreateParameterAsync("NotifiedState", (int)transmissionStatus.State, DbType.UInt32, ct).ConfigureAwait(false)
                };

                // The insert result is not checked. Only the update path below enforces exactly
                // one affected row.
                if (existingNotificationRow == null)
                {
                    // No existing row, add a new one
                    await _dataStore.CreateRecordByReferenceAsync(SubscriberNotifications(), notifiedStatusparameters, ct)
                        .ConfigureAwait(false);
                }
                else
                {
                    var whereParams = new List<IDbDataParameter>
                    {
                        await CreateParameterAsync("TransmissionId", transmissionStatus.Id, ct).ConfigureAwait(false),
                        await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false)

                    };

                    // The update passes the linked token, while the lookup and insert above pass
                    // the caller's token.
                    var recordsAffected = await this._dataStore
                        .UpdateRecordByReferenceAsync(SubscriberNotifications(), whereParams, notifiedStatusparameters, cancellationToken).ConfigureAwait(false);

                    // Zero or several affected rows both count as failure, for example when the
                    // matched row was deleted by cleanup between the lookup and the update.
                    if (recordsAffected != 1)
                    {
                        throw new DataStoreException("Failed to add or update a record to the notification status table");
                    }
                }
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while trying add or update a record to the notification status ({transmissionStatus.Id}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(
                    $"An unexpected exception occurred while trying add or update a record to the notification status ({transmissionStatus.Id}): {ex}");
                throw ExceptionToDataStoreException(ex);
            }

        }

        /// <summary>
        /// GetCurrentState
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        /// <returns>Current State, otherwise throwing an exception</returns>
        /// <exception cref="TransmissionIdNotFoundException">When transmission id is not found</exception>
        public async Task<TransmissionState?> GetNotifiedStateAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            var state = await GetSubscriberNotificationEntryAsync(transmissionId, clientAppId, ct).ConfigureAwait(false);
            if (state == null)
            {
                var msg = $"{nameof(GetNotifiedStateAsync)} - No Entry found for transmissionId: {transmissionId} &  clientAppId: {clientAppId}";
                _log.Error(msg);
                throw new TransmissionIdNotFoundException(transmissionId, msg);
            }

            return state.Value.NotifiedState;
        }


        /// <summary>
        /// Persist a new subscriber to the database
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        /// <exception cref="DataStoreException"></exception>
        public async Task PersistSubscriberAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            // Same upsert shape as the notified-state methods, writing Subscribed as the true
            // value and refreshing NotifiedTime.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // Only the presence of an entry matters. An existing row that is already
                // subscribed is updated again rather than skipped.
                var existingNotificationRow = await GetSubscriberNotificationEntryAsync(transmissionId, clientAppId, ct).ConfigureAwait(false);

                // NotifiedState is not in this list. A row created here has no notified state
                // until PersistNotifiedStateAsync writes one, and GetNotifiedStateAsync returns
                // null for it until then.
                var notifiedStatusparameters = new List<IDbDataParameter>
                {
                    await CreateParameterAsync("TransmissionId", transmissionId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("NotifiedTime", DateTime.UtcNow, ct).ConfigureAwait(false),
                    await CreateParameterAsync("Subscribed", (int)SqliteExtensions.SqliteType.True, DbType.Int32, ct).ConfigureAwait(false)
                };

                // New subscribers get a fresh row. The insert result is not checked.
                if (existingNotificationRow == null)
                {
                    // No existing row, add a new one
                    await _dataStore.CreateRecordByReferenceAsync(SubscriberNotifications(), notifiedStatusparameters, ct)
                        .ConfigureAwait(false);
                }
                else
                {
                    var whereParams = new List<IDbDataParameter>
                    {
                        await CreateParameterAsync("TransmissionId", transmissionId, ct).ConfigureAwait(false),
                        await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false)

                    };

                    // Refreshing NotifiedTime on every subscribe also pushes the row's cleanup
                    // cutoff back by the full retention period.
                    var recordsAffected = await this._dataStore
                        .UpdateRecordByReferenceAsync(SubscriberNotifications(), whereParams, notifiedStatusparameters, cancellationToken).ConfigureAwait(false);

                    if (recordsAffected != 1)
                    {
                        throw new DataStoreException("Failed to add or update a record to the notification status");
                    }
                }
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while trying to add or update a record to the notification status ({transmissionId}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(
                    $"An unexpected exception occurred while trying to add or update a record to the notification status ({transmissionId}): {ex}");
                throw ExceptionToDataStoreException(ex);
            }
        }

        /// <summary>
        /// Get subscribers
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<List<(ClientAppId clientAppId, TransmissionId)>> GetSubscribersAsync(CancellationToken ct)
        {
            // Returns an empty list when nothing is subscribed. Unlike the persist methods, errors
            // are rethrown as they are instead of being converted.
            ct.ThrowIfCancellationRequested();
            var result = new List<(ClientAppId clientAppId, TransmissionId)>();

            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // Subscribed holds the integer form of the true value, so the filter compares
                // against that integer rather than a boolean.
                var subscribedParameter = await CreateParameterAsync("Subscribed", (int)SqliteExtensions.SqliteType.True, DbType.Int32, cancellationToken).ConfigureAwait(false);

                var whereParams = new[]
                {
                        (subscribedParameter, "=")
                    };

                // A single where term, so the AND joiner has no effect here.
                var subscribers = await _dataStore.ReadRecordByReferenceAsync(SubscriberNotifications(), whereParams, "AND", cancellationToken).ConfigureAwait(false);

                // A null result or a table with no rows leaves rows null, and the loop below is
                // skipped.
                var rows = subscribers == null || subscribers.Tables[0].Rows.Count <= 0 ? null : subscribers.Tables[0].Rows;

                if (rows is not null)
                {
                    for (var i = 0; i < rows.Count; i++)
                    {
                        // The row values are converted to text and then to the two ids. Note that
                        // the result tuples put the client app id first.
                        var transmissionId = new TransmissionId(rows[i]["TransmissionId"].ToString());
                        var clientAppId = new ClientAppId(rows[i]["ClientAppId"].ToString());
                        // Rows are added in table order. Duplicates are not removed.
                        if (transmissionId != null && clientAppId != null)
                        {
                            result.Add(new(clientAppId, transmissionId));
                        }
                    }
                }

                return result;
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while retrieving subscriptions.: {ex}");
                // The exception is logged and rethrown unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Non-data-store exceptions are also rethrown unchanged here, not wrapped in
                // DataStoreException as the persist methods do.
                _log.Error($"An unexpected exception occurred while retrieving subscriptions.: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Marks a subscriber as no longer subscribed in the database
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        /// <exception cref="DataStoreException"></exception>
        public async Task RemoveSubscriberAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            // Unsubscribing sets Subscribed to the false value and leaves the row in place, so
            // GetSubscribersAsync stops returning the pair while the notified state is kept.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // Used only to decide whether a row must be created before the unconditional
                // update below.
                var existingNotificationRow = await GetSubscriberNotificationEntryAsync(transmissionId, clientAppId, ct).ConfigureAwait(false);

                // The same list serves as the insert values and as the update values.
                var notifiedStatusparameters = new List<IDbDataParameter>
                {
                    await CreateParameterAsync("TransmissionId", transmissionId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("NotifiedTime", DateTime.UtcNow, ct).ConfigureAwait(false),
                    await CreateParameterAsync("Subscribed", (int)SqliteExtensions.SqliteType.False, DbType.Int32, ct).ConfigureAwait(false)
                };

                // When no row exists, one is created already marked as unsubscribed, so the update
                // below still finds exactly one row to touch.
                if (existingNotificationRow == null)
                {
                    // No existing row, add a new one
                    await _dataStore.CreateRecordByReferenceAsync(SubscriberNotifications(), notifiedStatusparameters, ct)
                        .ConfigureAwait(false);
                }

                // Unlike the other upserts, the update runs on both paths. A freshly inserted row
                // is therefore written twice with the same values.
                var whereParams = new List<IDbDataParameter>
                {
                    await CreateParameterAsync("TransmissionId", transmissionId, ct).ConfigureAwait(false),
                    await CreateParameterAsync("ClientAppId", clientAppId, ct).ConfigureAwait(false)
                };

                // Matches on the id pair and rewrites Subscribed and NotifiedTime.
                var recordsAffected = await this._dataStore
                    .UpdateRecordByReferenceAsync(SubscriberNotifications(), whereParams, notifiedStatusparameters, cancellationToken).ConfigureAwait(false);

                // Exactly one row must be affected, including right after the insert above.
                if (recordsAffected != 1)
                {
                    throw new DataStoreException("Failed to add or update a record to the notification queue");
                }
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while trying to add or update a record to the notification status ({transmissionId}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(
                    $"An unexpected exception occurred while trying to add or update a record to the notification status ({transmissionId}): {ex}");
                throw ExceptionToDataStoreException(ex);
            }
        }

        /// <summary>
        /// The plugin version and the API version are both the solution version. Enabled is always
        /// reported as true.
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = Name,
                PluginGuid = PluginInformation.Transmission.DataManager.Guid,
                PluginVersion = Resources.SolutionVersion,
                PluginDescription = Description,
                PluginEnabled = true,

                PluginApiVersion = Resources.SolutionVersion
            };
        }

        /// <summary>
        /// Only writes the start traces. The Disposable logs "Started" when the method scope ends.
        /// </summary>
        public void OnStartPlugin()
        {
            _log.Trace("OnStartPlugin: Starting...");
            using var d = new Disposable(() => { _log.Trace("OnStartPlugin: Started"); }, _log);
        }

        /// <summary>
        /// Cancels and disposes the base token source and clears it. The Disposable logs "Stopped"
        /// only after that has happened.
        /// </summary>
        public void OnStopPlugin()
        {
            _log.Trace("OnStopPlugin: Stopping...");
            using var d = new Disposable(() => { _log.Trace("OnStopPlugin: Stopped"); }, _log);
            // Null-conditional calls make a second stop call harmless, because the first one
            // leaves the field null.
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
            _tokenSource = null;
        }

        /// <summary>
        /// Runs once the base data manager reports Initialized, either from its event or from the
        /// constructor's state check.
        /// </summary>
        private void OnBaseInitialized(InitializationState state)
        {
            // Any other state is ignored. This method never sets _baseInitialized back to false.
            if (state != InitializationState.Initialized)
            {
                return;
            }

            // Set before the tables are created. Readiness still waits for all three table
            // references below.
            _baseInitialized = state == InitializationState.Initialized;

            try
            {
                // Each step is awaited synchronously with the base token in order: known apps
                // first, then the three tables. A failure or cancellation aborts the remaining
                // steps, and the catch below only logs it.
                this.AddKnownAppsAsync(_knownApplications, _tokenSource.Token).Wait(_tokenSource.Token);
                // Tables are created with preserve semantics, so existing tables from earlier runs are kept
                CreateTransmissionTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                // Creates the subscriber table and its unique index on the id pair.
                CreateSubscriberNotificationsTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                // Creates the status table and its unique index on the same pair.
                CreateTransmissionStatusTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);

                // Condition tracking is set up only when the data store exposes condition
                // notifications. Without it, a lost connection is never tracked.
                if(_dataStore is IFrameworkPluginConditionNotification pluginConditionNotification)
                {
                    // Runs the handler once before subscribing, so an error condition already
                    // present is recorded in _didLoseDataManagerConnection.
                    DataStorePluginConditionChangeHandlerAsync().GetAwaiter().GetResult();
                    // Later condition changes start the handler without waiting for it.
                    pluginConditionNotification.PluginConditionChangeHandler += OnDataManagerPluginConditionChange;
                }

                // All four predicates are evaluated here. If a table reference is still null,
                // readiness is not signaled.
                if (_notificationSupport.InitializationConditionsMet())
                {
                    _notificationSupport.SignalInitialization();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. The instance then never signals readiness,
                // and PeriodicCleanupAsync keeps waiting.
                _log.Error($"An exception occurred while initializing TransmissionDataManager").Debug(ex);
            }
        }

        /// <summary>
        /// Records an error condition of the data store and, on the next running condition,
        /// recreates the tables whose references may have gone stale.
        /// </summary>
        private async Task DataStorePluginConditionChangeHandlerAsync()
        {
            // Passed to the spin lock wait, so cancelling the source abandons a handler that is
            // still waiting for the lock.
            var cancellationToken = this._pluginConditionCancellation.Token;

            // Obtain an instance of the DataManager's current state of health
            var dataManagerPluginCondition =
                await (_dataStore as IFrameworkPluginConditionNotification)?.CurrentConditionAsync() !;

            // The condition is read before the lock is taken. The lock waits up to thirty seconds
            // and is released when the handler returns.
            using var disposable =
                await this._asyncSpinLock.SpinAsync(TimeSpan.FromSeconds(30), cancellationToken).ConfigureAwait(false);

            // Only the error and running conditions act. Any other condition leaves the flag as it
            // is.
            switch (dataManagerPluginCondition)
            {
                // Marks the connection as lost so the next running condition rebuilds the table
                // references.
                case PluginErrorCondition:
                    {
                        _log?.Info($"DataStorePluginConditionChangeHandlerAsync - Plugin is in an error condition");
                        _didLoseDataManagerConnection = true;
                    }

                    break;
                // The log message is written on every running condition, but the tables are only
                // recreated when an error was recorded first.
                case PluginRunningCondition:
                    {
                        _log?.Info($"DataStorePluginConditionChangeHandlerAsync - Plugin is in a running condition, recreating tables...");
                        // Recreating with preserve semantics reassigns the three table references
                        // without discarding existing rows. The flag is cleared only after all
                        // three calls complete, so a failure leaves it set for the next running
                        // condition.
                        if (_didLoseDataManagerConnection)
                        {
                            CreateTransmissionTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                            CreateSubscriberNotificationsTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                            CreateTransmissionStatusTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                            _didLoseDataManagerConnection = false;
                        }
                    }

                    break;
            }
            return;
        }

        /// <summary>
        /// Event handler for data store condition changes. It discards the task, so exceptions from
        /// the handler are not observed here.
        /// </summary>
        private void OnDataManagerPluginConditionChange(object? sender, EventArgs e)
        {
            // Fire and forget. The spin lock inside the handler keeps concurrent runs from
            // overlapping.
            _ = DataStorePluginConditionChangeHandlerAsync();
        }

        /// <summary>
        /// Declares the queue table and stores its reference in _transmissionQueue for
        /// TransmissionQueue().
        /// </summary>
        private async Task CreateTransmissionTablesAsync(CancellationToken ct)
        {
            using var _ = DebugEx.TraceEntryAndExit();

            // ActionTime is declared as the primary key and TransmissionId as unique. Two queue
            // items with the same action time therefore cannot both be added, and
            // AddQueueItemToTableAsync reports the second as a failure.
            var transmissionQueueColumns = new[]
            {
                new ColumnInfo("TransmissionId", typeof(Guid), ColumnConstraint.Unique),
                new ColumnInfo("ActionTime", typeof(DateTimeOffset), ColumnConstraint.PrimaryKey | ColumnConstraint.NotNull)
            };

            _transmissionQueue = await _dataStore
                .CreateTableReferenceAsync("TransmissionQueue", new VersionInfo(0, 0, 0, 1), transmissionQueueColumns,
                    CreationDisposition.Preserve, ct);
        }

        /// <summary>
        /// Declares the subscriber table, stores its reference, and then adds a unique index on the
        /// id pair.
        /// </summary>
        private async Task CreateSubscriberNotificationsTablesAsync(CancellationToken ct)
        {
            using var _ = DebugEx.TraceEntryAndExit();

            // The two id columns are declared as primary keys, while NotifiedState, NotifiedTime
            // and Subscribed may be left unset.
            var subscriptionColumn = new[]
            {
                new ColumnInfo("TransmissionId", typeof(Guid), ColumnConstraint.PrimaryKey),
                new ColumnInfo("ClientAppId", typeof(Guid), ColumnConstraint.PrimaryKey | ColumnConstraint.NotNull),
                new ColumnInfo("NotifiedState", typeof(int), ColumnConstraint.None),
                new ColumnInfo("NotifiedTime", typeof(DateTime), ColumnConstraint.None),
                new ColumnInfo("Subscribed", typeof(bool), ColumnConstraint.None),
            };

            // The reference must be set before the index call below, which uses it.
            _subscriberNotifications = await _dataStore.CreateTableReferenceAsync("SubscriberNotification", new VersionInfo(0, 0, 0, 1), subscriptionColumn, CreationDisposition.Preserve, ct).ConfigureAwait(false);

            // These parameters carry no value. They only name the index columns and their database
            // type.
            var transmissionIdColumn = await CreateParameterAsync("TransmissionId", null, DbType.Guid, ct).ConfigureAwait(false);
            var clientAppIdColumn = await CreateParameterAsync("ClientAppId", null, DbType.Guid, ct).ConfigureAwait(false);

            var mixedIndex = new[]{ transmissionIdColumn, clientAppIdColumn };
            // The index covers (TransmissionId, ClientAppId) and fails on duplicates. That is why
            // the upserts look up an existing row before inserting.
            await _dataStore.AddIndexByReferenceAsync(this._subscriberNotifications,
                mixedIndex, UniqueIndexBehavior.FailOnDuplicate, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Declares the status table with Transmitter as part of its key, stores the reference, and
        /// then adds the same unique pair index.
        /// </summary>
        private async Task CreateTransmissionStatusTablesAsync(CancellationToken ct)
        {
            using var _ = DebugEx.TraceEntryAndExit();

            // Transmitter is part of the declared key, but the index below still allows only one
            // row per (TransmissionId, ClientAppId) pair.
            var transmissionStatusColumns = new[]
            {
                new ColumnInfo("TransmissionId", typeof(Guid), ColumnConstraint.PrimaryKey),
                new ColumnInfo("ClientAppId", typeof(Guid), ColumnConstraint.PrimaryKey | ColumnConstraint.NotNull),
                new ColumnInfo("CurrentState", typeof(int), ColumnConstraint.None),
                new ColumnInfo("Transmitter", typeof(string), ColumnConstraint.PrimaryKey | ColumnConstraint.NotNull),
                new ColumnInfo("UpdatedTime", typeof(DateTime), ColumnConstraint.None),
                new ColumnInfo("StatusMessage", typeof(string), ColumnConstraint.None),
            };

            // Assigns _transmissionStatus, the last of the three references that readiness waits
            // for.
            _transmissionStatus =  await _dataStore.CreateTableReferenceAsync("TransmissionStatus", new VersionInfo(0, 0, 0, 1), transmissionStatusColumns, CreationDisposition.Preserve, ct).ConfigureAwait(false);

            var transmissionIdColumn = await CreateParameterAsync("TransmissionId", null, DbType.Guid, ct).ConfigureAwait(false);
            var clientAppIdColumn = await CreateParameterAsync("ClientAppId", null, DbType.Guid, ct).ConfigureAwait(false);

            // Valueless parameters serve only as column descriptors for the index.
            var mixedIndex = new[] { transmissionIdColumn, clientAppIdColumn };
            await _dataStore.AddIndexByReferenceAsync(this._transmissionStatus,
                mixedIndex, UniqueIndexBehavior.FailOnDuplicate, ct).ConfigureAwait(false);
        }

        #region Database Utility Methods

        /// <summary>
        /// Guards table access before initialization, or after a failed creation, with a
        /// NullReferenceException naming the field.
        /// </summary>
        private RegisteredObject TransmissionQueue()
        {
            return _transmissionQueue ?? throw new NullReferenceException($"{nameof(_transmissionQueue)}");
        }

        /// <summary>
        /// Same guard for the subscriber table.
        /// </summary>
        private RegisteredObject SubscriberNotifications()
        {
            return _subscriberNotifications ?? throw new NullReferenceException(nameof(_subscriberNotifications));
        }

        /// <summary>
        /// Same guard for the status table.
        /// </summary>
        private RegisteredObject TransmissionsStatus()
        {
            return _transmissionStatus ?? throw new NullReferenceException(nameof(_transmissionStatus));
        }

        /// <summary>
        /// Inserts one queue row and reports the outcome as a (success, exception) pair instead of
        /// throwing. The callers build their rollback logic on that result.
        /// </summary>
        private async Task<(bool, Exception?)> AddQueueItemToTableAsync(TransmissionId id, DateTimeOffset actionTime, CancellationToken ct)
        {
            try
            {
                // Only the two declared columns are written. ActionTime becomes the table's
                // primary key value.
                var parameters = new List<IDbDataParameter>
                {
                    await CreateParameterAsync("TransmissionId", id, ct).ConfigureAwait(false),
                    await CreateParameterAsync("ActionTime", actionTime, ct).ConfigureAwait(false)
                };
                // Throws NullReferenceException through TransmissionQueue() if the table was never
                // created. The catch below turns that into a failed result too.
                var result = await _dataStore.CreateRecordByReferenceAsync(TransmissionQueue(), parameters, ct).ConfigureAwait(false);
                // Any count other than one is treated as failure. The exception thrown here is
                // caught below and returned, not propagated.
                if (result != 1)
                {
                    throw new DataStoreException("Failed to add a record to the transmission queue");
                }

                // On success the exception slot is null. Every failure path returns a non-null
                // exception.
                return (true, null);
            }
            catch (DataStoreException ex)
            {
                // Logs the DataStoreException and returns it as the failure result without
                // rethrowing.
                _log.Error($"A {nameof(DataStoreException)} exception occurred while persisting a queue reference ({id}): {ex}");
                return (false, ex);
            }
            catch (Exception ex)
            {
                _log.Error($"An unexpected exception occurred while persisting a queue reference ({id}): {ex}");
                return (false, ex);
            }
        }

        /// <summary>
        /// Writes the data unit to a temporary file and hands that file to the secure file store
        /// under the unit's id. The result is reported as a pair in the same way as the other
        /// helpers.
        /// </summary>
        private async Task<(bool, Exception?)> StoreDataUnitAsync(TransmissionDataUnit dataUnit, CancellationToken ct)
        {
            try
            {
                // We are forced to serialize the data unit as we do not have the serialization facilities to use the
                // built-in methods for the polymorphic type.
                var json = JsonConvert.SerializeObject(dataUnit,
                    new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                    });

                // Creates an empty temporary file on disk and returns its path.
                var tempFilePath = Path.GetTempFileName();

                await File.WriteAllTextAsync(tempFilePath, json, ct);
                // The file is stored under the data unit id with a thirty-day duration.
                // RemoveFileFromStoreAsync and RestoreTransmissionDataUnitFromFile use the same id
                // to find it.
                await SecureFileStorePlugin.StoreFileAsync(new SecureFileId(dataUnit.Id.ToString()), tempFilePath, TimeSpan.FromDays(30), ct);

                // Deleted only after the store call succeeds. An exception from the write or the
                // store skips this line.
                File.Delete(tempFilePath);

                return (true, default);
            }
            catch (DataStoreException ex)
            {
                _log.Error($"A {nameof(DataStoreException)} exception occurred while persisting a queue item ({dataUnit.Id}): {ex}");
                return (false, ex);
            }
            catch (Exception ex)
            {
                _log.Error($"An unexpected exception occurred while persisting a queue item ({dataUnit.Id}): {ex}");
                return (false, ex);
            }
        }

        /// <summary>
        /// Deletes the queue row matching the id and reports the outcome as a pair.
        /// </summary>
        private async Task<(bool, Exception?)> RemoveItemFromTableAsync(TransmissionId id, CancellationToken ct)
        {
            try
            {
                // The delete matches on TransmissionId alone. That column is declared unique, so
                // at most one row is expected.
                var result = await _dataStore.DeleteRecordByReferenceAsync(TransmissionQueue(), await CreateParameterAsync("TransmissionId", id, ct), cancellationToken: ct);
                // Zero deleted rows, meaning the id was not queued, counts as failure, as would
                // more than one.
                if (result != 1)
                {
                    throw new DataStoreException("Failed to remove a record from the transmission queue");
                }

                return (true, null);
            }
            catch (DataStoreException ex)
            {
                _log.Error($"A {nameof(DataStoreException)} exception occurred while removing a queue item ({id}): {ex}");
                return (false, ex);
            }
            catch (Exception ex)
            {
                _log.Error($"An unexpected exception occurred while removing a queue item ({id}): {ex}");
                return (false, ex);
            }
        }

        /// <summary>
        /// Removes the data-unit file for the id from the secure file store. Any exception becomes
        /// the failure result.
        /// </summary>
        private async Task<(bool, Exception?)> RemoveFileFromStoreAsync(TransmissionId id, CancellationToken ct)
        {
            try
            {
                // Uses the same id format as StoreDataUnitAsync, the TransmissionId's string form.
                await SecureFileStorePlugin.RemoveFileAsync(new SecureFileId(id.ToString()), ct);
                return (true, default);
            }
            catch (DataStoreException ex)
            {
                _log.Error($"A {nameof(DataStoreException)} exception occurred while removing a data unit ({id}): {ex}");
                return (false, ex);
            }
            catch (Exception ex)
            {
                _log.Error($"An unexpected exception occurred while removing a data unit ({id}): {ex}");
                return (false, ex);
            }
        }

        /// <summary>
        /// Returns the stored action time for a queued id. It throws when no row exists.
        /// </summary>
        private async Task<DateTimeOffset> GetActionTimeByIdAsync(TransmissionId id, CancellationToken ct)
        {
            try
            {
                // Filters on TransmissionId equality. The AND joiner has no effect with a single
                // term.
                var ds = await _dataStore.ReadRecordByReferenceAsync(TransmissionQueue(), new[] { (await CreateParameterAsync("TransmissionId", id, ct), "=")}, "AND", ct);
                // A missing result, no tables, or zero rows all raise the same DataStoreException.
                if (ds is not { Tables.Count: > 0 } || ds.Tables[0].AsEnumerable() is not { } rows || rows.Count() == 0)
                {
                    var msg = $"Failed to retrieve the row for a record we previously inserted: {id}";
                    _log.Error(msg);
                    throw new DataStoreException(msg);
                }

                // The first row is used. ActionTime comes back as text in the data store's date
                // format.
                var actionTime = rows.FirstOrDefault()!.Field<string>("ActionTime");
                // Parsed back with the same data store parser that ReadPersistedQueueAsync uses
                // for that column.
                return await _dataStore.ParseDateTimeDbFormatAsync(actionTime!, ct);
            }
            catch (DataStoreException ex)
            {
                // Both handlers log and rethrow unchanged, so callers see the original exception
                // type.
                _log.Error($"A {nameof(DataStoreException)} exception occurred while retrieving the action time ({id}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error($"An unexpected exception occurred while retrieving the action time ({id}): {ex}");
                throw;
            }
        }

        /// <summary>
        /// Passes an existing DataStoreException through as it is and wraps any other exception as
        /// the inner exception of a new one.
        /// </summary>
        private DataStoreException ExceptionToDataStoreException(Exception ex)
        {
            return ex is DataStoreException ? (DataStoreException)ex : new DataStoreException(ex);
        }

        /// <summary>
        /// Creates a DataStoreException carrying only a message, for failures that have no
        /// underlying exception.
        /// </summary>
        private DataStoreException GetGenericDataStoreException(string msg)
        {
            return new(msg);
        }

        /// <summary>
        /// Read a especially requested transmission in the db
        /// </summary>
        /// <param name="transmissionId"></param>
        /// <param name="clientAppId"></param>
        /// <param name="ct"></param>
        /// <returns>Entry from db of notification to a subscriber</returns>
        /// <exception cref="DataStoreException"></exception>
        private async Task<(TransmissionId transmissionId, ClientAppId clientAppId, TransmissionState? NotifiedState, bool Subscribed)?> GetSubscriberNotificationEntryAsync(TransmissionId transmissionId, ClientAppId clientAppId, CancellationToken ct)
        {
            // An already-cancelled token is rejected before any parameters are built.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                // Both filter parameters use equality, and the terms are joined with AND.
                var transmissionIdParameter = await CreateParameterAsync("TransmissionId", transmissionId, cancellationToken);
                var transmissionIdWhereParam = (transmissionIdParameter, "=");

                var clientAppIdParameter = await CreateParameterAsync("ClientAppId", clientAppId, cancellationToken);
                var clientAppIdWhereParam = (clientAppIdParameter, "=");

                var whereParams = new[]
                {
                    transmissionIdWhereParam,
                    clientAppIdWhereParam
                };

                // Reads matching rows from the subscriber table.
                var ds = await _dataStore.ReadRecordByReferenceAsync(SubscriberNotifications(), whereParams, "AND", cancellationToken);
                // Exactly one matching row is required. Zero rows, or more than one row, both
                // produce null.
                var rows = ds is not { Tables.Count: > 0 } || ds.Tables[0].Rows.Count != 1 || ds.Tables[0].Rows[0] == null
                    ? null : ds.Tables[0].Rows[0];

                // The caller treats null as the absence of an entry, for insert or for
                // TransmissionIdNotFoundException.
                if (rows == null)
                {
                    return default;
                }

                // Stays null when the column is absent or its text does not parse as an integer,
                // for instance a row written only by PersistSubscriberAsync.
                TransmissionState? notifiedState = default;
                // The column check keeps a result without a NotifiedState column from throwing.
                // Subscribed below is read without such a check.
                if (rows.Table!.Columns.Contains("NotifiedState"))
                {
                    // The parsed integer is cast to TransmissionState without a range check.
                    // Example: a stored 2 becomes the enum member with value 2.
                    if (int.TryParse(rows["NotifiedState"].ToString(), out var stateVal))
                    {
                        notifiedState = (TransmissionState)stateVal;
                    }
                }

                // Subscribed is stored as the integer SqliteType.True/False; a value that cannot be parsed yields false.
                var subscribed = int.TryParse(rows["Subscribed"].ToString(), out var subscribedValue) && subscribedValue == (int)SqliteExtensions.SqliteType.True;

                // The returned ids are the ones passed in, not values read back from the row.
                return (transmissionId, clientAppId, notifiedState, subscribed);
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while retrieving notification entry ({transmissionId}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(
                    $"An unexpected exception occurred while retrieving the notification entry ({transmissionId}): {ex}");
                throw;
            }
        }

        /// <summary>
        /// Read a especially requested transmission Status in the db
        /// </summary>
        /// <param name="transmissionId"></param>
        /// <param name="clientAppId"></param>
        /// <param name="ct"></param>
        /// <returns>Entry from db of notification to a subscriber</returns>
        /// <exception cref="DataStoreException"></exception>
        private async Task<(TransmissionId transmissionId, ClientAppId clientAppId, TransmissionState CurrentState, string? message)?>
            GetTransmissionNotificationEntryAsync(TransmissionId transmissionId, ClientAppId clientAppId, CancellationToken ct)
        {
            // Mirrors GetSubscriberNotificationEntryAsync against the status table, but requires a
            // parseable CurrentState.
            ct.ThrowIfCancellationRequested();
            using var cts = LinkToken(ct);
            var cancellationToken = cts.Token;

            try
            {
                var transmissionIdParameter = await CreateParameterAsync("TransmissionId", transmissionId, cancellationToken);
                var transmissionIdWhereParam = (transmissionIdParameter, "=");

                var clientAppIdParameter = await CreateParameterAsync("ClientAppId", clientAppId, cancellationToken);
                var clientAppIdWhereParam = (clientAppIdParameter, "=");

                var whereParams = new[]
                {
                    transmissionIdWhereParam,
                    clientAppIdWhereParam
                };

                // Same equality filter on the id pair, joined with AND.
                var ds = await _dataStore.ReadRecordByReferenceAsync(TransmissionsStatus(), whereParams, "AND", cancellationToken);
                // Null unless exactly one row matches, so duplicate rows read as no entry.
                var rows = ds is not { Tables.Count: > 0 } || ds.Tables[0].Rows.Count != 1 || ds.Tables[0].Rows[0] == null
                    ? null : ds.Tables[0].Rows[0];

                if (rows == null)
                {
                    return default;
                }

                // Unlike NotifiedState, an unparseable CurrentState is an error rather than null.
                // Callers see it as a DataStoreException.
                if (!int.TryParse(rows["CurrentState"].ToString(), out var stateVal))
                {
                    throw new DataStoreException("Failed to get current state");
                }

                //can be null
                var statusMessage = rows["StatusMessage"] as string;

                // A non-string StatusMessage, such as a database null, becomes an empty string.
                // The returned message is therefore never null.
                return (transmissionId, clientAppId, (TransmissionState)stateVal, statusMessage ?? string.Empty);
            }
            catch (DataStoreException ex)
            {
                _log.Error(
                    $"A {nameof(DataStoreException)} exception occurred while retrieving the transmission status entry ({transmissionId}): {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(
                    $"An unexpected exception occurred while retrieving the transmission status entry ({transmissionId}): {ex}");
                throw;
            }
        }

        /// <summary>
        ///     Remove expired entries in db (Meaning likely read or executed and not useful anymore)
        /// </summary>
        /// <param name="expiryDateTime"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task RemoveExpiredEntriesAsync(DateTime expiryDateTime, CancellationToken ct)
        {
            // Status rows are aged by UpdatedTime. The same cutoff applies to both tables.
            var createdTimeParam = await CreateParameterAsync("UpdatedTime", expiryDateTime, ct).ConfigureAwait(false);
            // The less-than-or-equal comparison includes rows exactly at the cutoff. Example: a
            // row updated exactly thirty days before the run is deleted.
            var removedTransmissionCount =
                await _dataStore.DeleteRecordByReferenceAsync(TransmissionsStatus(), createdTimeParam, "<=", cancellationToken: ct)
                    .ConfigureAwait(false);

            _log.Trace(
                $"Removed {removedTransmissionCount} {nameof(TransmissionsStatus)} entries(s) created before or on {expiryDateTime}");

            // Subscriber rows are aged by NotifiedTime. Subscribing, notifying and unsubscribing
            // all refresh that time.
            createdTimeParam = await CreateParameterAsync("NotifiedTime", expiryDateTime, ct).ConfigureAwait(false);
            var removedSubscriberCount =
                await _dataStore.DeleteRecordByReferenceAsync(this.SubscriberNotifications(), createdTimeParam, "<=", cancellationToken: ct)
                    .ConfigureAwait(false);

            _log.Trace(
                $"Removed {removedSubscriberCount} {nameof(SubscriberNotifications)} entries(s) created before or on {expiryDateTime}");
        }

        #endregion Database Utility Methods

        /// <summary>
        /// Periodic cleanup for this manager. Only the status and subscriber tables are pruned;
        /// queue rows and their files are left alone.
        /// </summary>
        protected override async Task PeriodicCleanupAsync(CancellationToken cancellationToken)
        {
            this._log.Trace($"PeriodicCleanupAsync from {nameof(TransmissionDataManager)}.");
            // Combines the base token source with the caller's token, so a stop or the caller can
            // end the wait and the deletes.
            using var cts = _tokenSource.LinkToken(cancellationToken);
            var ct = cts.Token;

            // Blocks until readiness is signaled, so the table references used by the deletes are
            // set.
            await WaitForStartAsync(ct);

            this._log.Trace($"PeriodicCleanupAsync from {nameof(TransmissionDataManager)}.");
            // Uses UTC, matching the DateTime.UtcNow values the persist methods write into
            // UpdatedTime and NotifiedTime.
            var currentDateTime = DateTime.UtcNow;
            var retentionDuration = await GetRetentionDurationAsync();
            // The cutoff is now minus thirty days. Rows at or before it are deleted.
            var expiryDateTime = currentDateTime.Subtract(retentionDuration);

            try
            {
                // The deletion runs on the thread pool with the linked token. The list holds a
                // single task.
                var tasks = new List<Task>
                {
                    Task.Run(() => RemoveExpiredEntriesAsync(expiryDateTime, ct), ct),
                };

                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                // Any deletion failure is logged and swallowed, so one failed run does not stop
                // later ones.
                this._log.Error($"PeriodicCleanupAsync failed").Debug(e);
            }

            return;

            // Retries the readiness wait after each DtpException. Cancellation of the token ends
            // the loop through a different exception.
            async Task WaitForStartAsync(CancellationToken ct)
            {
                // The loop has no delay between attempts. It leaves only when the wait returns
                // normally.
                while (true)
                {
                    try
                    {
                        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

                    }
                    catch (DtpException e)
                    {
                        // Logs the not-ready reason and loops straight back into another wait.
                        this._log.Info($"{nameof(TransmissionDataManager)} not ready for cleanup: {e}");
                        continue;
                    }

                    break;
                }
            }
        }
    }
}
