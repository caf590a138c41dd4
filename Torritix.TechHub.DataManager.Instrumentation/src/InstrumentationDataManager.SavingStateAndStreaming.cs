/*
 * Handles the saving and streaming side of the instrumentation data manager. It stores collection
 * results as per-client reference rows, saves collection requests, saves and updates datatype
 * states, reads configuration-profile and SMI data, keeps in-process streaming subscriptions and
 * runs periodic cleanup. Many public members first link the caller's token, await
 * _notificationSupport.WaitForStartAsync, then build parameters with CreateParameterAsync for a
 * table object. Saving collection data goes through four steps in order: filter out already-stored
 * items, write reference rows, push to output, then notify the observers registered through
 * SubscribeToDatatypeAsync. Two dictionaries shared by subscribe, unsubscribe and notification
 * hold the streaming state.
 */
namespace Torritix.TechHub.DataManager
{
    using System.Data;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.TechHub.Analytics;
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Sdk.Common;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
    using Torritix.TechHub.Sdk.Common.Utilities;
    using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
    using Torritix.TechHub.Sdk.Metadata;
    using Torritix.TechHub.Configuration;
    using Torritix.TechHub.Instrumentation.Interfaces;
    using Torritix.TechHub.Sdk.Exceptions;
    using Torritix.TechHub.Instrumentation;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
    using Torritix.TechHub.Sdk.Common.Utilities.Logging;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces;
    using Torritix.TechHub.Sdk.Exceptions.DataManager;
    using Newtonsoft.Json;
    using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
    using Torritix.TechHub.Common.Utilities;

    /// <summary>
    /// Instrumentation suite data manager
    /// </summary>
    public sealed partial class InstrumentationDataManager : BaseDataManager,
        IDataManager
    {
        /// <summary>
        /// Returns a collection of 0 or greater <see cref="ICollectionDatatypeItem"/>s for the specified
        /// datatypeId and itemId.
        /// </summary>
        /// <param name="datatypeId">datatypeId to retrieve</param>
        /// <param name="itemId">Optionally limit responses to the specified itemId. </param>
        /// <param name="from">Start time of range to query</param>
        /// <param name="to">End time of range to query</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="DtpCancelledException">When cancellationToken has signaled cancellation prior to completion</exception>
        public IAsyncEnumerable<ICollectionDatatypeItem> RetrievePeriodicCollectionDataAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken)
        {
            // Ignore Once Collection needing to be collection of collection 
            return RetrieveSavedCollectionDataWithIdsAsync(datatypeId, itemId, from, to, cancellationToken)
                .Where(o => o.Item2.Interval > TimeSpan.Zero).Select(o => o.Item2);
        }
        /// <summary>
        /// Saves a batch of collection items for one datatype and fans it out. Only items not
        /// already stored get reference rows, but the output push and the streaming observers both
        /// receive the whole batch as passed in.
        /// </summary>
        public async Task SaveCollectionDatatypeAsync(DatatypeId datatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> itemAndAppIdCollection, CollectionReason reason, CancellationToken cancellationToken)
        {
            // An empty batch is logged as an error and the method returns at once, so nothing is
            // stored, output or streamed.
            if (!itemAndAppIdCollection.Any())
            {
                _log.Error("SaveCollectionDatatypeAsync - empty item collection");
                return;
            }
            // The batch is enumerated here and again by Any, the filter, the output push and
            // streaming, so a lazily built sequence is recomputed each time.
            _log.Trace($"{nameof(SaveCollectionDatatypeAsync)}: Saving {itemAndAppIdCollection.Count()} {datatypeId} Collection datatype item(s).");
            // The linked source is disposed by using when the method ends, so ct is only valid for
            // the calls made inside this method.
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            // Waits until the manager reports it has started, so no table is touched before
            // start-up has finished.
            await _notificationSupport.WaitForStartAsync(ct);

            // Items whose ids are already stored are dropped here. The remaining items are the
            // only ones passed to the reference-table write below.
            var itemAndClientCollection = await FilterOutItemIdsThatAreAlreadyStoredAsync(datatypeId, itemAndAppIdCollection, ct);

            // Store whatever is left
            await UpdateCollectionWithClientAppIdAsync(itemAndClientCollection, ct);

            // Push passthrough
            MakeCollectionDatatypeDataAvailableViaSetOutput(datatypeId, itemAndAppIdCollection, ct);

            // Notify streaming clients
            PrivateStreaming(datatypeId, itemAndAppIdCollection, ct);
        }
        /// <summary>
        /// Same per-client reference write as UpdateCollectionWithClientAppIdAsync, but it takes
        /// bare (long id, client app ids) pairs instead of ItemAndAppIds items.
        /// </summary>
        public async Task UpdateCollectionWithClientAppIdAsync2(IEnumerable<(long, IEnumerable<ClientAppId>)> items, CancellationToken cancellationToken)
        {
            // Links through _tokenSource rather than the LinkToken helper used by the public save
            // methods, and does not wait for start-up itself.
            using var cts = _tokenSource.LinkToken(cancellationToken);
            var ct = cts.Token;
            foreach (var (id, clientAppIds) in items)
            {
                // Create Reference records
                foreach (var clientAppId in clientAppIds)
                {
                    // One reference row is written per client app id. For example, an id paired
                    // with three client app ids gives three inserts.
                    var clientId = await CreateParameterAsync("ClientAppId", clientAppId, ct);
                    // Passes the same DateTime.MinValue filler for DatatypeId as the other
                    // overload does.
                    var localDatatypeId = await CreateParameterAsync("DatatypeId", DateTime.MinValue, ct);
                    var localresultId = await CreateParameterAsync("ResultId", id, ct);
                    // Holds the three insert parameters: client app id, datatype filler and result
                    // id.
                    var populatedParams = new IDbDataParameter[]{ clientId, localDatatypeId, localresultId,};
                    // Each insert is guarded on its own, so a failing client app id is logged and
                    // the loop goes on with the rest.
                    try
                    {
                        await InstrumentationReferenceTable.CreateRecordAsync(populatedParams, ct);
                    }
                    catch (Exception e)
                    {
                        // The error is only logged and not rethrown, so callers cannot tell from
                        // the returned task that some rows were not stored.
                        _log.Error($@"UpdateCollectionWithClientAppIdAsync failed to store entry to requested client app id {clientAppId} with result Id (DateTime key) {id}: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Writes one reference row per (item, client app id) pair, linking a stored result id to
        /// each client app that should see it.
        /// </summary>
        public async Task UpdateCollectionWithClientAppIdAsync(IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CancellationToken cancellationToken)
        {
            // Linked token from _tokenSource. This method does not wait for start-up, and
            // SaveCollectionDatatypeAsync has already done so before calling it.
            using var cts = _tokenSource.LinkToken(cancellationToken);
            var ct = cts.Token;
            // Two items with two client app ids each produce four CreateRecordAsync calls, made
            // one after another.
            foreach (var idItem in items)
            {
                // Create Reference records
                foreach (var clientAppId in idItem.ClientAppIds)
                {
                    // CreateParameterAsync calls sit outside the try, so an exception from
                    // building a parameter ends the whole method.
                    var clientId = await CreateParameterAsync("ClientAppId", clientAppId, ct);

                    //If the referenced column doesnt let Nulls during INSERT - then pass in a lowest possible value.
                    var localDatatypeId = await CreateParameterAsync("DatatypeId", DateTime.MinValue, ct);
                    // The item's own Id becomes the ResultId that the reference row points at.
                    var localresultId = await CreateParameterAsync("ResultId", idItem.Item.Id, ct);
                    var populatedParams = new IDbDataParameter[]{ clientId, localDatatypeId, localresultId,};
                    // Only the insert is caught. Any exception from it, cancellation included, is
                    // logged and the next pair is tried.
                    try
                    {
                        await InstrumentationReferenceTable.CreateRecordAsync(populatedParams, ct);
                    }
                    catch (Exception e)
                    {
                        // Logs the client app id and item id, so a failed reference can be traced
                        // to its pair.
                        _log.Error($@"UpdateCollectionWithClientAppIdAsync - Unable to create a record for clientAppId {clientAppId} with id {idItem.Item.Id}: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Save a request from widget for a collection with an interval and items
        /// </summary>
        /// <param name="request">The request received from client</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="DtpCancelledException">When cancellationToken has signaled cancellation prior to completion</exception>
        public async Task SaveCollectionRequestAsync(CollectionRequestData request, CancellationToken cancellationToken)
        {
            // Linked token, disposed when the method returns.
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            // Start-up must be complete before the request row is written.
            await _notificationSupport.WaitForStartAsync(ct);
            _log.Trace($"{nameof(SaveCollectionRequestAsync)}: Saving collection request {request.RequestId} from client {request.ClientAppId}...");
            // At trace level the whole request is serialized to indented JSON, which costs a full
            // serialization on every call when that level is enabled.
            _log.Trace($"{nameof(SaveCollectionRequestAsync)}: Request received: {JsonConvert.SerializeObject(request, Formatting.Indented)}");
            // The row count returned by the insert is discarded. A failed insert surfaces here as
            // a DtpException.
            await CreateCollectionRequestAsync(request, ct);
        }
        /// <summary>
        /// Inserts one datatype row (id, name, version, state). Callers are expected to have
        /// checked that no row exists yet, as SaveIfNotFoundDatatypeStateAsync does.
        /// </summary>
        private async Task SaveDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken ct)
        {
            // Callers have already waited for start-up, so this second wait covers any other
            // caller of this private method.
            await _notificationSupport.WaitForStartAsync(ct);

            var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, ct);
            var paramName = await CreateParameterAsync("Name", name, ct);
            var paramVersion = await CreateParameterAsync("Version", version, ct);
            // The enum is stored as its Int32 value, and it is read back with GetIntegerField and
            // a cast.
            var paramState = await CreateParameterAsync("State", (int)datatypeState, DbType.Int32, ct);
            var paramsArray = new IDbDataParameter[] { paramDatatypeId, paramName, paramVersion, paramState };

            // Unlike the reference-row writes, a failure here is wrapped in DtpException and
            // rethrown to the caller.
            try
            {
                await _datatypes.CreateRecordAsync(paramsArray, ct);
            }
            catch (Exception exception)
            {
                _log.Error($"Failed to save state for datatypeId {datatypeId}").Debug(exception);
                throw new DtpException(exception);
            }
            // Reached only after a successful insert.
            _log.Trace($"Datatype State for {datatypeId} set to {datatypeState}");
        }
        /// <summary>
        /// Records a datatype's state only on its first sighting. An existing row keeps its stored
        /// state even if datatypeState differs. For example, saving Enabled and then Disabled
        /// leaves Enabled.
        /// </summary>
        public async Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken)
        {
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);

            var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, ct);
            // An equality filter on DatatypeId is the only condition of the read.
            var paramsArray = new[] { (paramDatatypeId, "=") };
            // The result set is disposed by using at the end of the method.
            using var resultsSet = await _datatypes.ReadRecordAsync(paramsArray, null, ct);

            // Exactly one row should correspond
            var datatypesTable = resultsSet.Tables[0];
            // The row count selects the branch: 1 means known, 0 means new, and anything else is
            // treated as a data-store inconsistency.
            var rowCount = datatypesTable.Rows.Count;
            switch (rowCount)
            {
                case 1:             // Found
                    {
                        var datatypeRow = datatypesTable.AsEnumerable().First();
                        // The stored state is only read and logged here. It is not compared with
                        // or replaced by datatypeState.
                        var currentDefaultState = (DatatypeState)datatypeRow.GetIntegerField("State");

                        _log.Verbose($"DatatypeId {datatypeId} has default state: {currentDefaultState}");
                        break;
                    }
                case 0:             // Not found
                    {
                        // First time this datatype id has been referenced, save it.
                        await SaveDatatypeStateAsync(datatypeId, name, version, datatypeState, ct);
                        // Logged only after SaveDatatypeStateAsync returns without throwing.
                        _log.Debug ($"Datatype {datatypeId} with state {datatypeState} saved");
                        break;
                    }
                default:            // Something's wrong
                    // Two or more rows for one id throw DataStoreException instead of picking one
                    // of them.
                    throw new DataStoreException($"An unexpected number of rows ({rowCount}) correspond to datatypeId {datatypeId}");
            }
        }
        /// <summary>
        /// Sets the State column for a datatype id and returns true only when exactly one row
        /// changed.
        /// </summary>
        public async Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState,
            CancellationToken cancellationToken)
        {
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);
            var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, ct);
            var paramState = await CreateParameterAsync("State", (int)datatypeState, DbType.Int32, ct);
            var paramsArray = new[] { paramState };
            // UpdateRecordAsync returns the number of affected rows, with the id parameter as the
            // key and only State in the set list.
            int updatedRows = await _datatypes.UpdateRecordAsync(paramDatatypeId, paramsArray, ct);

            // Duplicate rows are all updated, but the call only warns.
            if (updatedRows > 1)
            {
                _log.Warning($"Updated more than one datatype with id {datatypeId}");
            }
            // 0 rows (unknown id) and more than 1 row both return false. For example, 2 updated
            // rows give a warning and false.
            return (updatedRows == 1);
        }
        /// <summary>
        /// The profile calls below share one pattern: link the token, wait for start-up, then
        /// delegate to _configurationProfiles.
        /// </summary>
        public async Task<ProfileState> GetProfileStateAsync(ProfileId profileId, CancellationToken cancellationToken)
        {
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);
            return await _configurationProfiles.GetProfileStateAsync(profileId, ct);
        }
        public async Task<bool> UpdateConfigurationProfileStateAsync(ProfileId configurationProfileId, ProfileState profileState, CancellationToken cancellationToken)
        {
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);
            return await _configurationProfiles.UpdateConfigurationProfileStateAsync(configurationProfileId, profileState, ct);
        }
        public async Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken cancellationToken)
        {
            using var cts = LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);
            return await _configurationProfiles.LoadConfigurationProfilesAsync(ct);
        }
        /// <summary>
        /// Never throws. Any failure, including a malformed version string or cancellation, is
        /// logged and SmiAction.None is returned.
        /// </summary>
        public async ValueTask<SmiAction> GetSmiActionAsync(string modelName, string biosVersion, CancellationToken cancellationToken)
        {
            var result = SmiAction.None;
            try
            {
                using (var cts = LinkToken(cancellationToken))
                {
                    var ct = cts.Token;
                    await _notificationSupport.WaitForStartAsync(ct);
                    // Version.Parse needs at least major.minor. "5" throws, while "1.07" parses
                    // with minor 7 and so equals "1.7".
                    var version = Version.Parse(biosVersion);
                    // Delegates to the overload that takes a parsed Version.
                    result = await GetSmiActionAsync(modelName, version, ct);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error retrieving the SMI action for {modelName}: {ex}").Debug(ex);

            }
            finally
            {
                // Runs on success and on failure alike, so a failure is also traced as "no"
                // restriction with None.
                _log.Trace($"Model {modelName} has {(result == SmiAction.None ? "no" : "an")} SMI restriction ({result})");
            }
            return result;
        }
        /// <summary>
        /// [EnumeratorCancellation] combines a token passed to GetAsyncEnumerator with
        /// cancellationToken.
        /// </summary>
        public async IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataForClientAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The whole result is awaited before the first item is yielded, so consumers receive
            // nothing until the query completes.
            var data = await RetrieveSavedCollectionData(clientAppId, datatypeId, itemId, from, to, cancellationToken);
            foreach (var d in data)
            {
                yield return d;
            }
        }
        #region Streaming 
        /// <summary>
        /// Registers an observer for one datatype and returns a fresh id that identifies this
        /// registration for UnsubscribeFromDatatypeAsync.
        /// </summary>
        public ValueTask<DatatypeSubscriptionId> SubscribeToDatatypeAsync(DatatypeId datatypeId, IObserver<(DatatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>>)> observer, CancellationToken cancellationToken)
        {
            // TryAdd leaves an existing list alone, so later subscribers to the same datatype join
            // the first list.
            _privateStreaming.TryAdd(datatypeId, new List<IObserver<(DatatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>>)>>());
            _privateStreaming[datatypeId].Add(observer);
            var subId = DatatypeSubscriptionId.New();
            // Maps the subscription id back to its datatype and observer, which is all unsubscribe
            // needs to find the right list.
            _privateStreamingSubscriptions.Add(subId, (datatypeId, observer));
            return ValueTask.FromResult(subId);
        }
        /// <summary>
        /// An id that is unknown or already removed throws InvalidOperationException, so
        /// unsubscribing twice with one id fails the second time.
        /// </summary>
        public Task UnsubscribeFromDatatypeAsync(DatatypeSubscriptionId subscriptionId, CancellationToken ct)
        {
            if (!_privateStreamingSubscriptions.TryGetValue(subscriptionId, out var subscription))
            {
                throw new InvalidOperationException($"No subscription found for {subscriptionId}");
            }
            var (dtId, observer) = subscription;
            // List.Remove drops only the first matching observer. An observer subscribed twice
            // stays in the list until both ids are removed. The list itself stays in the
            // dictionary even when it becomes empty.
            _privateStreaming[dtId].Remove(observer);
            _privateStreamingSubscriptions.Remove(subscriptionId);
            return Task.CompletedTask;
        }
        #endregion


        /// <inheritdoc />
        protected override async Task PeriodicCleanupAsync(CancellationToken cancellationToken)
        {
            // Cleanup uses _tokenSource linking like the reference-row writers.
            using var cts = _tokenSource.LinkToken(cancellationToken);
            var ct = cts.Token;
            await _notificationSupport.WaitForStartAsync(ct);
            _log.Trace($"PeriodicCleanupAsync from InstrumentationDataManager.");
            // Cutoff is now minus the retention window. With a 7-day window, cleanup at time T
            // deletes requests and results at or before T minus 7 days.
            var expiryDateTime = DateTimeOffset.UtcNow.Subtract(_retentionDuration);
            try
            {
                // Both deletions run in parallel on the thread pool, and WhenAll waits for both to
                // finish.
                await Task.WhenAll(new List<Task>
                {
                    Task.Run(() => RemoveExpiredRequestsAsync(expiryDateTime, ct), ct),
                    Task.Run(()=>RemoveOldResultsAsync(expiryDateTime, ct), ct)
                });
            }
            catch (Exception e)
            {
                // A failure in either deletion is logged and swallowed, so the periodic caller
                // keeps running.
                _log.Error($"{nameof(PeriodicCleanupAsync)} failed").Debug(e);
            }
        }

        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <summary>
        /// Unlike most members here it does not call WaitForStartAsync first.
        /// </summary>
        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            return await _notificationSupport.GetCurrentInitializationStateAsync();
        }

        private async Task RemoveExpiredRequestsAsync(DateTimeOffset expiryDateTime, CancellationToken ct)
        {

            // The cutoff is compared against the Expires column of stored requests.
            var paramExpires = await CreateParameterAsync("Expires", expiryDateTime, ct);
            // Deletes every schedule request whose Expires value is at or before the cutoff, and
            // returns the deleted count.
            var count = await _scheduleRequests.DeleteRecordAsync(paramExpires, "<=", null, null, null, ct);
            _log.Debug($"Removed {count} request(s) created before or on {expiryDateTime}");
        }
                                              
        private async Task RemoveOldResultsAsync(DateTimeOffset expiryDateTime, CancellationToken ct)
        {

            // Results keep Timestamp in the Unix form from ToUnix, so the cutoff is converted the
            // same way before the comparison.
            var paramTimestamp = await CreateParameterAsync("Timestamp", expiryDateTime.ToUnix(), ct);
            var count = await _instrumentationResults.DeleteRecordAsync(paramTimestamp, "<=", null, null, null, ct);
            // Logs only when something was removed, unlike request cleanup, which logs every
            // count.
            if (count > 0)
            {
                _log.Debug($"Removed {count} result(s) created before or on {expiryDateTime}");
            }
        }
        /// <summary>
        /// Inserts one schedule-request row built from the eight request fields and returns the
        /// value from CreateRecordAsync.
        /// </summary>
        private async Task<int> CreateCollectionRequestAsync(CollectionRequestData request, CancellationToken ct)
        {
            var paramClientAppId = await CreateParameterAsync("ClientAppId", request.ClientAppId, ct);
            var paramDatatypeId = await CreateParameterAsync("DatatypeId", request.DatatypeId, ct);
            var paramItemId = await CreateParameterAsync("ItemId", request.ItemId, ct);
            var paramRequestId = await CreateParameterAsync("RequestId", request.RequestId, ct);
            var paramReceived = await CreateParameterAsync("Received", request.Received, ct);
            var paramExpires = await CreateParameterAsync("Expires", request.Expires, ct);
            var paramInterval = await CreateParameterAsync("Interval", request.Interval, ct);
            var paramDuration = await CreateParameterAsync("Duration", request.Duration, ct);
            // Must list the same eight parameters the schedule-request table expects. Adding a
            // request field means adding both a parameter and an entry here.
            var paramsArray = new IDbDataParameter[] { paramClientAppId, paramDatatypeId, paramItemId, paramRequestId, paramReceived, paramExpires, paramInterval, paramDuration };
            try
            {
                return await _scheduleRequests.CreateRecordAsync(paramsArray, ct);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to create a record for request {request.RequestId}").Debug(e);
                // Failures are logged with the request id, then rethrown wrapped in DtpException
                // to SaveCollectionRequestAsync.
                throw new DtpException(e);
            }
        }
    }
}
