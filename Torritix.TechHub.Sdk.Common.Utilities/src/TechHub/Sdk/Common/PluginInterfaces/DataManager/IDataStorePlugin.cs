using System.Data;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>
/// The data store plugin: tables known by reference, records written and read through parameters.
/// </summary>
public interface IDataStorePlugin : IAgentPlugin, IInitializationNotificationSupport
{
    ValueTask<IDbDataParameter> CreateParameterAsync(string name, object? value, DbType dbType, CancellationToken ct);

    ValueTask<DateTimeOffset> ParseDateTimeDbFormatAsync(string value, CancellationToken ct);

    Task<RegisteredObject> CreateTableReferenceAsync(string tableName, VersionInfo tableVersion, IEnumerable<ColumnInfo> tableSchema, CreationDisposition creationDisposition, CancellationToken ct);

    Task DeleteTableReferenceAsync(RegisteredObject tableRef, CancellationToken ct);

    Task<int> CreateRecordByReferenceAsync(RegisteredObject tableRef, IEnumerable<IDbDataParameter> parameters, CancellationToken ct);

    /// <summary>Creates the records in one transaction; the new rows' ids. When any fails, none is kept and the failure is thrown.</summary>
    Task<IEnumerable<long>> CreateMultipleRecordsByReferenceAsync(RegisteredObject tableRef, IEnumerable<DbRequestCreateRecord> requests, CancellationToken ct);

    Task<DataSet> ReadRecordByReferenceAsync(RegisteredObject tableRef, IEnumerable<(IDbDataParameter Param, string Op)> conditionParameters = null, string conjunctionParameter = null, CancellationToken cancellationToken = default);

    Task<DataSet> ReadRecordInnerJoinByReferenceAsync(RegisteredObject left, RegisteredObject right, IEnumerable<(IDbDataParameter Left, IDbDataParameter Right)> joinParameters,
        IEnumerable<(IDbDataParameter Param, string Op)> conditionParameters, string conjunctionParameter, CancellationToken cancellationToken);

    Task<int> UpdateRecordByReferenceAsync(RegisteredObject tableRef, IDbDataParameter id, IEnumerable<IDbDataParameter> updateParameters, CancellationToken ct);

    Task<int> UpdateRecordByReferenceAsync(RegisteredObject tableRef, IEnumerable<IDbDataParameter> indexParameters, IEnumerable<IDbDataParameter> updateParameters, CancellationToken ct);

    Task<int> DeleteRecordByReferenceAsync(RegisteredObject tableRef, IDbDataParameter id, string operation = "=", IEnumerable<IDbDataParameter> conditionParameters = null,
        string conditionOperation = null, string conjunctiveOperator = null, CancellationToken cancellationToken = default);

    Task AddUniqueIndexByReferenceAsync(RegisteredObject tableRef, IEnumerable<IDbDataParameter> parameters, bool ignoreThrow, CancellationToken ct);

    Task AddIndexByReferenceAsync(RegisteredObject tableRef, IEnumerable<IDbDataParameter> parameters, UniqueIndexBehavior uniqueIndexBehavior, CancellationToken ct);
}
