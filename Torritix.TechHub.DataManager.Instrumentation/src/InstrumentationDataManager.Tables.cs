using System.Data;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.DataManager;

/// <summary>The instrumentation tables' column names.</summary>
internal static class InstrumentationConstants
{
    internal static class Collection
    {
        public const string Id = "Id";
        public const string DatatypeId = "DatatypeId";
        public const string ItemId = "ItemId";
        public const string ClientAppId = "ClientAppId";
        public const string Timestamp = "Timestamp";
        public const string Interval = "Interval";
        public const string Data = "Data";
    }
}

/// <summary>The schedule requests table's column names.</summary>
internal static class ScheduleRequestRecord
{
    public const string ClientAppId = "ClientAppId";
    public const string DatatypeId = "DatatypeId";
    public const string ItemId = "ItemId";
    public const string RequestId = "RequestId";
    public const string Received = "Received";
    public const string Expires = "Expires";
    public const string Interval = "Interval";
    public const string Duration = "Duration";
}

public sealed partial class InstrumentationDataManager
{
    /// <summary>The native results-to-client references repository</summary>
    private IDataTable? InstrumentationReferenceTable { get; set; }

    private static readonly VersionInfo TablesVersion = new(0, 0, 0, 1);

    private async ValueTask<IDbDataParameter> CreateParameterAsync<T>(string name, T value, CancellationToken cancellationToken)
        => await CreateParameterAsync(name, value!, value switch { long or int => DbType.Int64, DateTime => DbType.DateTime, DateTimeOffset => DbType.DateTimeOffset, byte[] => DbType.Binary, _ => DbType.String }, cancellationToken);

    private async Task CreateInstrumentationTablesAsync(CancellationToken ct)
    {
        _instrumentationResults = await _nativeDataStore!.CreateTableAsync("InstrumentationResults", TablesVersion,
        [
            new ColumnInfo(InstrumentationConstants.Collection.Id, typeof(long), ColumnConstraint.PrimaryKey),
            new ColumnInfo(InstrumentationConstants.Collection.DatatypeId, typeof(Guid), ColumnConstraint.NotNull),
            new ColumnInfo(InstrumentationConstants.Collection.ItemId, typeof(string), ColumnConstraint.None),
            new ColumnInfo(InstrumentationConstants.Collection.ClientAppId, typeof(Guid), ColumnConstraint.None),
            new ColumnInfo(InstrumentationConstants.Collection.Timestamp, typeof(long), ColumnConstraint.NotNull),
            new ColumnInfo(InstrumentationConstants.Collection.Interval, typeof(TimeSpan), ColumnConstraint.None),
            new ColumnInfo(InstrumentationConstants.Collection.Data, typeof(byte[]), ColumnConstraint.None)
        ], CreationDisposition.RecreateIfNecessary, ct);
        InstrumentationReferenceTable = await _nativeDataStore.CreateTableAsync("InstrumentationReferences", TablesVersion,
        [
            new ColumnInfo("ClientAppId", typeof(Guid), ColumnConstraint.NotNull),
            new ColumnInfo("DatatypeId", typeof(DateTime), ColumnConstraint.NotNull),
            new ColumnInfo("ResultId", typeof(long), ColumnConstraint.NotNull)
        ], CreationDisposition.RecreateIfNecessary, ct);
        _scheduleRequests = await _nativeDataStore.CreateTableAsync("ScheduleRequests", TablesVersion,
        [
            new ColumnInfo(ScheduleRequestRecord.ClientAppId, typeof(Guid), ColumnConstraint.NotNull),
            new ColumnInfo(ScheduleRequestRecord.DatatypeId, typeof(Guid), ColumnConstraint.NotNull),
            new ColumnInfo(ScheduleRequestRecord.ItemId, typeof(string), ColumnConstraint.None),
            new ColumnInfo(ScheduleRequestRecord.RequestId, typeof(Guid), ColumnConstraint.PrimaryKey),
            new ColumnInfo(ScheduleRequestRecord.Received, typeof(DateTimeOffset), ColumnConstraint.None),
            new ColumnInfo(ScheduleRequestRecord.Expires, typeof(DateTimeOffset), ColumnConstraint.None),
            new ColumnInfo(ScheduleRequestRecord.Interval, typeof(TimeSpan), ColumnConstraint.None),
            new ColumnInfo(ScheduleRequestRecord.Duration, typeof(TimeSpan), ColumnConstraint.None)
        ], CreationDisposition.RecreateIfNecessary, ct);
        _datatypes = await _nativeDataStore.CreateTableAsync("Datatypes", TablesVersion,
        [
            new ColumnInfo("DatatypeId", typeof(Guid), ColumnConstraint.PrimaryKey),
            new ColumnInfo("Name", typeof(string), ColumnConstraint.None),
            new ColumnInfo("Version", typeof(string), ColumnConstraint.None),
            new ColumnInfo("State", typeof(int), ColumnConstraint.NotNull)
        ], CreationDisposition.RecreateIfNecessary, ct);
        _collectionSmiPolicies = await _nativeDataStore.CreateTableAsync("CollectionSmiPolicies", TablesVersion,
        [
            new ColumnInfo("ModelName", typeof(string), ColumnConstraint.NotNull),
            new ColumnInfo("BiosVersion", typeof(string), ColumnConstraint.NotNull),
            new ColumnInfo("SmiAction", typeof(int), ColumnConstraint.NotNull)
        ], CreationDisposition.RecreateIfNecessary, ct);
    }

    private async Task AddConfigurationProfilesAsync(IEnumerable<ConfigurationProfile> profiles, CancellationToken ct)
    {
        var table = await _nativeDataStore!.CreateTableAsync("ConfigurationProfiles", TablesVersion,
        [
            new ColumnInfo("ProfileId", typeof(Guid), ColumnConstraint.PrimaryKey),
            new ColumnInfo("State", typeof(int), ColumnConstraint.NotNull)
        ], CreationDisposition.RecreateIfNecessary, ct);
        var helper = new ConfigurationProfileDataManagerHelper(table, profiles, (n, v, t) => CreateParameterAsync(n, v, t));
        await helper.AddProfilesAsync(ct);
        _configurationProfiles = helper;
    }

    /// <summary>No model has an SMI policy until one is stored: the table starts empty.</summary>
    private Task PopulateCollectionSmiPoliciesTableAsync(CancellationToken ct) => Task.CompletedTask;

    private async Task<SmiAction> GetSmiActionAsync(string modelName, Version biosVersion, CancellationToken ct)
    {
        using var dataSet = await _collectionSmiPolicies!.ReadRecordAsync(
            [(await CreateParameterAsync("ModelName", modelName, ct), "="), (await CreateParameterAsync("BiosVersion", biosVersion, ct), "=")],
            cancellationToken: ct);
        var row = dataSet.Tables[0].AsEnumerable().FirstOrDefault();
        return row == null ? SmiAction.None : (SmiAction)row.GetIntegerField("SmiAction");
    }

    /// <summary>Stores the items not stored yet (same datatype, item and timestamp) and gives back those, each with its row id.</summary>
    private async Task<IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>>> FilterOutItemIdsThatAreAlreadyStoredAsync(DatatypeId datatypeId,
        IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CancellationToken ct)
    {
        var stored = new List<ItemAndAppIds<ICollectionDatatypeItem>>();
        foreach (var item in items)
        {
            if (await RetrieveCollectionDataIdsAsync(datatypeId, [item.Item], ct).AnyAsync(ct))
            {
                continue;
            }

            await using var connection = await _instrumentationResults!.GetTransactionalConnectionFactory().CreateAsync();
            item.Item.Id = await _instrumentationResults.CreateRecordAndReturnRowIdAsync(
            [
                await CreateParameterAsync(InstrumentationConstants.Collection.DatatypeId, datatypeId, ct),
                await CreateParameterAsync(InstrumentationConstants.Collection.ItemId, item.Item.ItemId, ct),
                await CreateParameterAsync(InstrumentationConstants.Collection.Timestamp, item.Item.Timestamp.ToUnix(), ct),
                await CreateParameterAsync(InstrumentationConstants.Collection.Interval, item.Item.Interval ?? TimeSpan.Zero, ct),
                await CreateParameterAsync(InstrumentationConstants.Collection.Data, item.Item.SerializedBlob, ct)
            ], connection, ct);
            await connection.CommitAsync();
            stored.Add(item);
        }

        return stored;
    }

    /// <summary>Hands the saved items to the datatype's streaming subscribers.</summary>
    private void MakeCollectionDatatypeDataAvailableViaSetOutput(DatatypeId datatypeId,
        IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CancellationToken ct)
        => _ = StreamDataAsync(datatypeId,
            items.GroupBy(i => i.Item.ItemId).Select(g => (g.Key, g.Select(i => (IDatatypeItem)i.Item))).ToList(), ct);

    private void PrivateStreaming(DatatypeId datatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CancellationToken ct)
    {
        if (!_privateStreaming.TryGetValue(datatypeId, out var observers))
        {
            return;
        }

        foreach (var observer in observers.ToList())
        {
            observer.OnNext((datatypeId, items));
        }
    }

    /// <summary>The datatype's saved items that the client app asked for.</summary>
    private async Task<List<ICollectionDatatypeItem>> RetrieveSavedCollectionData(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct)
    {
        using var references = await InstrumentationReferenceTable!.ReadRecordAsync(
            [(await CreateParameterAsync("ClientAppId", clientAppId, ct), "=")], cancellationToken: ct);
        var resultIds = references.Tables[0].AsEnumerable().Select(r => r.GetIntegerField("ResultId")).ToHashSet();
        return await RetrieveSavedCollectionDataWithIdsAsync(datatypeId, itemId, from, to, ct)
            .Where(r => resultIds.Contains(r.Item1)).Select(r => r.Item2).ToListAsync(ct);
    }
}
