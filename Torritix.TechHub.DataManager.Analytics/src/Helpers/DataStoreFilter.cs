using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Analytics.DataManager.Helpers;

/// <summary>The conditions a read of the analytics tables applies, joined with AND.</summary>
public sealed class DataStoreFilter
{
    private DataStoreFilter(IReadOnlyList<(IDbDataParameter Param, string Op)> conditions) => Conditions = conditions;

    public IReadOnlyList<(IDbDataParameter Param, string Op)> Conditions { get; }

    /// <summary>A column value to compare against.</summary>
    public static DbParameterDescriptor Parameter(string name, object? value, DbType dbType) => DbParameterDescriptor.Create(name, value, dbType);

    /// <summary>The filter of the given conditions; a condition without a value (no item, all items, no client) is left out.</summary>
    internal static async Task<DataStoreFilter> CreateAsync(IDataStorePlugin dataStore, CancellationToken ct,
        params (DbParameterDescriptor? Descriptor, string Op)[] conditions)
    {
        var list = new List<(IDbDataParameter, string)>();
        foreach (var (descriptor, op) in conditions)
        {
            if (descriptor?.Value is null || descriptor.Value is ItemId { IsAll: true })
            {
                continue;
            }

            // a date is kept as its day, the form the results' DateMade column holds
            var value = descriptor.DbType == DbType.Date && descriptor.Value is DateTime date
                ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : descriptor.Value;
            list.Add((await dataStore.CreateParameterAsync(descriptor.Name, value, descriptor.DbType == DbType.Date ? DbType.String : descriptor.DbType, ct), op));
        }

        return new DataStoreFilter(list);
    }
}

/// <summary>The filters of the analysis results reads.</summary>
public static class Filters
{
    /// <summary>Results of a datatype (and item) whose time lies within the two bounds given as parameters.</summary>
    public static Task<DataStoreFilter> CreateFilterForAnalysisTypesAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to,
        DbParameterDescriptor lower, DbParameterDescriptor upper, IDataStorePlugin dataStore, CancellationToken ct)
        => DataStoreFilter.CreateAsync(dataStore, ct,
            (DbParameterDescriptor.Create(AnalyticsColumns.DatatypeId, datatypeId), "="),
            (DbParameterDescriptor.Create(AnalyticsColumns.ItemId, itemId), "="),
            (lower, ">="),
            (upper, "<="));

    /// <summary>Results of a datatype whose day lies within the two bounds given as parameters.</summary>
    public static Task<DataStoreFilter> CreateFilterForAnalysisDatatypesAsync(DatatypeId datatypeId, DateTimeOffset from, DateTimeOffset to,
        DbParameterDescriptor lower, DbParameterDescriptor upper, IDataStorePlugin dataStore, CancellationToken ct)
        => CreateFilterForAnalysisTypesAsync(datatypeId, ItemId.All, from, to, lower, upper, dataStore, ct);

    /// <summary>A client's results (all clients' for <see cref="ClientAppId.AllApps"/>) of a datatype and item within a time window.</summary>
    public static Task<DataStoreFilter> CreateFilterAsync(ClientAppId clientAppId, DatatypeId? datatypeId, ItemId? itemId, DateTimeOffset from, DateTimeOffset to,
        IDataStorePlugin dataStore, CancellationToken ct)
        => DataStoreFilter.CreateAsync(dataStore, ct,
            (clientAppId == ClientAppId.AllApps ? null : DbParameterDescriptor.Create(AnalyticsColumns.AppId, clientAppId), "="),
            (DbParameterDescriptor.Create(AnalyticsColumns.DatatypeId, datatypeId), "="),
            (DbParameterDescriptor.Create(AnalyticsColumns.ItemId, itemId), "="),
            (DbParameterDescriptor.Create(AnalyticsColumns.ModifiedTime, from.ToUniversalTime(), DbType.DateTimeOffset), ">="),
            (DbParameterDescriptor.Create(AnalyticsColumns.ModifiedTime, to.ToUniversalTime(), DbType.DateTimeOffset), "<="));
}

/// <summary>The filters that find stored results again.</summary>
public static class DatatypeFilter
{
    /// <summary>The stored results of a datatype that match one of the items (same analysis), as OR'ed analysis ids.</summary>
    public static async Task<IReadOnlyList<DataStoreFilter>> CreateAnalysisDataIdsFilterAsync(DatatypeId datatypeId, IEnumerable<IAnalysisDatatypeItem> items,
        IDataStorePlugin dataStore, CancellationToken ct)
    {
        var filters = new List<DataStoreFilter>();
        foreach (var item in items)
        {
            filters.Add(await DataStoreFilter.CreateAsync(dataStore, ct,
                (DbParameterDescriptor.Create(AnalyticsColumns.DatatypeId, datatypeId), "="),
                (DbParameterDescriptor.Create(AnalyticsColumns.AnalysisId, item.AnalysisId), "=")));
        }

        return filters;
    }
}

/// <summary>The by-reference reads of the data store as the analytics data manager calls them.</summary>
public static class DataStoreQueryExtensions
{
    /// <summary>The rows of the table that the filter lets through.</summary>
    public static async IAsyncEnumerable<DataRow> QueryRecordsByReferenceAsync(this IDataStorePlugin dataStore, RegisteredObject table, DataStoreFilter filter,
        [EnumeratorCancellation] CancellationToken ct)
    {
        using var dataSet = await dataStore.ReadRecordByReferenceAsync(table, filter.Conditions.Count == 0 ? null : filter.Conditions, "AND", ct);
        foreach (DataRow row in dataSet.Tables[0].Rows)
        {
            yield return row;
        }
    }

    /// <summary>The rows of the joined tables that the filter lets through.</summary>
    public static async IAsyncEnumerable<DataRow> QueryRecordsByReferenceAsync(this IDataStorePlugin dataStore, AnalyticsView view, DataStoreFilter filter,
        [EnumeratorCancellation] CancellationToken ct)
    {
        var join = (await dataStore.CreateParameterAsync(view.LeftColumn!, null, DbType.Int64, ct), await dataStore.CreateParameterAsync(view.RightColumn!, null, DbType.Int64, ct));
        using var dataSet = await dataStore.ReadRecordInnerJoinByReferenceAsync(view.Left, view.Right!, [join], filter.Conditions.Count == 0 ? null : filter.Conditions, "AND", ct);
        var seen = new HashSet<object>();
        foreach (DataRow row in dataSet.Tables[0].Rows)
        {
            // a row joined to several clients comes once
            if (seen.Add(row[view.LeftColumn!]))
            {
                yield return row;
            }
        }
    }

    /// <summary>The rows that any one of the filters lets through, each once.</summary>
    public static async IAsyncEnumerable<DataRow> QueryRecordsByReferenceAsync(this IDataStorePlugin dataStore, RegisteredObject table, IEnumerable<DataStoreFilter> filters,
        [EnumeratorCancellation] CancellationToken ct)
    {
        var seen = new HashSet<long>();
        foreach (var filter in filters)
        {
            await foreach (var row in dataStore.QueryRecordsByReferenceAsync(table, filter, ct))
            {
                if (seen.Add(row.GetFieldValue<long>(AnalyticsColumns.Id)))
                {
                    yield return row;
                }
            }
        }
    }

    /// <summary>
    /// Rows of a table or a view read with equality filters; a filter named From or To bounds the rows' ModifiedTime
    /// (inclusive). Only the non-empty filters apply.
    /// </summary>
    public static Task<DataSet> ReadRecordsByReferenceAsync(this IDataStorePlugin dataStore, RegisteredObject table, IEnumerable<IDbDataParameter> filters,
        IEnumerable<IDbDataParameter>? joins = null, string conjunction = "AND", CancellationToken ct = default)
        => dataStore.ReadRecordsByReferenceAsync(new AnalyticsView(table, null, null, null), filters, joins, conjunction, ct);

    public static async Task<DataSet> ReadRecordsByReferenceAsync(this IDataStorePlugin dataStore, AnalyticsView view, IEnumerable<IDbDataParameter> filters,
        IEnumerable<IDbDataParameter>? joins = null, string conjunction = "AND", CancellationToken ct = default)
    {
        var conditions = new List<(IDbDataParameter, string)>();
        foreach (var filter in filters)
        {
            if (filter.Value is null or DBNull || filter.Value is ItemId { IsAll: true })
            {
                continue;
            }

            conditions.Add(filter.ParameterName switch
            {
                "From" => (await dataStore.CreateParameterAsync(AnalyticsColumns.ModifiedTime, filter.Value, filter.DbType, ct), ">="),
                "To" => (await dataStore.CreateParameterAsync(AnalyticsColumns.ModifiedTime, filter.Value, filter.DbType, ct), "<="),
                _ => (filter, "=")
            });
        }

        var where = conditions.Count == 0 ? null : conditions;
        if (view.Right is null)
        {
            return await dataStore.ReadRecordByReferenceAsync(view.Left, where, conjunction, ct);
        }

        var join = (await dataStore.CreateParameterAsync(view.LeftColumn!, null, DbType.Int64, ct), await dataStore.CreateParameterAsync(view.RightColumn!, null, DbType.Int64, ct));
        return await dataStore.ReadRecordInnerJoinByReferenceAsync(view.Left, view.Right, [join], where, conjunction, ct);
    }

    /// <summary>A column's value as the type asked for.</summary>
    public static T GetFieldValue<T>(this DataRow row, string name)
    {
        var value = row[name];
        if (value is DBNull)
        {
            return default!;
        }

        if (typeof(T) == typeof(DateTimeOffset))
        {
            return (T)(object)(value is string s ? s.ParseToUtcTime() : new DateTimeOffset((DateTime)value, TimeSpan.Zero));
        }

        return value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static string? GetStringField(this DataRow row, string name) => row.GetFieldValue<string>(name);
}

/// <summary>A table, or two tables joined on the left column equal to the right column.</summary>
public sealed record AnalyticsView(RegisteredObject Left, RegisteredObject? Right, string? LeftColumn, string? RightColumn);
