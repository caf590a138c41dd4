/*
 * Stores and reads alert data for the analytics data manager through `_dataStore`: custom alert
 * requests, alert result rows, the link rows that tie requesting client apps to an alert result
 * row, analysis-id links and one state record per datatype. Many public methods link the caller's
 * token with `LinkToken` and await `_notificationSupport.WaitForStartAsync` before touching the
 * store, so they block until the plugin has started. Alert items and alert parameters are written
 * as JSON strings, and items are rebuilt by deserializing the AlertResults column. Client ids can
 * only be attached to alert result rows that already exist, because each row is found again by
 * AlertId, ItemId and its serialized parameters.
 */
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics.DataManager.Helpers;
using Torritix.TechHub.Common;
using Torritix.TechHub.DataManager;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Torritix.TechHub.Sdk.Metadata;
using Newtonsoft.Json;
using DbDataParameter = System.Data.IDbDataParameter;

namespace Torritix.TechHub.Analytics.DataManager;

public sealed partial class AnalyticsDataManager
{
    /// <inheritdoc/>
    public async Task SaveCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken cancellationToken)
    {
        // The linked source is disposed when the method returns, so its token is only valid for
        // the waits and store calls made here.
        using var cts = LinkToken(cancellationToken);
        var ct = cts.Token;

        await _notificationSupport.WaitForStartAsync(ct);

        _log.Trace($"{nameof(SaveCustomAlertRequestAsync)}: Saving custom alert request {request.RequestId} from client {request.ClientAppId}...");
        // Serializes the whole request as indented JSON on every call, even though it is only
        // logged at trace level.
        _log.Trace($"{nameof(SaveCustomAlertRequestAsync)}: Request received: {JsonConvert.SerializeObject(request, Formatting.Indented)}");

        // The insert's row count is discarded; store failures come back from the helper as
        // `DtpException`.
        await CreateCustomAlertRequestAsync(request, ct);
    }

    /// <inheritdoc/>
    public async Task RemoveCustomAlertRequestAsync(CustomAlertRequestId requestId, CancellationToken cancellationToken)
    {
        using var cts = LinkToken(cancellationToken);
        var ct = cts.Token;

        await _notificationSupport.WaitForStartAsync(ct);

        _log.Trace($"{nameof(RemoveCustomAlertRequestAsync)}: Removing custom alert request with id {requestId}");

        var paramRequestId = await CreateParameterAsync("RequestId", requestId, ct);

        // Deletes every CustomAlerts row whose RequestId matches, so the count can exceed one if
        // ids were stored more than once.
        var deleteCount = await _dataStore.DeleteRecordByReferenceAsync(CustomAlerts(), paramRequestId, cancellationToken: ct);

        // A missing request is an error for the caller: it logs and throws
        // `NoRecordsDeletedException` rather than returning quietly.
        if (deleteCount == 0)
        {
            var message = $"Cannot remove custom alert request with id {requestId} as it doesn't exist in the db";
            _log.Error("Cannot remove client request as it doesn't exist").Debug(message);
            throw new NoRecordsDeletedException(message);
        }

        var sMessage = $"Removed {deleteCount} requests with id {requestId}";

        // One deleted row is the expected case and logs at Info; two or more means duplicate
        // request ids and logs a Warning, but the method still succeeds.
        if (deleteCount != 1)
        {
            _log.Warning(sMessage);
        }
        else
        {
            _log.Info(sMessage);
        }
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<CustomAlertRequestData> RetrieveCustomAlertRequestsAsync(
        ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Never used
        yield break;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<CustomAlertRequestData>> LoadCustomAlertRequestsAsync(CancellationToken cancellationToken)
    {
        // Never used
        return [];
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<(IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataForClientAsync(
         ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // This can un-blocks us after we save some data
        // with a request from a client and we have sent the ack but not saved the data so trying to retrieve it will fail.
        await _notificationSupport.WaitForStartAsync(cancellationToken);

        _log.Trace($"{nameof(RetrieveSavedAlertDataForClientAsync)}: Retrieving datatype {datatypeId} for client {clientAppId}, item {itemId} from {fromTime} to {toTime}");

        using var readLinkedTokenSource = LinkToken(cancellationToken);

        var paramClientAppId = await CreateParameterAsync("ClientAppId", clientAppId, readLinkedTokenSource.Token);
        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, readLinkedTokenSource.Token);
        var paramItemId = await CreateParameterAsync("ItemId", itemId, readLinkedTokenSource.Token);
        var paramFrom = await CreateParameterAsync("From", fromTime, readLinkedTokenSource.Token);
        var paramTo = await CreateParameterAsync("To", toTime, readLinkedTokenSource.Token);

        // All five filters are passed together, and the "AND" argument below means a row must
        // match every one of them.
        DbDataParameter[] filters =
        [
            paramClientAppId,
            paramDatatypeId,
            paramItemId,
            paramFrom,
            paramTo,
        ];

        // Reads from the requesting-clients view rather than the AlertResults table, so only
        // results linked to this ClientAppId are returned.
        using var dataSet = await _dataStore.ReadRecordsByReferenceAsync(AlertRequestingClientsDataView(), filters, [], "AND", readLinkedTokenSource.Token);

        // Only the first table of the data set is read. The data set stays undisposed until the
        // caller finishes enumerating or disposes the iterator.
        foreach (var row in dataSet.Tables[0].Rows.Cast<DataRow>())
        {
            var item = await CreateAlertDatatypeItemAsync(row, readLinkedTokenSource.Token);
            var alertResult = row.GetStringField("AlertResults");
            yield return (item, alertResult);
        }
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<(long DdfId, IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataWithIdsAsync(
         DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // This can un-blocks us after we save some data
        // with a request from a client and we have sent the ack but not saved the data so trying to retrieve it will fail.
        await _notificationSupport.WaitForStartAsync(cancellationToken);

        _log.Trace($"{nameof(RetrieveSavedAlertDataWithIdsAsync)}: Retrieving datatype {datatypeId} for item {itemId} from {from} to {to}");

        using var readLinkedTokenSource = LinkToken(cancellationToken);

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, readLinkedTokenSource.Token);
        var paramItemId = await CreateParameterAsync("ItemId", itemId, readLinkedTokenSource.Token);
        var paramFrom = await CreateParameterAsync("From", from, readLinkedTokenSource.Token);
        var paramTo = await CreateParameterAsync("To", to, readLinkedTokenSource.Token);

        DbDataParameter[] filters =
        [
            paramDatatypeId,
            paramItemId,
            paramFrom,
            paramTo,
        ];

        // Unlike the client query, this reads AlertResults directly, so it returns results for the
        // item whatever client requested them.
        using var dataSet = await _dataStore.ReadRecordsByReferenceAsync(AlertResults(), filters, ct: readLinkedTokenSource.Token);

        foreach (var row in dataSet.Tables[0].Rows.Cast<DataRow>())
        {
            var item = await CreateAlertDatatypeItemAsync(row, readLinkedTokenSource.Token);
            var alertResult = row.GetStringField("AlertResults");
            // The row's Id column is yielded as DdfId so callers can later refer to the exact
            // AlertResults row.
            var ddfId = row.GetIntegerField("Id");
            yield return (ddfId, item, alertResult);
        }
    }

    private async Task SaveAlertDatatypeInternalAsync(DatatypeId datatypeId, IEnumerable<(IAlertDatatypeItem Item, IAlertParameters AlertParameters)> items,
        CancellationToken ct)
    {
        // `Count()` enumerates `items` once here and `AddRecordsAsync` enumerates it again, so a
        // lazy sequence is evaluated twice.
        _log.Trace($"{nameof(SaveAlertDatatypeInternalAsync)}: saving {items.Count()} {datatypeId} Alert datatype item(s)");

        await AddRecordsAsync(datatypeId, items, ct);
    }

    /// <summary>
    /// For each item it finds the AlertResults row written for it, then inserts one
    /// AlertRequestingAppIds row per client id pointing at that row's Id. It therefore has to run
    /// after the rows are added.
    /// </summary>
    private async Task SaveRequestingAlertAppIdsAsync(IEnumerable<(ItemAndAppIds<IAlertDatatypeItem> ItemWithAppIds, IAlertParameters AlertParameters)> items, CancellationToken cancellationToken)
    {
        // Query to find the row we just inserted (for the associated client data)
        foreach (var item in items)
        {
            var paramAlertId = await CreateParameterAsync("AlertId", item.ItemWithAppIds.Item.AlertId, cancellationToken);
            // AlertId is compared with "IS" while ItemId and Parameters use "=", and the three
            // conditions are joined with "AND" in the read below.
            var opAlertId = (paramAlertId, "IS");

            var paramItemId = await CreateParameterAsync("ItemId", item.ItemWithAppIds.Item.ItemId, cancellationToken);
            var opItemId = (paramItemId, "=");

            // The match relies on identical JSON, so the parameters must serialize exactly as they
            // did when `AddRecordsAsync` stored them.
            var paramParameters = await CreateParameterAsync("Parameters", JsonConvert.SerializeObject(item.AlertParameters), cancellationToken);
            var opParameters = (paramParameters, "=");

            (DbDataParameter Parameter, string Operator)[] filter =
            {
                opAlertId,
                opItemId,
                opParameters,
            };

            using var dataSet = await _dataStore.ReadRecordByReferenceAsync(AlertResults(), filter, "AND", cancellationToken);

            var rows = dataSet?.Tables[0].Rows;
            // A null data set, an empty table or a null first row all yield no row. Only the first
            // match is used if several rows share these values.
            var row = rows != null && rows.Count != 0 && rows[0] != null ? rows[0] : null;

            if (row == null)
            {
                // A missing row is logged and skipped, so that item's clients get no link rows
                // while the loop goes on with the remaining items.
                _log.Error($"Failed to retrieve the row for a record we inserted: {item.ItemWithAppIds.Item.ItemId}, {item.ItemWithAppIds.Item.AlertId}");

                continue;
            }

            var rowId = row.GetIntegerField("Id");

            // With three client ids, three link rows are inserted, each carrying the same
            // AlertResultsRowId.
            foreach (var clientAppId in item.ItemWithAppIds.ClientAppIds)
            {
                var paramClient = await CreateParameterAsync("ClientAppId", clientAppId, cancellationToken);
                // The row id is passed as Int64 explicitly rather than left to the default
                // parameter type.
                var paramRow = await CreateParameterAsync("AlertResultsRowId", rowId, DbType.Int64, cancellationToken);

                DbDataParameter[] values =
                [
                    paramClient,
                    paramRow,
                ];

                var count = await _dataStore.CreateRecordByReferenceAsync(AlertRequestingAppIds(), values, cancellationToken);

                // Anything but exactly one inserted row throws `DataStoreException`, which stops
                // processing of the remaining clients and items.
                if (count != 1)
                {
                    throw new DataStoreException("Failed to store client and row!");
                }
            }
        }
    }

    /// <inheritdoc/>
    private async Task<int> AddRecordsAsync(DatatypeId datatypeId, IEnumerable<(IAlertDatatypeItem Item, IAlertParameters AlertParameters)> items, CancellationToken ct)
    {
        // `Select` is lazy, so these create requests are only built when the store enumerates them
        // inside the `try` below.
        var createRequests = items.Select(x =>
        {
            // Timestamps are stored in UTC, so a local time of 10:00 at +02:00 is written as 08:00
            // UTC.
            var paramModifiedTime = DbParameterDescriptor.Create("ModifiedTime", x.Item.Timestamp.ToUniversalTime());
            var paramAlertId = DbParameterDescriptor.Create("AlertId", x.Item.AlertId);
            var paramDatatypeId = DbParameterDescriptor.Create("DatatypeId", datatypeId);
            var paramItemId = DbParameterDescriptor.Create("ItemId", x.Item.ItemId);
            // The whole item goes into AlertResults as JSON, which is what
            // `CreateAlertDatatypeItemAsync` later deserializes back into an `AlertDatatypeItem`.
            var paramAlertResults = DbParameterDescriptor.Create("AlertResults", JsonConvert.SerializeObject(x.Item));
            var paramAlertParameters = DbParameterDescriptor.Create("Parameters", JsonConvert.SerializeObject(x.AlertParameters));

            DbParameterDescriptor[] values = [
                paramModifiedTime,
                paramAlertId,
                paramDatatypeId,
                paramItemId,
                paramAlertResults,
                paramAlertParameters
            ];

            return DbRequestCreateRecord.Create(values);
        });

        try
        {
            // All rows go to the store in one call, and the method returns how many records the
            // store reports as created.
            var createdRecords = await _dataStore.CreateMultipleRecordsByReferenceAsync(AlertResults(), createRequests, ct);

            return createdRecords.Count();
        }
        catch (Exception ex)
        {
            // Any store failure, including one raised while building a request, is logged with its
            // details at debug level and rethrown as `DtpException`.
            _log.Error("Failed to add Analytics Item records").Debug(ex);
            throw new DtpException(ex);
        }
    }

    /// <inheritdoc/>
    private async Task<int> CreateCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken ct)
    {
        // Stops before any parameter is built if the token is already cancelled.
        ct.ThrowIfCancellationRequested();

        var paramClientAppId = await CreateParameterAsync("ClientAppId", request.ClientAppId, ct);
        var paramDatatypeId = await CreateParameterAsync("DatatypeId", request.DatatypeId, ct);
        var paramItemId = await CreateParameterAsync("ItemId", request.ItemId, ct);
        var paramRequestId = await CreateParameterAsync("RequestId", request.RequestId, ct);
        var paramReceived = await CreateParameterAsync("Received", request.Received, ct);
        var paramExpires = await CreateParameterAsync("Expires", request.Expires, ct);
        var paramDuration = await CreateParameterAsync("Duration", request.Duration, ct);
        // Parameters are kept as a JSON string rather than in separate columns.
        var paramParameters = await CreateParameterAsync("Parameters", JsonConvert.SerializeObject(request.Parameters), ct);

        DbDataParameter[] values =
        [
            paramClientAppId,
            paramDatatypeId,
            paramItemId,
            paramRequestId,
            paramReceived,
            paramExpires,
            paramDuration,
            paramParameters,
        ];

        try
        {
            // Returns the store's count of created rows, and turns any failure into a
            // `DtpException` after logging the request id.
            return await _dataStore.CreateRecordByReferenceAsync(CustomAlerts(), values, ct);
        }
        catch (Exception ex)
        {
            _log.Error($"Failed to create a record for request {request.RequestId}").Debug(ex);
            throw new DtpException(ex);
        }
    }

    /// <inheritdoc/>
    public async Task<int> AddCollectionAnalysisIdsAsync(AnalysisId analysisId, IEnumerable<long> rowIds, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var paramAnalysisId = DbParameterDescriptor.Create("AnalysisId", analysisId);

        // Each row id becomes its own create request. All of them share the one AnalysisId
        // descriptor built above.
        var descriptors = rowIds.Select(id =>
        {
            // With analysis A and row ids [7, 9], two link records are created, (A, 7) and (A, 9),
            // and the method returns 2.
            var paramInstrumentationRowId = DbParameterDescriptor.Create("InstrumentationResultsRowId", id, DbType.Int64);

            return DbRequestCreateRecord.Create([paramAnalysisId, paramInstrumentationRowId]);
        });

        var created = await _dataStore.CreateMultipleRecordsByReferenceAsync(AnalysisIdsReference(), descriptors, ct);

        return created.Count();
    }

    /// <inheritdoc />
    private async Task AddConfigurationProfilesAsync(List<ConfigurationProfile> configProfiles, CancellationToken ct)
    {
        // Replaces the `_configurationProfiles` helper on each call. The factory gives int and
        // long values the Int64 type and every other value the String type, so 5 becomes Int64
        // while "5" becomes String.
        _configurationProfiles = new ConfigurationProfileDataManagerHelper(await ConfigurationProfilesTableAsync(ct), configProfiles, (n, v, t) => CreateParameterAsync(n, v, v is int or long ? DbType.Int64 : DbType.String, t));
        await _configurationProfiles.AddProfilesAsync(ct);
    }

    /// <inheritdoc/>
    public async Task UpdateAlertsWithClientAppIdAsync(IEnumerable<ItemAndAppIds<IAlertDatatypeItem>> items, CancellationToken ct)
    {
        // Every item is paired with a fresh default `AlertParameters`, so only rows whose stored
        // Parameters JSON equals that default serialization are found.
        var itemsAndParameters = items.Select(i => (i, (IAlertParameters)new AlertParameters()));

        await SaveRequestingAlertAppIdsAsync(itemsAndParameters, ct);
    }

    /// <inheritdoc/>
    public async Task UpdateAnalysisWithClientAppIdAsync(IEnumerable<ItemAndAppIds<IAnalysisDatatypeItem>> items, CancellationToken ct)
    {
        // Each analysis record gets one Inserted entry for every client belonging to its own item.
        // The sequence is deferred, so it is enumerated when each record is updated.
        Func<ItemAndAppIds<IAnalysisDatatypeItem>, IEnumerable<ClientUpdateRecord>> history = i => i.ClientAppIds.Select(client => new ClientUpdateRecord(client, UpdateStatus.Inserted));

        // The async lambdas start as `Task.WhenAll` enumerates them, so all record updates run
        // concurrently rather than one after another.
        var updates = items.Select(async item =>
        {
            // Picks the AnalysisResults record whose AnalysisId equals this item's AnalysisId.
            var record = await GetRecordForUpdateAsync(AnalysisResults(), analysisResult => analysisResult.AnalysisId == item.Item.AnalysisId, ct);

            await record.UpdateClientUpdatesAsync(history(item), ct);

            return 1;
        });

        // Completes once every update has finished; if any fail, the awaited call throws.
        await Task.WhenAll(updates);
    }

    /// <inheritdoc/>
    public async Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken)
    {
        using var linkedTokenSource = LinkToken(cancellationToken);

        // Wait until this plugin is ready here - DO NOT opt-out with a timeout!!! This must run or nobody starts...
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, cancellationToken);
        (DbDataParameter Parameter, string Operator)[] parms = [(paramDatatypeId, "=")];

        // Reads the Datatypes rows whose DatatypeId equals the given id, to decide whether a state
        // record already exists.
        using var result = await _dataStore.ReadRecordByReferenceAsync(Datatypes(), parms, null, linkedTokenSource.Token);

        var table = result.Tables[0];
        var rows = table.Rows.Count;

        // Exactly one row means a state is already saved, and it is left unchanged even if
        // `datatypeState` differs. No rows means the given state is inserted. Any other count is a
        // data error.
        switch (rows)
        {
            case 1:
                _log.Verbose($"DatatypeId {datatypeId} has default state: {(DatatypeState)table.AsEnumerable().First().GetIntegerField("State")!}");

                break;
            case 0:
                // Saves the name, version and state as a new row only when none exists, so a state
                // saved earlier is never overwritten here.
                await SaveDatatypeStateAsync(datatypeId, name, version, datatypeState, linkedTokenSource.Token);

                _log.Debug($"Datatype {datatypeId} with state {datatypeState} saved");

                break;
            default:
                // Two or more rows for one id break the one-record-per-datatype rule and throw
                // `DataStoreException`.
                throw new DataStoreException($"An unexpected number of rows ({rows}) correspond to datatypeId {datatypeId}");
        }
    }

    /// <inheritdoc/>
    public async Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState, CancellationToken cancellationToken)
    {
        using var linkedTokenSource = LinkToken(cancellationToken);

        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, cancellationToken);
        // The enum is stored as its Int32 value and read back with a cast in
        // `LoadDatatypeStateAsync`.
        var paramDatatypeState = await CreateParameterAsync("State", (int)datatypeState, DbType.Int32, cancellationToken);

        // Only State is in the value list; the DatatypeId parameter is passed separately as the
        // key that picks the row.
        DbDataParameter[] parameters = [paramDatatypeState];

        // No row is inserted when the id is absent, so the update then affects zero rows.
        var nRows = await _dataStore.UpdateRecordByReferenceAsync(Datatypes(), paramDatatypeId, parameters, linkedTokenSource.Token);

        if (nRows > 1)
        {
            _log.Warning($"Updated more than one datatype with id {datatypeId}");
        }

        // True only when exactly one row changed. Zero rows, or several rows (also logged as a
        // warning), return false.
        return nRows == 1;
    }

    /// <inheritdoc/>
    public async Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken cancellationToken)
    {
        using var linkedTokenSource = LinkToken(cancellationToken);

        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        _log.Trace($"{nameof(LoadDatatypeStateAsync)}: Restoring datatype {datatypeId} state ...");

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, cancellationToken);
        (DbDataParameter Parameter, string Operator)[] parms = [(paramDatatypeId, "=")];

        // Same single-condition lookup as in `SaveIfNotFoundDatatypeStateAsync`, but reading the
        // stored state instead of inserting one.
        using var result = await _dataStore.ReadRecordByReferenceAsync(Datatypes(), parms, null, linkedTokenSource.Token);

        var table = result.Tables[0];

        if ((table?.Rows?.Count ?? 0) == 0 || table.Rows[0] == null)
        {
            // PK not found therefore Default DatatypeState, see DatatypeState.cs.
            return default;
        }

        // The stored integer is cast back to `DatatypeState`. If several rows match, the first one
        // wins.
        var state = (DatatypeState)table.Rows[0].GetIntegerField("State")!;

        _log.Trace($"Datatype: {datatypeId}: State: {state}");

        return state;
    }

    /// <summary>
    /// Unlike the other reads, this does not wait for start first, and it signals `DoneAsync` once
    /// all rows have been yielded.
    /// </summary>
    public async IAsyncEnumerable<(IAlertDatatypeItem Item, string AlertResult)> LoadDailyAlertDataAsync(DatatypeId datatypeId, DateTimeOffset fromTime, DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken ct)
    {
        _log.Trace($"{nameof(LoadDailyAlertDataAsync)}: : Retrieving datatype {datatypeId} from {fromTime} to {toTime}");

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, ct);
        var paramFrom = await CreateParameterAsync("From", fromTime, ct);
        var paramTo = await CreateParameterAsync("To", toTime, ct);

        DbDataParameter[] filters =
        [
            paramDatatypeId,
            paramFrom,
            paramTo,
        ];

        // Filters by datatype and the From/To range only, across every item and client.
        using var dataSet = await _dataStore.ReadRecordsByReferenceAsync(AlertResults(), filters, ct: ct);

        foreach (var row in dataSet.Tables[0].Rows.Cast<DataRow>())
        {
            var item = await CreateAlertDatatypeItemAsync(row, ct);
            var alertResult = row.GetStringField("AlertResults");

            yield return (item, alertResult);
        }

        // Runs only when the caller enumerates every row. Breaking out early or disposing the
        // iterator before the end skips the `DoneAsync` signal.
        await _notificationSupport.DoneAsync(ct);
    }

    /// <summary>
    /// Inserts a single Datatypes row holding the id, name, version and the state as Int32. It is
    /// reached from `SaveIfNotFoundDatatypeStateAsync` only when no row exists for the id.
    /// </summary>
    private async Task SaveDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        // Wait until this plugin is ready here - DO NOT opt-out with a timeout!!! This must run or nobody starts...
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        var paramDatatypeId = await CreateParameterAsync("DatatypeId", datatypeId, ct);
        var paramName = await CreateParameterAsync("Name", name, ct);
        var paramVersion = await CreateParameterAsync("Version", version, ct);
        var paramDatatypeState = await CreateParameterAsync("State", (int)datatypeState, DbType.Int32, ct);

        DbDataParameter[] values = [paramDatatypeId, paramName, paramVersion, paramDatatypeState];

        try
        {
            // The created-row count is discarded; success is assumed unless the store throws, and
            // a failure is logged and rethrown as `DtpException`.
            _ = await _dataStore.CreateRecordByReferenceAsync(Datatypes(), values, linkedTokenSource.Token);
        }
        catch (Exception ex)
        {
            _log.Error($"Failed to save state for datatypeId {datatypeId}").Debug(ex);
            throw new DtpException(ex);
        }

        _log.Trace($"Datatype State for {datatypeId} set to {datatypeState}");
    }

    private async Task<AlertDatatypeItem> CreateAlertDatatypeItemAsync(DataRow row, CancellationToken ct)
    {
        // The alert item is kept whole as JSON in the AlertResults column.
        return JsonConvert.DeserializeObject<AlertDatatypeItem>(row.GetStringField("AlertResults")!)!;
    }

    /// <summary>
    /// Converts the row with `MapAnalysisResultToAnalysisClassObj`, and the cast lets that mapper's
    /// result come back as null.
    /// </summary>
    private async Task<AnalysisDatatypeItem?> CreateAnalysisDatatypeItemAsync(DataRow row, CancellationToken ct)
    {
        return (AnalysisDatatypeItem?)MapAnalysisResultToAnalysisClassObj(row);
    }
}
