using System.Data;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.TechHub.Analytics.DataManager.Helpers;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.DataManager;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Analytics.DataManager;

/// <summary>The analytics tables' column names, one set for both fragments.</summary>
internal static class AnalyticsColumns
{
    public const string Id = "Id";
    public const string DatatypeId = "DatatypeId";
    public const string AnalysisId = "AnalysisId";
    public const string ItemId = "ItemId";
    public const string AppId = "AppId";
    public const string ModifiedTime = "ModifiedTime";
    public const string DateMade = "DateMade";
    public const string SchemaId = "SchemaId";
    public const string Content = "Content";
}

/// <summary>An analysis result read back from the Content column, where it is kept as JSON.</summary>
public sealed class JsonAnalysisDatatypeItem : AnalysisDatatypeItem
{
}

public sealed partial class AnalyticsDataManager : IInitializationNotificationSupport
{
    private static readonly VersionInfo TablesVersion = new(0, 0, 0, 1);

    /// <summary>The sub-agent's key, beside the other data managers' (the base's default reads the agent's product key from the Windows registry).</summary>
    protected override string SubAgentKey => @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\DTP.Analytics.SubAgent";

    /// <inheritdoc />
    public new event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    /// <inheritdoc />
    public new ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

    private RegisteredObject AnalysisResults() => _analysisResults ?? throw new NullReferenceException(nameof(_analysisResults));
    private RegisteredObject AlertResults() => _alertResults ?? throw new NullReferenceException(nameof(_alertResults));
    private RegisteredObject AnalysisIdsReference() => _analysisIdsReference ?? throw new NullReferenceException(nameof(_analysisIdsReference));
    private RegisteredObject AlertIdsReference() => _alertIdsReference ?? throw new NullReferenceException(nameof(_alertIdsReference));
    private RegisteredObject AnalysisRequestingAppIds() => _analysisRequestingAppIds ?? throw new NullReferenceException(nameof(_analysisRequestingAppIds));
    private RegisteredObject AlertRequestingAppIds() => _alertRequestingAppIds ?? throw new NullReferenceException(nameof(_alertRequestingAppIds));
    private RegisteredObject Datatypes() => _datatypes ?? throw new NullReferenceException(nameof(_datatypes));
    private RegisteredObject CustomAlerts() => _customAlerts ?? throw new NullReferenceException(nameof(_customAlerts));

    /// <summary>The analysis results joined to the clients they were made for.</summary>
    private AnalyticsView AnalysisRequestingClientsDataView() => new(AnalysisRequestingAppIds(), AnalysisResults(), "ResultsRowId", AnalyticsColumns.Id);

    /// <summary>The alert results joined to the clients they were made for.</summary>
    private AnalyticsView AlertRequestingClientsDataView() => new(AlertRequestingAppIds(), AlertResults(), "AlertResultsRowId", AnalyticsColumns.Id);

    private async Task CreateAnalyticsTablesAsync(CancellationToken ct)
    {
        Task<RegisteredObject> Create(string name, params ColumnInfo[] columns)
            => _dataStore.CreateTableReferenceAsync(name, TablesVersion, columns, CreationDisposition.RecreateIfNecessary, ct);

        _analysisResults = await Create("AnalysisResults",
            new(AnalyticsColumns.Id, typeof(long), ColumnConstraint.PrimaryKey),
            new(AnalyticsColumns.DatatypeId, typeof(Guid), ColumnConstraint.NotNull),
            new(AnalyticsColumns.AnalysisId, typeof(Guid), ColumnConstraint.None),
            new(AnalyticsColumns.ItemId, typeof(string), ColumnConstraint.None),
            new(AnalyticsColumns.ModifiedTime, typeof(DateTimeOffset), ColumnConstraint.NotNull),
            new(AnalyticsColumns.DateMade, typeof(string), ColumnConstraint.NotNull),
            new(AnalyticsColumns.SchemaId, typeof(string), ColumnConstraint.None),
            new(AnalyticsColumns.Content, typeof(string), ColumnConstraint.None),
            new("ResponseItem", typeof(string), ColumnConstraint.None));
        _analysisRequestingAppIds = await Create("AnalysisRequestingAppIds",
            new("ResultsRowId", typeof(long), ColumnConstraint.NotNull),
            new(AnalyticsColumns.AppId, typeof(Guid), ColumnConstraint.NotNull));
        _analysisIdsReference = await Create("AnalysisIdsReference",
            new(AnalyticsColumns.AnalysisId, typeof(Guid), ColumnConstraint.NotNull),
            new("InstrumentationResultsRowId", typeof(long), ColumnConstraint.NotNull));
        _alertResults = await Create("AlertResults",
            new(AnalyticsColumns.Id, typeof(long), ColumnConstraint.PrimaryKey),
            new("AlertId", typeof(Guid), ColumnConstraint.None),
            new(AnalyticsColumns.DatatypeId, typeof(Guid), ColumnConstraint.NotNull),
            new(AnalyticsColumns.ItemId, typeof(string), ColumnConstraint.None),
            new(AnalyticsColumns.ModifiedTime, typeof(DateTimeOffset), ColumnConstraint.None),
            new("AlertResults", typeof(string), ColumnConstraint.None),
            new("Parameters", typeof(string), ColumnConstraint.None));
        _alertRequestingAppIds = await Create("AlertRequestingAppIds",
            new("ClientAppId", typeof(Guid), ColumnConstraint.NotNull),
            new("AlertResultsRowId", typeof(long), ColumnConstraint.NotNull));
        _alertIdsReference = await Create("AlertIdsReference",
            new("AlertId", typeof(Guid), ColumnConstraint.NotNull),
            new("TableName", typeof(string), ColumnConstraint.NotNull),
            new("ResultsRowId", typeof(long), ColumnConstraint.NotNull));
        _datatypes = await Create("AnalyticsDatatypes",
            new(AnalyticsColumns.DatatypeId, typeof(Guid), ColumnConstraint.PrimaryKey),
            new("Name", typeof(string), ColumnConstraint.None),
            new("Version", typeof(string), ColumnConstraint.None),
            new("State", typeof(int), ColumnConstraint.NotNull));
        _customAlerts = await Create("CustomAlerts",
            new("ClientAppId", typeof(Guid), ColumnConstraint.NotNull),
            new(AnalyticsColumns.DatatypeId, typeof(Guid), ColumnConstraint.NotNull),
            new(AnalyticsColumns.ItemId, typeof(string), ColumnConstraint.None),
            new("RequestId", typeof(Guid), ColumnConstraint.PrimaryKey),
            new("Received", typeof(DateTimeOffset), ColumnConstraint.None),
            new("Expires", typeof(DateTimeOffset), ColumnConstraint.None),
            new("Duration", typeof(TimeSpan), ColumnConstraint.None),
            new("Parameters", typeof(string), ColumnConstraint.None));
    }

    /// <summary>The profiles' states, in a table of the data store's own (the profile helper reads and writes it directly).</summary>
    private async Task<IDataTable> ConfigurationProfilesTableAsync(CancellationToken ct)
        => await ((_dataStore as IDataStoreProvider)?.DataStore ?? throw new InvalidOperationException("The data store provides no IDataStore"))
            .CreateTableAsync("AnalyticsConfigurationProfiles", TablesVersion,
            [
                new ColumnInfo("ProfileId", typeof(Guid), ColumnConstraint.PrimaryKey),
                new ColumnInfo("State", typeof(int), ColumnConstraint.NotNull)
            ], CreationDisposition.RecreateIfNecessary, ct);

    /// <summary>The columns of an analysis result row; the item itself is kept whole as JSON in Content.</summary>
    private static DbParameterDescriptor[] Analysis(IAnalysisDatatypeItem item) =>
    [
        DbParameterDescriptor.Create(AnalyticsColumns.AnalysisId, item.AnalysisId),
        DbParameterDescriptor.Create(AnalyticsColumns.ItemId, item.ItemId),
        DbParameterDescriptor.Create(AnalyticsColumns.ModifiedTime, item.Timestamp.ToUniversalTime()),
        DbParameterDescriptor.Create(AnalyticsColumns.DateMade, item.Timestamp.Date.ToString("yyyy-MM-dd")),
        DbParameterDescriptor.Create(AnalyticsColumns.Content, JsonConvert.SerializeObject(item))
    ];

    private static IAnalysisDatatypeItem MapAnalysisResultToAnalysisClassObj(DataRow row)
        => JsonConvert.DeserializeObject<JsonAnalysisDatatypeItem>(row.GetFieldValue<string>(AnalyticsColumns.Content))!;

    /// <summary>Readers wait until the data store and the tables are there.</summary>
    private Task CheckAssignDatastoreAsync(CancellationToken ct) => _notificationSupport.WaitForStartAsync(ct);

    /// <summary>After a lost data store connection, recreates the tables when the store runs again; gives back whether it is still lost.</summary>
    private async Task<bool> CheckConnection(IDataStorePlugin dataStore, bool didLoseConnection, CancellationToken ct)
    {
        if (didLoseConnection && dataStore is IFrameworkPluginConditionNotification)
        {
            await DataStorePluginConditionChangeHandlerAsync();
        }

        return _didLoseDataManagerConnection;
    }

    private async Task DataStorePluginConditionChangeHandlerAsync()
    {
        var ct = _pluginConditionCancellation.Token;
        var condition = await (_dataStore as IFrameworkPluginConditionNotification)!.CurrentConditionAsync();
        using var _ = await _asyncSpinLock.SpinAsync(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
        switch (condition)
        {
            case PluginErrorCondition:
                _didLoseDataManagerConnection = true;
                break;
            case PluginRunningCondition when _didLoseDataManagerConnection:
                await CreateAnalyticsTablesAsync(ct);
                _didLoseDataManagerConnection = false;
                break;
        }
    }

    private void OnDataManagerPluginConditionChange(object? sender, EventArgs e) => _ = DataStorePluginConditionChangeHandlerAsync();

    /// <summary>Tells the agent's listeners of the datatype (its id is the event id) which clients' and items' results were written.</summary>
    private Task SendEventAsync(DatatypeId datatypeId, IEnumerable<Guid> appIds, IEnumerable<ItemId> itemIds, CancellationToken ct, string caller)
    {
        ct.ThrowIfCancellationRequested();
        _log.Trace($"{caller}: notifying the listeners of {datatypeId}");
        _agent.RaiseEvent(datatypeId.ToString(), this,
            new EventManagerArgs((appIds.ToList(), itemIds.ToList())) { EventName = caller }, synchronous: false);
        return Task.CompletedTask;
    }

    /// <summary>A client may read a result made for it; a read for all clients may read every result.</summary>
    private async Task<bool> CanClientAccessDataAsync(string rowId, ClientAppId clientAppId, string datatypeId, string itemId, DateTimeOffset madeTime,
        Helpers.DatabaseHelper databaseHelper)
        => clientAppId == ClientAppId.AllApps || await databaseHelper.IsResultForClientAsync(long.Parse(rowId), clientAppId, _tokenSource.Token);

    /// <summary>The links of analysis result rows to the clients they were made for.</summary>
    internal async Task<bool> IsAnalysisResultForClientAsync(long rowId, ClientAppId clientAppId, CancellationToken ct)
    {
        using var dataSet = await _dataStore.ReadRecordByReferenceAsync(AnalysisRequestingAppIds(),
            [(await CreateParameterAsync("ResultsRowId", rowId, DbType.Int64, ct), "="), (await CreateParameterAsync(AnalyticsColumns.AppId, clientAppId, ct), "=")],
            "AND", ct);
        return dataSet.Tables[0].Rows.Count > 0;
    }

    /// <summary>Links the analysis result row to the clients inserted in the history.</summary>
    internal async Task ApplyClientUpdatesAsync(long rowId, IEnumerable<ClientUpdateRecord> history, CancellationToken ct)
    {
        var records = history.Where(h => h.Status == UpdateStatus.Inserted).Select(h => h.ClientAppId).Distinct()
            .Select(appId => new DbRequestCreateRecord(DbParameterDescriptor.Create("ResultsRowId", rowId), DbParameterDescriptor.Create(AnalyticsColumns.AppId, appId)));
        await _dataStore.CreateMultipleRecordsByReferenceAsync(AnalysisRequestingAppIds(), records, ct);
    }

    /// <summary>The analysis result the predicate picks, ready for its client links to be updated.</summary>
    private async Task<AnalysisResultRecord> GetRecordForUpdateAsync(RegisteredObject table, Func<IAnalysisDatatypeItem, bool> predicate, CancellationToken ct)
    {
        await foreach (var row in _dataStore.QueryRecordsByReferenceAsync(table, await Filters.CreateFilterAsync(ClientAppId.AllApps, null, null,
                           DateTimeOffset.MinValue, DateTimeOffset.MaxValue, _dataStore, ct), ct))
        {
            if (predicate(MapAnalysisResultToAnalysisClassObj(row)))
            {
                return new AnalysisResultRecord(this, row.GetFieldValue<long>(AnalyticsColumns.Id));
            }
        }

        throw new KeyNotFoundException("No analysis result matches");
    }

    /// <inheritdoc />
    public async Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct)
    {
        using var cts = LinkToken(ct);
        await _notificationSupport.WaitForStartAsync(cts.Token);
        return await _configurationProfiles!.LoadConfigurationProfilesAsync(cts.Token);
    }

    /// <summary>Removes the analysis and alert results older than the retention duration.</summary>
    protected override async Task PeriodicCleanupAsync(CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        var expiry = await CreateParameterAsync(AnalyticsColumns.ModifiedTime, DateTimeOffset.UtcNow - _retentionDuration, ct);
        foreach (var table in new[] { AnalysisResults(), AlertResults() })
        {
            await _dataStore.DeleteRecordByReferenceAsync(table, expiry, "<", cancellationToken: ct);
        }
    }
}

/// <summary>A client's change to the clients a result was made for.</summary>
public sealed record ClientUpdateRecord(ClientAppId ClientAppId, UpdateStatus Status);

public enum UpdateStatus
{
    Inserted,
    Removed
}

/// <summary>A stored analysis result whose client links are updated.</summary>
internal sealed class AnalysisResultRecord(AnalyticsDataManager dataManager, long rowId)
{
    public Task UpdateClientUpdatesAsync(IEnumerable<ClientUpdateRecord> history, CancellationToken ct) => dataManager.ApplyClientUpdatesAsync(rowId, history, ct);
}

/// <summary>Alert parameters that set nothing: what a result saved without parameters was saved with.</summary>
public sealed class AlertParameters : Torritix.TechHub.Metadata.Interfaces.IAlertParameters
{
}
