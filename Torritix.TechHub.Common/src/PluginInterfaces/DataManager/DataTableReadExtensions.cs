using System.Data;
using System.Runtime.CompilerServices;

namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>The row-by-row reads and the condition forms the data managers call on an <see cref="IDataTable"/>.</summary>
public static class DataTableReadExtensions
{
    public static Task<DataSet> ReadRecordAsync(this IDataTable table, IEnumerable<(IDbDataParameter, string)> conditionParameters,
        string conjuctionParameter = "AND", CancellationToken cancellationToken = default)
        => table.ReadRecordAsync(conditionParameters, conjuctionParameter, cancellationToken);

    public static IAsyncEnumerable<DataRow> ReadRecordsAsync(this IDataTable table, IDbDataParameter first, string operation,
        IDbDataParameter[]? conditionParameters, string conditionOperation = "=", string conjunction = "AND",
        string? orderBy = null, CancellationToken cancellationToken = default)
        => table.ReadRecordsAsync(first, operation, conditionParameters?.Select(p => (p, conditionOperation)).ToArray(), conjunction,
            conjunction, orderBy, cancellationToken);

    public static async IAsyncEnumerable<DataRow> ReadRecordsAsync(this IDataTable table, IDbDataParameter first, string operation,
        (IDbDataParameter, string)[]? conditionParameters, string conjunction, string conditionConjunction,
        string? orderBy = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var conditions = new List<(IDbDataParameter, string)> { (first, operation) };
        conditions.AddRange(conditionParameters ?? []);
        using var dataSet = await table.ReadRecordAsync(conditions, conjunction, cancellationToken);
        foreach (var row in dataSet.Tables[0].Select(null, orderBy))
        {
            yield return row;
        }
    }

    /// <summary>The rows (with their <paramref name="idColumn"/>) that match every condition, in <paramref name="orderBy"/> order.</summary>
    public static IAsyncEnumerable<DataRow> ReadTimeStampedSingleResultAsync(this IDataTable table,
        (IDbDataParameter, string)[] conditionParameters, string idColumn, string? orderBy = null,
        CancellationToken cancellationToken = default)
        => table.ReadRecordsAsync(conditionParameters[0].Item1, conditionParameters[0].Item2, conditionParameters[1..], "AND", "AND",
            orderBy, cancellationToken);

    public static Task<int> DeleteRecordAsync(this IDataTable table, IDbDataParameter id, string operation,
        IDbDataParameter[]? conditionParameters, string conditionOperation = "=", string conjunctiveOperator = "AND",
        CancellationToken cancellationToken = default)
        => conditionParameters is null
            ? table.DeleteRecordAsync(id, operation, cancellationToken)
            : table.DeleteRecordAsync(id, operation, conditionParameters, conditionOperation, conjunctiveOperator, cancellationToken);
}
