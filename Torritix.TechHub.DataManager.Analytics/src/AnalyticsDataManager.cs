using System.Data;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Analytics.DataManager.Helpers;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DataManager;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using static Torritix.TechHub.Sdk.Common.ApplicationContracts;

namespace Torritix.TechHub.Analytics.DataManager;

/// <summary>
/// Analytics Data Manager Plugin
/// </summary>
[DtpPublisher]
[PublishedInterface(typeof(IDataManager))]
[DtpPlugin("{7655467a-8988-4e0b-879a-db79ca2d6c4a}",
    Name,
    Description)]
[PluginRequires(Id = PluginInformation.DataManager.DataStorePlugin.Id,
    Version = "3.1.3.8174",
    AllowDynamicResolving = true)]
public sealed partial class AnalyticsDataManager : BaseDataManager, IDataManager
{
    /// <summary>
    /// Plugin name.
    /// </summary>
    private const string Name = "Analytics Data Manager Plugin";
    
    /// <summary>
    /// Id for writing to the log.
    /// </summary>
    private const string LogId = "AnalyDataManager";

    /// <summary>
    /// Plugin Description
    /// </summary>
    private const string Description = "Provides access to analytics data and entity methods";

    // essential component initialization notification data
    private bool _baseInitialized;
    private RegisteredObject? _analysisResults;
    private RegisteredObject? _alertResults;
    private RegisteredObject? _analysisIdsReference;
    private RegisteredObject? _alertIdsReference;
    private RegisteredObject? _analysisRequestingAppIds;
    private RegisteredObject? _alertRequestingAppIds;
    private RegisteredObject? _datatypes;
    private RegisteredObject? _customAlerts;
    private ConfigurationProfileDataManagerHelper? _configurationProfiles;
    private readonly InitializationNotificationSupport _notificationSupport;
    private bool _didLoseDataManagerConnection;

    // datastore plugin only supports one retention duration
    public ValueTask<TimeSpan> GetRetentionDurationAsync() => new (_retentionDuration);
    private readonly TimeSpan _retentionDuration = TimeSpan.FromDays(30);
    private readonly CancellationTokenSource _pluginConditionCancellation = new ();
    
    // this object can be pushed or popped without blocking the calling thread
    private AsyncSpinLock _asyncSpinLock = new AsyncSpinLock();

    // known TechHub client applications
    private readonly List<ClientApplication> _knownApplications = KnownApplications.Concat(new[]
    {
        new ClientApplication(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"), "SampleSubAgent")
    }).ToList();

    // known configuration profiles
    private readonly List<ConfigurationProfile> _knownConfigurationProfiles = new ()
    {
        new ()
        {
            ProfileId = new ProfileId("{087caa3e-1d04-4ac5-ab49-027a314bbfa3}"),
            ProfileName = "DDV_Data_Parity",
            AssociatedClientApplications = new[]{Application("DDVLite") },
            DatatypeIds = Enumerable.Empty<DatatypeId>(),
            State = default
        },
        new ()
        {
            ProfileId = new ProfileId("{75093bec-c81f-43ba-b2d1-885c29552202}"),
            ProfileName = "Generic_Profile",
            AssociatedClientApplications =
                new[]
                {
                    new ClientApplication(
                        new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"),
                        "SampleSubAgent")
                },
            DatatypeIds = Enumerable.Empty<DatatypeId>(),
            State = default
        }
    };

    /// <summary>
    /// Analytics data manager
    /// </summary>
    /// <param name="agent">Client Agent</param>
    public AnalyticsDataManager(IAgent agent)
        : base(LogId,
            SupportFlags.Datatype | SupportFlags.Registration,
            "Analytics")
    {
        // Initialization is signalled only once every one of these conditions is true; each
        // registered object and helper must therefore be assigned before SignalInitialization is
        // attempted, and adding a resource means adding its condition here.
        _notificationSupport = new InitializationNotificationSupport(this,
            _log,
            new Func<bool> []
            {
                () => _baseInitialized,
                () => _analysisResults is not null && _alertResults is not null,
                () => _analysisIdsReference is not null && _alertIdsReference is not null,
                () => _analysisRequestingAppIds is not null && _alertRequestingAppIds is not null,
                () => _datatypes != null,
                () => _configurationProfiles != null,
                () => _customAlerts != null
            });
        
        // wrap and forward our derived class notifications
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);
        base.InitializationStateNotification += (_, e) => OnBaseInitialized(e.CurrentState);

        // This background task only awaits the start state and returns for every outcome, so it
        // has no effect beyond observing WaitForStartAsync.
        Task.Run(async () =>
        {
            // wait for the conditions to be initialized
            await _notificationSupport.WaitForStartAsync(_tokenSource.Token);
            var state = _notificationSupport.CurrentState;

            switch (state)
            {
                // exit if stopped or failure
                case not InitializationState.Initialized:
                    return;
            }
        });
    }

    /// <summary>
    /// Plugin information
    /// </summary>
    /// <returns>Agent Plugin Info</returns>
    public AgentPluginInfo GetAgentPluginInfo()
    {
        return new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = PluginInformation.Analytics.DataManager.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };
    }

    /// <summary>
    /// Start the plugin.
    /// </summary>
    public void OnStartPlugin()
    {
        _log.Trace("OnStartPlugin: Starting...");
        using (new Disposable(() => _log.Trace("OnStartPlugin: Started"), _log))
        {

        }
    }

    /// <summary>
    /// Stop the plugin.
    /// </summary>
    public void OnStopPlugin()
    {
        _log.Trace("OnStopPlugin: Stopping...");
        using (new Disposable(() => _log.Trace("OnStopPlugin: Stopped"), _log))
        {
            // cancel the token source
            _tokenSource?.Cancel();

            _tokenSource?.Dispose();
            _tokenSource = null;
        }
    }

    /// <summary>
    /// Trigger actions after the base is initialized (DataStore is available).
    /// </summary>
    private void OnBaseInitialized(InitializationState state)
    {
        switch (state)
        {
            case InitializationState.Initialized:
                // base initialization succeeded
                break;

            default:
                // don't do anything if the base failed to initialize or was stopped
                return;
        }

        // Only Initialized reaches this line because the switch returns on every other state, so the
        // flag is always set to true here.
        _baseInitialized = state == InitializationState.Initialized;

        try
        {
            // The null-forgiving operator assumes the token source exists; if OnStopPlugin has
            // already disposed and cleared it, this throws and the exception is logged by the
            // catch below, leaving initialization unsignalled.
            var token = _tokenSource!.Token;
            
            // await creation of the tables and initialization of the plugin's IDataManager resources
            CreateAnalyticsTablesAsync(token).Wait(token);
            AddKnownAppsAsync(_knownApplications, token).Wait(token);
            AddConfigurationProfilesAsync(_knownConfigurationProfiles, token).Wait(token);
            
            // Only a datastore that reports plugin condition changes gets the handler; the current
            // condition is processed once first so that state is not missed before subscribing.
            if (_dataStore is IFrameworkPluginConditionNotification notifier)
            {
                // register to receive plugin condition changes
                DataStorePluginConditionChangeHandlerAsync().GetAwaiter().GetResult();
                notifier.PluginConditionChangeHandler += OnDataManagerPluginConditionChange;
            }

            // determine if we can signal initialization
            if (_notificationSupport.InitializationConditionsMet())
            {
                // send the initialization event
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception e)
        {
            // Any failure during setup is logged instead of thrown, so the plugin stays
            // uninitialized and waiters on WaitForStartAsync keep waiting for a signal that is not
            // sent.
            _log.Error("An exception occurred while initializing AnalyticsDataManager")
                .Debug(e);
        }
    }

    /// <summary>
    /// Retrieves a stream of ItemAnalysisDatatype items
    ///
    /// Note: the results will only contain data that the client is allowed to access. Ie the data must have been written by the client.
    /// </summary>
    /// <param name="datatypeId">Datatype Id</param>
    /// <param name="itemId">Item id filter</param>
    /// <param name="from">from time filter (result rows will be >= )</param>
    /// <param name="to">to time filter (result rows will be &lt;= )</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>a stream of <seealso cref="IAnalysisDatatypeItem"/> items</returns>
    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataAsync(
        DatatypeId datatypeId, 
        ItemId itemId, 
        DateTimeOffset from, 
        DateTimeOffset to, 
        CancellationToken cancellationToken)
    {
        return RetrieveSavedAnalysisDataWithIdsAsync(datatypeId, itemId, from, to, cancellationToken)
            .Select(x => x.Item2);
    }

    /// <summary>
    /// Load saved analysis datatype items that satisfy the specified time window and have the specified metadata
    ///
    /// Notes:
    /// - Item Ids will be deduplicated
    /// - the results will only contain data that the client is allowed to access. Ie the data must have been written by the client.
    /// </summary>
    /// <param name="datatypeId">Datatype Id</param>
    /// <param name="itemId">Item Id</param>
    /// <param name="from">from time filter (result rows will be >= )</param>
    /// <param name="to">to time filter (result rows will be &lt;= )</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>a stream of analysis datatype items and their ids</returns>
    public async IAsyncEnumerable<(long, IAnalysisDatatypeItem)> RetrieveSavedAnalysisDataWithIdsAsync(
        DatatypeId datatypeId,
        ItemId itemId,
        DateTimeOffset from,
        DateTimeOffset to,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // helper method checks to see if the underlying datastore was disconnected and reconnects if possible
        _didLoseDataManagerConnection = await this.CheckConnection(_dataStore, _didLoseDataManagerConnection, cancellationToken);
        
        await CheckAssignDatastoreAsync(cancellationToken);

        // The same from and to values are passed both as raw bounds and as ModifiedTime
        // parameters; which of them the filter applies is decided inside Filters.
        var filter = await Filters.CreateFilterForAnalysisTypesAsync(datatypeId,
                itemId,
                from,
                to,
                DataStoreFilter.Parameter("ModifiedTime", from, DbType.DateTimeOffset),
                DataStoreFilter.Parameter("ModifiedTime", to, DbType.DateTimeOffset),
                _dataStore,
                cancellationToken);

        await foreach ((long, IAnalysisDatatypeItem) data in
                       _dataStore.QueryRecordsByReferenceAsync(AnalysisResults(), filter, cancellationToken)
                   .Select(x => (
                                x.GetFieldValue<long>("id"),
                                MapAnalysisResultToAnalysisClassObj(x)))
                   .WithCancellation(cancellationToken))
        {
            yield return data;
        }
    }

    /// <summary>
    /// Load a range of Analysis datatype rows for a given time window.
    /// 
    /// Note: the results will only contain data that the client is allowed to access. Ie the data must have been written by the client.
    /// </summary>
    /// <param name="datatypeId">Datatype Id</param>
    /// <param name="fromTime">Row start time</param>
    /// <param name="toTime">Range end time</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>collection of analysis datatype rows</returns>
    public async IAsyncEnumerable<IAnalysisDatatypeItem> LoadDailyAnalysisDataAsync(
        DatatypeId datatypeId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await CheckAssignDatastoreAsync(cancellationToken);

        // The DateMade parameters use only the calendar date of each bound, so a window from 10:00
        // to 14:00 on one day matches every row made that day.
        var filter = await Filters.CreateFilterForAnalysisDatatypesAsync(
            datatypeId,
            fromTime,
            toTime,
            DbParameterDescriptor.Create("DateMade", fromTime.Date, DbType.Date),
            DbParameterDescriptor.Create("DateMade", toTime.Date, DbType.Date),
            _dataStore,
            cancellationToken);

        await foreach (var data in
                       _dataStore.QueryRecordsByReferenceAsync(AnalysisResults(), filter, cancellationToken)
                           .Select(MapAnalysisResultToAnalysisClassObj)
                           .WithCancellation(cancellationToken))
        {
            yield return data;
        }
    }

    /// <summary>
    /// Save a collection of analysis datatypes
    /// </summary>
    /// <param name="datatypeId">Datatype Id</param>
    /// <param name="itemAndAppIdCollection">Collection of items to save with the associated client app ids</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    public async Task SaveAnalysisDatatypeAsync(
        DatatypeId datatypeId,
        IEnumerable<ItemAndAppIds<IAnalysisDatatypeItem>> itemAndAppIdCollection,
        CancellationToken cancellationToken)
    {
        // check that we have a non-empty list to insert
        if (!itemAndAppIdCollection.Any())
        {
            // An empty collection is logged as an error and returns before waiting for start, so
            // no records and no notification are produced.
            _log.Error("SaveAnalysisDatatypeAsync - empty item collection");
            return;
        }

        // link the cancellation token
        using var cts = LinkToken(cancellationToken);

        var token = cts.Token;
        
        // wait for the plugin to be started
        await _notificationSupport.WaitForStartAsync(token);

        // convert the collection to a list of unique items
        var items = itemAndAppIdCollection
            .Select(x => x.Item)
            .Distinct()
            .ToList();
        
        _log.Trace($"{nameof(SaveAnalysisDatatypeAsync)}: saving {items.Count} {datatypeId} Analysis datatype item(s)");

        // create the parameter to store the datatype in the AnalysisResults table
        var paramDatatypeId = DbParameterDescriptor.Create("DatatypeId", datatypeId);
            
        // Every record carries the same DatatypeId parameter, so one call stores a single
        // datatype.
        var records = items
            .Select(x => new DbRequestCreateRecord([paramDatatypeId, .. Analysis(x)]));

        // add the row to the database table and get back a row identifier
        IEnumerable<long>? rowIds = null;
        try
        {
            rowIds = await _dataStore.CreateMultipleRecordsByReferenceAsync(
                AnalysisResults(),
                records,
                token);
        }
        catch (Exception e)
        {
            _log.Error($"{nameof(SaveAnalysisDatatypeAsync)}: failed to create records for analysis datatype {datatypeId}")
                .Debug(e);
        }

        // CreateMultipleRecordsByReferenceAsync failures are logged and swallowed, so rowIds stays
        // null here and the null-conditional Count yields null, which never equals items.Count;
        // the mismatch branch is taken and no app id rows are written.
        if (rowIds?.Count() != items.Count)
        {
            _log.Warning($"{nameof(SaveAnalysisDatatypeAsync)}: only added {rowIds?.Count()}/{items.Count} to the database!");
        }
        else
        {
            _log.Trace($"{nameof(SaveAnalysisDatatypeAsync)}: added {rowIds?.Count()} analysis-result record(s) to the database!");
            
            // insert the row IDs and app ids into the database
            var preparedRecords = rowIds!.Zip(itemAndAppIdCollection)
                .SelectMany(x => x.Second.ClientAppIds
                    // transforms the app id,row id tuple into a stream of records in the correct format to write to the database
                    .Select(y => new DbRequestCreateRecord(
                        DbParameterDescriptor.Create("ResultsRowId", x.First),
                        DbParameterDescriptor.Create("AppId", y)))
                );

            try
            {
                await _dataStore.CreateMultipleRecordsByReferenceAsync(
                    AnalysisRequestingAppIds(),
                    preparedRecords,
                    token);
            }
            catch (Exception e)
            {
                _log.Error($"{nameof(SaveAnalysisDatatypeAsync)}: failed to store client App Id and row Id!")
                    .Debug(e);
            }
        }

        // trigger an event to notify listeners that we wrote data
        _ = Task.Run(async () =>
        {
            try
            {
                // The event is sent whether or not the records were stored, and it lists the app
                // ids and item ids of the full input collection, duplicates of items included,
                // rather than only what was written.
                await SendEventAsync(datatypeId,
                    itemAndAppIdCollection.SelectMany(x => x.ClientAppIds).Distinct().Select(x => x.Value),
                    itemAndAppIdCollection.Select(x => x.Item.ItemId),
                    token,
                    $"{nameof(SaveAnalysisDatatypeAsync)}");
            }
            catch (Exception e)
            {
                _log.Error($"{nameof(SaveAnalysisDatatypeAsync)}: An exception occurred while writing Analysis notifications")
                    .Debug(e);
            }
        }, token);
    }

    /// <summary>
    /// Gets data by client app id datatypeId item ID and date range.
    /// </summary>
    /// <param name="clientAppId">Client app requesting the data</param>
    /// <param name="datatypeId">Datatype name</param>
    /// <param name="itemId">Datatype item id</param>
    /// <param name="fromTime">Inclusive start date/time</param>
    /// <param name="toTime">Inclusive end date/time</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>availability records</returns>
    public async IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataForClientAsync(
        ClientAppId? clientAppId,
        DatatypeId? datatypeId,
        ItemId? itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // helper method checks to see if the underlying datastore was disconnected and reconnects if possible
        _didLoseDataManagerConnection = await this.CheckConnection(_dataStore, _didLoseDataManagerConnection, cancellationToken);
        
        // the reference will gather requests for all clients if the client app id parameter is null
        clientAppId ??= ClientAppId.AllApps;

        // create a helper object
        var databaseHelper = new Helpers.DatabaseHelper(this);
        
        // create a filter object
        var filter = await Filters.CreateFilterAsync(clientAppId,
            datatypeId,
            itemId,
            fromTime,
            toTime,
            _dataStore,
            cancellationToken);

        // the results joined to the clients they were made for
        var selectQuery = AnalysisRequestingClientsDataView();

        // fetch from the database
        var results = await _dataStore.QueryRecordsByReferenceAsync(selectQuery, filter, cancellationToken).ToListAsync(cancellationToken);
        _log.Trace($"Found {results.Count} results for client app: {clientAppId}");

        // check the client access
        // ensure that the client has permission to see the data first
        foreach (var clientRequest in results)
        {
            // Rows come back from the join before access is checked, so the logged count above is
            // of candidate rows, not of rows returned to the caller.
            var permitted = await CanClientAccessDataAsync(clientRequest.GetFieldValue<long>("ResultsRowId").ToString(),
                clientAppId,
                clientRequest.GetFieldValue<string>("DatatypeId"),
                clientRequest.GetFieldValue<string>("ItemId"),
                clientRequest.GetFieldValue<DateTimeOffset>("ModifiedTime"),
                databaseHelper);

            // skip unpermitted app ids
            if (!permitted)
                continue;

            var schemaId = clientRequest.GetFieldValue<string>("SchemaId");

            // if there's no schema id, read the content as-is
            if (string.IsNullOrWhiteSpace(schemaId))
            {
                // Content without a schema id is taken to be a whole analysis item in JSON; a
                // parse failure is logged and the row skipped rather than ending the stream.
                var content = clientRequest.GetFieldValue<string>("Content");
                JsonAnalysisDatatypeItem? requestResult = null;
                try
                {
                    requestResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonAnalysisDatatypeItem>(content);
                }
                catch (Exception e)
                {
                    _log.Warning($"Failed to deserialize {content} into an analysis datatype item:")
                        .Debug(e);
                }

                if (requestResult is not null)
                {
                    yield return requestResult;
                }

                continue;
            }

            // parse the content as JSON (the content schema does not generate a type for it here)
            var contentItemType = Newtonsoft.Json.Linq.JToken.Parse(clientRequest.GetFieldValue<string>("Content"));

            // serialize the parsed content back as JSON
            var contentJson = contentItemType.ToString(Newtonsoft.Json.Formatting.None);

            // serialize the client request (this will deserialize the dynamic content)
            string responseItemJson = clientRequest.GetFieldValue<string>("ResponseItem")
                .Replace($"\"Content\":\"{clientRequest.GetFieldValue<string>("Content")}\"", $"\"Content\":{contentJson}");
            // Unlike the schema-less branch, a deserialization error here is not caught and ends
            // the enumeration for the caller.
            var responseItem = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonAnalysisDatatypeItem>(responseItemJson);

            if (responseItem is not null)
            {
                yield return responseItem;
            }
        }
    }
    
    /// <summary>
    /// Load dataset related row Ids for a given content type and time window.
    /// </summary>
    /// <param name="datatypeId">Datatype Id</param>
    /// <param name="items">ItemAnalysisDatatype bounding the search</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>a stream of row Ids</returns>
    public async IAsyncEnumerable<long> RetrieveAnalysisDataIdsAsync(DatatypeId datatypeId,
        IEnumerable<IAnalysisDatatypeItem> items,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // helper method checks to see if the underlying datastore was disconnected and reconnects if possible
        _didLoseDataManagerConnection = await this.CheckConnection(_dataStore, _didLoseDataManagerConnection, cancellationToken);
        
        await CheckAssignDatastoreAsync(cancellationToken);

        // create the filter to locate the results
        var filter = await DatatypeFilter.CreateAnalysisDataIdsFilterAsync(datatypeId,
            items,
            _dataStore,
            cancellationToken);

        // return the fitered result rows
        await foreach (var rowId in
                       _dataStore.QueryRecordsByReferenceAsync(AnalysisResults(), filter, cancellationToken)
                           .Select(x => (x.GetFieldValue<long>("id"))).WithCancellation(cancellationToken))
        {
            yield return rowId;
        }
    }

    #region create and maintenance

    /// <summary>
    /// Store Analysis Alerts
    /// </summary>
    /// <param name="datatypeId">Alert Type Id</param>
    /// <param name="items">Alert collection and the alert's parameters </param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>task</returns>
    public async Task SaveAlertDatatypeAsync(DatatypeId datatypeId,
        IEnumerable<(ItemAndAppIds<IAlertDatatypeItem>, IAlertParameters)> items,
        CancellationToken cancellationToken)
    {
        // link the cancellation token
        using var cts = LinkToken(cancellationToken);

        var token = cts.Token;
        
        // wait for the plugin to be started
        await _notificationSupport.WaitForStartAsync(token);

        // Alert items are deduplicated by item and parameter pair before storing, while the app id
        // save below receives the full list including duplicates.
        await SaveAlertDatatypeInternalAsync(datatypeId,
            items.Select(x => (x.Item1.Item, x.Item2)).Distinct(),
            token);

        // App ids are saved only after the alert rows, since they are stored against those alerts.
        await SaveRequestingAlertAppIdsAsync(items, token);
    }

    /// <summary>
    /// Add a row for the specified AlertId and Id collection
    /// </summary>
    /// <param name="alertId">Alert Id</param>
    /// <param name="rowIds">a collection of Datatype/RowIds</param>
    /// <param name="cancellationToken">Async cancellation token</param>
    /// <returns>number of rows affected (should equal the specified number of Ids</returns>
    public async Task<int> AddCollectionAndAnalysisAlertIdsAsync(AlertId alertId, 
        IEnumerable<(string, long)> rowIds, 
        CancellationToken cancellationToken)
    {
        // link the cancellation token
        using var cts = LinkToken(cancellationToken);

        var token = cts.Token;
        
        // wait for the plugin to be started
        await _notificationSupport.WaitForStartAsync(token);

        var rowsAffected = 0;
        var paramAlertId = await CreateParameterAsync("AlertId", alertId, token);
        // The parameter array is reused for each row; it is refilled before each create call, so
        // the store must not hold on to it after the call returns.
        var parameters = new IDbDataParameter[3];

        // for each type/row id tuple
        foreach (var (interfaceName, rowId) in rowIds)
        {
            // Only the two interface names map to a table; any other name throws before anything
            // is written for that entry, and rows written for earlier entries stay in place.
            string tableName = interfaceName switch
            {
                nameof(ICollectionDatatypeItem) =>
                    "InstrumentationResults",
                nameof(IAnalysisDatatypeItem) =>
                    "AnalysisResults",
                _ => throw new ArgumentException($"{interfaceName} is not a valid Datatype Item interface name")
            };

            parameters[0] = paramAlertId;
            parameters[1] = await CreateParameterAsync("TableName", tableName, token);
            parameters[2] = await CreateParameterAsync("ResultsRowId", rowId, DbType.Int64, token);
 
            try
            {
                // create into the appropriate table
                rowsAffected += await _dataStore.CreateRecordByReferenceAsync(AlertIdsReference(),
                    parameters,
                    token);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to create a record for row id {rowId} in {AlertIdsReference()}")
                    .Debug(e);
                // A failed insert is logged and rethrown wrapped, so later ids are not attempted
                // and the count of rows already added is lost to the caller.
                throw new DtpException(e);
            }
        }
        
        // The sum counts rows reported by the store, so it equals the number of ids only when
        // every insert affected exactly one row.
        return rowsAffected;
    }
    #endregion
}
