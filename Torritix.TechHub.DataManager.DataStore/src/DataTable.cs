/*
 * Runs SQL against one table of a SQLite database. Each public operation opens its own connection
 * from the stored connection string, builds the statement text from the table name and the
 * canonicalized parameter names, binds the values as parameters, and disposes the connection when
 * it finishes. Inserts can instead run on a caller-supplied transactional connection, and the
 * inserted row id is read back on that same connection. Reads either fill a DataSet completely or
 * return a streaming reader that keeps its connection open until the caller disposes it. Failures
 * are logged; most are rethrown wrapped in DataStoreException, while insert failures propagate
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions.DataManager;

using IDataReader = Torritix.TechHub.Common.PluginInterfaces.DataManager.IDataReader;

namespace Torritix.TechHub.DataManager
{
    /// <summary>
    /// Represents all database operations performed on a data table.
    /// </summary>
    internal class DataTable : IDataTable, IDisposable
    {
        /// <summary>
        /// Timestamps are stored in SQLite as text in this fixed, millisecond-precision layout,
        /// which has no offset field. FillParameters checks incoming strings against it and formats
        /// DateTimeOffset values with it.
        /// </summary>
        private const string SqliteDateTimeOffsetFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Guards Dispose(bool) so that its body runs only on the first call.
        /// </summary>
        private bool _disposedValue;

        readonly IDtpLog Log;

        private readonly string _connectionString;
        /// <summary>
        /// Each entry is the comma-separated, table-qualified column list of a unique index created
        /// with IgnoreDuplicates, for example "Orders.a, Orders.b".
        /// </summary>
        private List<string> _ignoreConstraints = [];

        /// <summary>
        /// Lock used to serialize data access
        /// </summary>
        private readonly object _lock = new();

        public DataTable(string tableName, VersionInfo tableVersion, string connectionString, IDtpLog log)
        {
            // Canonicalized once here. Every statement below places this name in its SQL text,
            // quoted in inserts, reads, updates and deletes but bare in the index statement.
            TableName = tableName.Canonicalize();
            TableVersion = tableVersion;
            Log = log;
            _connectionString = connectionString;
        }

        /// <summary>
        /// Each factory gets the same connection string, so transactional work reaches the same
        /// database as this table's own connections.
        /// </summary>
        public ITransactionalConnectionFactory GetTransactionalConnectionFactory() => new TransactionalConnectionFactory(_connectionString);

        /// <summary>
        /// Each call opens a fresh connection that the caller owns and must dispose. Callers here
        /// use using, except ReadRecordStreamAsync, which hands the connection to DataReader. Open
        /// failures are logged and rethrown unchanged.
        /// </summary>
        private async Task<SQLiteConnection> GetConnectionAsync(CancellationToken ct)
        {
            try
            {
                SQLiteConnection connection = new(_connectionString);
                await connection.OpenAsync(ct);
                return connection;
            }
            catch (Exception ex)
            {
                Log.Error("Error opening database")
                    .Debug(ex);
                throw;
            }
        }

        public string TableName { get; init; }
        public VersionInfo TableVersion { get; init; }

        /// <summary>
        /// Creates a <see cref="System.Data.SQLite.SQLiteCommand"/> which is used to execute 
        /// different DB queries on the data store.
        /// </summary>
        /// <param name="connection">sqlite connection object</param>
        /// <param name="commandText">sqlite select query</param>
        /// <returns>Returns a sqlite command object</returns>
        public IDbCommand CreateCommand(IDbConnection connection, string commandText)
        {
            // The connection is cast with as, so a connection that is not a SQLiteConnection
            // leaves the command with no connection, and it fails only when executed.
            return new SQLiteCommand()
            {
                CommandText = commandText,
                CommandType = CommandType.Text,
                Connection = connection as SQLiteConnection
            };
        }

        [Obsolete("Please use AddIndexAsync as it covers both normal and Unique indexes.")]
        public async Task AddUniqueIndexAsync(IEnumerable<IDbDataParameter> parameters, bool ignoreThrow, CancellationToken ct)
        {
            // true maps to IgnoreDuplicates and false to ThrowOnDuplicates; both create a UNIQUE
            // index.
            await AddIndexAsync(parameters, ignoreThrow ? UniqueIndexBehavior.IgnoreDuplicates : UniqueIndexBehavior.ThrowOnDuplicates, ct);
        }

        public async Task AddIndexAsync(IEnumerable<IDbDataParameter> parameters, UniqueIndexBehavior uniqueIndexBehavior, CancellationToken ct)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // A sequence holding any null element is rejected with the same exception type as a
            // null sequence.
            if (parameters.FirstOrDefault(p => p == null) != null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            string commandString = null;
            // Both IgnoreDuplicates and ThrowOnDuplicates add UNIQUE; only NonUnique leaves it
            // out.
            string uniqueKeywordOrEmpty = (uniqueIndexBehavior == UniqueIndexBehavior.NonUnique) ? string.Empty : "UNIQUE ";

            try
            {
                var fields = parameters.Select(p => p.ParameterName.Canonicalize());
                // The index name is the canonicalized column names joined by underscores, so
                // columns a and b give a_b.
                string indexName = string.Join("_", fields);

                using var connection = await GetConnectionAsync(ct);

                // SQLite index names are database-wide: a name that another table's index already
                // holds gets this table's name in front, so existing indexes keep their names.
                using (var lookup = (SQLiteCommand)CreateCommand(connection, "select tbl_name from sqlite_master where type = 'index' and name = @indexName collate nocase"))
                {
                    lookup.Parameters.AddWithValue("@indexName", indexName);
                    // The comparison ignores case, matching the nocase lookup. Example: if a_b is
                    // already held by table Items, this table Orders uses Orders_a_b instead; if
                    // Orders already owns a_b, the name stays a_b.
                    if (await lookup.ExecuteScalarAsync(ct) is string owner && !string.Equals(owner, TableName, StringComparison.OrdinalIgnoreCase))
                    {
                        indexName = TableName + "_" + indexName;
                    }
                }

                // "if not exists" turns a repeated call for the same columns on this table into a
                // no-op instead of an error.
                commandString = $"create {uniqueKeywordOrEmpty}INDEX if not exists {indexName} on {TableName} ({string.Join(",", fields)})";

                using var command = (SQLiteCommand)CreateCommand(connection, commandString);
                await command.ExecuteNonQueryAsync(ct);

                if (uniqueIndexBehavior == UniqueIndexBehavior.IgnoreDuplicates)
                {
                    // Recorded only after the create statement succeeded, so a failed create
                    // leaves the list unchanged.
                    _ignoreConstraints.Add(String.Join(", ", parameters.Select(p => TableName + "." + p.ParameterName)));
                }
            }
            catch (Exception ex)
            {
                string msg = "Failed to create the " + uniqueKeywordOrEmpty + "index";
                Log.Error(msg)
                    .Debug(ex, msg + (commandString != null ? " while executing command \"" + commandString + "\"" : ""));
                // The logged text includes the full SQL when the failure came after the statement
                // was built.
                throw GetDataStoreException(ex, msg);
            }
        }

        /// <summary>
        /// Inserts a record into the data store
        /// </summary>
        /// <param name="parameters">Parameters that represent the record</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation</param>
        /// <returns>Returns number of rows affected if successful.</returns>
        /// <exception cref="DataStoreException">Thrown when the operation fails</exception>
        public async Task<int> CreateRecordAsync(IEnumerable<IDbDataParameter> parameters, ITransactionalConnection txConnection, CancellationToken cancellationToken)
        {
            // Passing the transaction's command factory makes both the insert and the row-id query
            // run on the caller's connection, inside its transaction.
            var (rows, _) = await CreateRecordHelperAsync(commandString => (SQLiteCommand)txConnection.CreateCommand(commandString), parameters, cancellationToken);
            return rows;
        }

        public async Task<int> CreateRecordAsync(IEnumerable<IDbDataParameter> parameters, CancellationToken cancellationToken)
        {
            using var connection = await GetConnectionAsync(cancellationToken);
            // The method's own connection stays open across the insert and the row-id lookup, and
            // closes when this method returns.
            var (rows, _) = await CreateRecordHelperAsync(commandString => (SQLiteCommand)CreateCommand(connection, commandString), parameters, cancellationToken);
            return rows;
        }

        public async Task<long> CreateRecordAndReturnRowIdAsync(IEnumerable<IDbDataParameter> parameters, ITransactionalConnection connection, CancellationToken cancellationToken)
        {
            // last_insert_rowid is tracked per connection, so the row id is meaningful only
            // because the lookup runs on the same transactional connection as the insert.
            var (_, rowid) = await CreateRecordHelperAsync(commandString => (SQLiteCommand)connection.CreateCommand(commandString),  parameters, cancellationToken);
            return rowid;
        }

        /// <summary>
        /// The factory decides which connection both statements run on, which lets the three public
        /// insert methods share one body. The helper returns the affected row count and the row id
        /// read right after the insert.
        /// </summary>
        private async Task<(int affectedRows, long rowId)> CreateRecordHelperAsync(Func<string, SQLiteCommand> getSQLiteCommand, IEnumerable<IDbDataParameter> parameters, CancellationToken cancellationToken)
        {
            try
            {
                // Runs synchronously once the insert completes. A failure here is wrapped in
                // DataStoreException, and the outer catch then logs it and rethrows it as is.
                long getRowId()
                {
                    try
                    {
                        using var command = getSQLiteCommand("SELECT last_insert_rowid()");
                        // Use ExecuteScalar to get the scalar value
                        return (long)command.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        throw GetDataStoreException(ex, "Failed to get the row id");
                    }
                }

                var fields = parameters.Select(p => p.ParameterName.Canonicalize());
                string fieldNames = string.Join(",", fields);
                string prefixedParameterValues = string.Join(",", from f in fields
                                                                  select "@" + f);
                // Example: parameters id and name build INSERT OR ROLLBACK INTO "T" (id,name)
                // VALUES(@id,@name). OR ROLLBACK makes a constraint violation roll back the whole
                // enclosing transaction, not just this statement.
                string commandString = $"INSERT OR ROLLBACK INTO \"{TableName}\" ({fieldNames}) VALUES({prefixedParameterValues})";

                var command = getSQLiteCommand(commandString);

                // Even if the caller of this method is trying to populate their own SQLiteParameter objects, we always
                // create new ones since there were issues with reusing the ones passed in:
                // 1) It looks like re-using the parameter objects in multiple SQLiteCommand objects is an error.
                // 2) SQLiteParameter objects cannot be reused within the same SQLiteCommand object.
                FillParameters(command, fields, parameters.Select(p => p.Value), parameters.Select(p => p.DbType));

                int rows = await command.ExecuteNonQueryAsync(cancellationToken);
                // getRowId is called only after the insert has returned its row count.
                return (rows, getRowId());
            }
            catch (Exception ex)
            {
                // A duplicate-name insert into SchemaVersion is logged under a different message;
                // in both paths the original exception propagates unwrapped.
                if (TableName == "SchemaVersion" && ex is SQLiteException && ex.Message.Contains("column Name is not unique"))
                {
                    string msg = "Failed to create the data";
                    Log.Warning(msg).Debug(ex, msg);
                    throw;
                }

                string insertFailureMsg = $"Failed to insert the data into {TableName}";
                Log.Warning(insertFailureMsg)
                    .Debug(ex, insertFailureMsg);
                throw;
            }
        }

        /// <summary>
        /// Reads the record(s) from data store
        /// </summary>
        /// <param name="conditionParameters">Condition parameters (optional)</param>
        /// <param name="conjunctionParameter">Conjunction parameter (optional)</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation</param>
        /// <returns>DataSet containing the requested data</returns>
        /// <exception cref="DataStoreException">Thrown when the operation fails</exception>
        public async Task<DataSet> ReadRecordAsync(IEnumerable<(IDbDataParameter, string)> conditionParameters,
            string conjunctionParameter, CancellationToken cancellationToken)
        {
            string sqlCommand = null;

            try
            {
                sqlCommand = $"select * from \"{TableName}\"";

                // With null conditions there is no where clause, so every row is returned.
                if (conditionParameters != null)
                {
                    sqlCommand += $" where {conditionParameters.FormatParametersAndValues(conjunctionParameter)}";
                }

                // The condition values are bound inside GetDataSetAsync using the same conjunction
                // that formatted the where clause, so the placeholders and the parameters come
                // from one source.
                return await GetDataSetAsync(sqlCommand, conditionParameters, conjunctionParameter, cancellationToken);
            }
            catch (Exception ex)
            {
                string msg = $"Failed to retrieve the data from database";
                Log.Error(msg)
                    .Debug(ex, msg + (sqlCommand != null ? " while executing command \"" + sqlCommand + "\"" : ""));
                throw GetDataStoreException(ex, msg);
            }
        }

        public async Task<DataSet> ReadRecordInnerJoinAsync(IDataTable other, IEnumerable<(IDbDataParameter, IDbDataParameter)> joinParameters,
            IEnumerable<(IDbDataParameter, string)> conditionParameters, string conjunctionParameter,
            CancellationToken cancellationToken)
        {
            // Checked before the try, so a null argument surfaces as ArgumentNullException rather
            // than DataStoreException.
            if (joinParameters is null)
            {
                throw new ArgumentNullException(nameof(joinParameters));
            }

            string sqlCommand = null;
            try
            {

                sqlCommand = $"select * from \"{TableName}\" inner join \"{other.TableName}\"";

                // The on clause is built by FormatJoinParameters from both table names and the
                // paired join parameters.
                sqlCommand += $" on {TableName.FormatJoinParameters(other.TableName, joinParameters)}";

                if (conditionParameters != null)
                {
                    sqlCommand += $" where {conditionParameters.FormatParametersAndValues(conjunctionParameter)}";
                }

                return await GetDataSetAsync(sqlCommand, conditionParameters, conjunctionParameter, cancellationToken);
            }
            catch (Exception ex)
            {
                string msg = $"Failed to retrieve the data from database";
                Log.Error(msg)
                    .Debug(ex, msg + (sqlCommand != null ? " while executing command \"" + sqlCommand + "\"" : ""));
                throw GetDataStoreException(ex, msg);
            }
        }

        /// <summary>
        /// Fill reads all matching rows into a DataTable named after this table, inside the new
        /// DataSet, before the connection is disposed, so the result stays usable without a
        /// connection.
        /// </summary>
        private async Task<System.Data.DataSet> GetDataSetAsync(string sqlCommand, IEnumerable<(IDbDataParameter, string)> conditionParameters, string conjunctionParameter, CancellationToken ct)
        {
            using var connection = await GetConnectionAsync(ct);
            using var command = (SQLiteCommand)CreateCommand(connection, sqlCommand);
            command.AddParameterValues(conditionParameters, conjunctionParameter);

            var dataSet = new DataSet();
            using var dataAdapter = new SQLiteDataAdapter(command);
            dataAdapter.Fill(dataSet, TableName);
            return dataSet;
        }

        /// <summary>
        /// Binds one fresh SQLiteParameter per field and converts each value toward its DbType. The
        /// three sequences are zipped, so any extra entries in a longer sequence are dropped.
        /// </summary>
        private void FillParameters(SQLiteCommand command, IEnumerable<string> fields, IEnumerable<object> values, IEnumerable<DbType> dbTypes)
        {
            bool IsValid(string fi)
            {
                // AssumeUniversal applies because the format carries no offset. A string with a T
                // separator or without milliseconds fails this check.
                return DateTimeOffset.TryParseExact(fi, SqliteDateTimeOffsetFormat,
                    null, DateTimeStyles.AssumeUniversal, out _);
            }

            // Each field, value and type triple is handled by the first rule below that matches,
            // in this order: null, DateTimeOffset, Guid or Time, already matching type, then
            // parsing.
            foreach (var (name, value, dbType) in fields.Zip(values, (f, v) => (f, v)).Zip(dbTypes, (fv, d) => (fv.f, fv.v, d)))
            {
                try
                {
                    var p = command.Parameters.Add(name, dbType);

                    // Both null and DBNull bind as SQL NULL, whatever dbType says.
                    if (value is null || value == DBNull.Value)
                    {
                        p.Value = DBNull.Value;
                        continue;
                    }

                    if (dbType == DbType.DateTimeOffset)
                    {
                        // A string that matches the format passes through unchanged; any other
                        // value must be a DateTimeOffset or the cast throws. In both cases the
                        // parameter is rebound as text, written as the value's own clock time
                        // without its offset.
                        p.Value = value is string s
                            ? (IsValid(s) ? s : throw new ArgumentException($"{name} (\"{value}\") does not match the expected format (\"{SqliteDateTimeOffsetFormat}\")"))
                            : ((DateTimeOffset)value).ToString(SqliteDateTimeOffsetFormat, CultureInfo.InvariantCulture);
                        p.DbType = DbType.String;
                        continue;
                    }

                    if (dbType == DbType.Guid || dbType == DbType.Time)
                    {
                        // Guid and Time values are stored as their ToString text.
                        p.Value = value is string s ? s : value.ToString();
                        p.DbType = DbType.String;
                        continue;
                    }

                    // A string for a String type, or a non-string for any other type, is bound as
                    // is, with no conversion.
                    if (dbType == DbType.String && value is string || dbType != DbType.String && value is not string)
                    {
                        p.Value = value;
                        continue;
                    }

                    // Only mismatched cases reach here. A string for a non-String type is parsed
                    // with the current culture, so Int32 with "42" binds 42. A non-string for
                    // String falls to the DbType.String arm and keeps its original value, as do
                    // types not listed.
                    var data = value.ToString();
                    p.Value = dbType switch
                    {
                        DbType.Byte => byte.Parse(data),
                        DbType.SByte => sbyte.Parse(data),
                        DbType.Boolean => bool.Parse(data),
                        DbType.Double => double.Parse(data),
                        DbType.DateTime => DateTime.Parse(data),
                        DbType.Int16 => short.Parse(data),
                        DbType.Int32 => int.Parse(data),
                        DbType.Int64 => long.Parse(data),
                        DbType.Single => float.Parse(data),
                        DbType.Time => TimeSpan.Parse(data),
                        DbType.UInt16 => ushort.Parse(data),
                        DbType.UInt32 => uint.Parse(data),
                        DbType.String => value,
                        _ => value
                    };
                }
                catch (Exception ex)
                {
                    // A failed conversion stops all binding for the command; the field name and
                    // type are logged and the exception is rethrown.
                    Log.Error($"Failed to fill parameter {name}: {ex}")
                        .Debug($"Value: {name}, DbType: {dbType}");
                    throw;
                }
            }
        }



        /// <summary>
        /// Creates a data reader that streams the record(s) from the data store
        /// </summary>
        /// <param name="conditionParameters">Condition parameters (optional)</param>
        /// <param name="conjunctionParameter">Conjunction parameter (optional)</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation</param>
        /// <returns>Returns a data reader over the requested records</returns>
        public async Task<IDataReader> ReadRecordStreamAsync(IEnumerable<(IDbDataParameter, string)> conditionParameters,
            string conjunctionParameter, CancellationToken cancellationToken)
        {
            // Built the same way as in ReadRecordAsync, but with no catch, so errors reach the
            // caller unlogged and unwrapped.
            string sqlCommand = $"select * from \"{TableName}\"";

            if (conditionParameters != null)
            {
                sqlCommand += $" where {conditionParameters.FormatParametersAndValues(conjunctionParameter)}";
            }

            // Not disposed here: the connection and command pass to DataReader, which releases
            // them when the caller disposes the returned reader.
            var connection = await GetConnectionAsync(cancellationToken);
            var command = (SQLiteCommand)CreateCommand(connection, sqlCommand);
            command.AddParameterValues(conditionParameters, conjunctionParameter);

            var dbReader = new DataReader(connection, command);
            return await dbReader.ExecuteReaderAsync(cancellationToken);
        }

        /// <summary>
        /// Wraps a live data reader together with the connection and command it depends on, so
        /// disposing it releases all three. ExecuteReaderAsync must complete before HasRows,
        /// ReadAsync or the field getters are used, because _reader is null until then.
        /// </summary>
        private class DataReader(SQLiteConnection connection, SQLiteCommand command) : IDataReader, IDisposable, IAsyncDisposable
        {
            private readonly SQLiteConnection _connection = connection;
            private readonly SQLiteCommand _command = command;
            private System.Data.Common.DbDataReader _reader;
            public bool HasRows => _reader.HasRows;

            public Task<bool> ReadAsync(CancellationToken ct)
            {
                return _reader.ReadAsync(ct);
            }

            public async Task<DataReader> ExecuteReaderAsync(CancellationToken ct)
            {
                _reader = await _command.ExecuteReaderAsync(ct);
                return this;
            }

            public async ValueTask DisposeAsync()
            {
                await _reader.DisposeAsync();
                _command.Dispose();
                _connection.Dispose();
            }

            public void Dispose()
            {
                // The null check lets Dispose run even when ExecuteReaderAsync was never reached.
                _reader?.Dispose();
                _command.Dispose();
                _connection.Dispose();
            }

            public T GetFieldValue<T>(string field)
            {
                return _reader.GetFieldValue<T>(field);
            }

            public bool IsDBNull(string field)
            {
                return _reader.IsDBNull(field);
            }
        }

        /// <summary>
        /// Updates the table with a new record
        /// </summary>
        /// <param name="id">Updates a record based on the ID</param>
        /// <param name="updateParameters">Data parameters with the new data</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation</param>
        /// <returns>Returns the number of rows affected</returns>
        /// <exception cref="DataStoreException">Thrown when the operation fails</exception>
        public async Task<int> UpdateRecordAsync(IDbDataParameter id, IEnumerable<IDbDataParameter> updateParameters, CancellationToken cancellationToken)
        {
            if (updateParameters == null)
            {
                throw new ArgumentNullException(nameof(updateParameters));
            }

            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            string commandString = null;

            try
            {
                string updateValues = updateParameters.FormatParametersAndValues(",");

                using var connection = await GetConnectionAsync(cancellationToken);
                // Example: an id named Id with value 5 gives where Id = @idValue, bound as the
                // string "5"; a null value binds an empty string. The id name is used as given.
                commandString = $"update \"{TableName}\" set {updateValues} where {id.ParameterName} = @idValue";
                using var command = (SQLiteCommand)CreateCommand(connection, commandString);
                command.Parameters.AddWithValue("@idValue", id.Value?.ToString() ?? string.Empty);
                // The placeholders in the set clause are filled by AddParameterValues with the
                // same "," separator that formatted them.
                command.AddParameterValues(updateParameters, ",");
                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                string msg = $"Failed to update the data in database.";
                Log.Error(msg)
                    .Debug(ex, msg + (commandString != null ? " while executing command \"" + commandString + "\"" : ""));
                throw GetDataStoreException(ex, msg);
            }
        }

        public async Task<int> UpdateRecordAsync(IEnumerable<IDbDataParameter> indexParameters, IEnumerable<IDbDataParameter> updateParameters, CancellationToken cancellationToken)
        {
            // Cancellation is checked before argument validation and before any connection is
            // opened.
            cancellationToken.ThrowIfCancellationRequested();
            ArgumentNullException.ThrowIfNull(indexParameters);
            ArgumentNullException.ThrowIfNull(updateParameters);

            string commandText = null;
            try
            {
                // Each index parameter becomes a where term joined by AND, so a row is updated
                // only when all of them match.
                string indexValues = indexParameters.FormatParametersAndValues("AND");
                string updateValues = updateParameters.FormatParametersAndValues(",");

                using SQLiteConnection connection = await GetConnectionAsync(cancellationToken).ConfigureAwait(false);
                commandText = $"update \"{TableName}\" set {updateValues} where {indexValues}";
                using var command = (SQLiteCommand)CreateCommand(connection, commandText);
                command.AddParameterValues(indexParameters, "AND");
                command.AddParameterValues(updateParameters, ",");
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) 
            {
                string msg = $"Failed to update the data in database.";
                Log.Error(msg)
                    .Debug(ex, msg + (commandText != null ? " while executing command \"" + commandText + "\"" : ""));
                throw GetDataStoreException(ex, msg);
            }
        }


        /// <summary>
        /// Deletes a row from the table based on a single condition.
        /// </summary>
        /// <param name="id">condition parameter</param>
        /// <param name="operation">operation to be performed on the condition parameter. eg( =, >, >=, &lt;, &lt;=)</param>
        /// <param name="cancellationToken">Cancellation token to terminate the task</param>
        /// <returns>Returns the number of rows affected</returns>
        /// <exception cref="DataStoreException">Thrown when the operation fails</exception>
        public async Task<int> DeleteRecordAsync(IDbDataParameter id, string operation,
            IEnumerable<IDbDataParameter> conditionParameters,
            string conditionOperation,
            string conjunctiveOperator,
            CancellationToken cancellationToken)
        {
            // The id and condition parameters are rewritten in place, so after this call the
            // caller's objects hold canonicalized names and text values.
            if (id is not null)
            {
                id.ParameterName = id.ParameterName.Canonicalize();
                id.Value = id.Value.ToString().Canonicalize();
                operation.ValidateLogicalOperator();
            }

            if (conditionParameters is not null)
            {
                if (conditionOperation is null)
                {
                    throw new InvalidOperationException("Invalid operation provided to evaluate conditional expression");
                }
                // Only the exact uppercase strings AND and OR pass this check.
                if (conjunctiveOperator is null or not ("AND" or "OR"))
                {
                    throw new InvalidOperationException("Invalid conjunctive operator");
                }

                foreach (var condition in conditionParameters)
                {
                    condition.ParameterName = condition.ParameterName.Canonicalize();
                    condition.Value = condition.Value.ToString().Canonicalize();
                }

                conditionOperation.ValidateLogicalOperator();
                conjunctiveOperator.ValidateConjunctionParameter();
            }

            string commandText = null;
            try
            {
                object idValue = null;
                // Three statement shapes are possible: conditions with an optional leading id
                // term, the id alone, or no where clause. Example: id Id with ">" and AND gives
                // delete from "T" where Id > @idValue AND, followed by the formatted conditions.
                if (conditionParameters is not null && conditionOperation is not null)
                {
                    var values = conditionParameters.FormatParametersAndValues(conjunctiveOperator);
                    commandText = id is null
                        ? $"delete from \"{TableName}\" where {values}"
                        : $"delete from \"{TableName}\" where {id.ParameterName} {operation} @idValue {conjunctiveOperator} {values}";
                    idValue = id is null ? null : id.Value?.ToString() ?? string.Empty;
                }
                else if (id is not null && operation is not null)
                {
                    commandText = $"delete from \"{TableName}\" where {id.ParameterName} {operation} @idValue";
                    idValue = id.Value?.ToString() ?? string.Empty;
                }
                else
                {
                    // Reached when there are no conditions and no id-operation pair; this deletes
                    // every row of the table.
                    commandText = $"delete from \"{TableName}\"";
                }

                using var connection = await GetConnectionAsync(cancellationToken);
                using var command = (SQLiteCommand)CreateCommand(connection, commandText);
                // @idValue is bound only when the statement text contains it.
                if (idValue is not null)
                {
                    command.Parameters.AddWithValue("@idValue", idValue);
                }
                command.AddParameterValues(conditionParameters, conjunctiveOperator);
                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                string msg = $"Failed to delete the data from table {TableName}.";
                Log.Error(msg)
                    .Debug(ex, msg + (commandText != null ? " while executing command \"" + commandText + "\"" : ""));
                throw GetDataStoreException(ex, msg);
            }
        }

        /// <summary>
        /// Deletes a row from the table.
        /// </summary>
        /// <param name="id">row id</param>
        /// <param name="operation">operation to be performed on the data parameter. eg( =, >, >=, &lt;, &lt;=)</param>
        /// <param name="cancellationToken">Cancellation token to terminate the task</param>
        /// <returns>Returns the number of rows affected</returns>
        /// <exception cref="DataStoreException">Thrown when the operation fails</exception>
        public Task<int> DeleteRecordAsync(IDbDataParameter id, string operation, CancellationToken cancellationToken)
        {
            // With no conditions, this deletes by id and operation alone, or deletes every row
            // when id is null.
            return DeleteRecordAsync(id, operation, null, null, null, cancellationToken);
        }

        private DataStoreException GetDataStoreException(Exception ex, string msg)
        {
            // A SQLiteException is flattened into the message text with no inner exception; any
            // other exception is kept as the inner exception.
            if (ex is SQLiteException)
            {
                return new DataStoreException($"{msg}: {ex}");
            }
            else
            {
                return new DataStoreException(msg, ex);
            }
        }

        /// <summary>
        /// The table holds no connection of its own, so disposing only marks the instance as
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
