/*
 * Creates and runs the SQLite database behind the plugin, and caches the table objects handed to
 * callers as opaque handles. The SQLiteDataStore constructor runs the whole startup synchronously:
 * it removes symbolic links or stray files on the database path, checks and sets access rules,
 * runs an integrity check and compares the reference table with the real tables, backs up and
 * recreates the file when either check fails, vacuums a large file, and then opens or creates the
 * reference table. Every user table made through CreateTableAsync gets a row in that reference
 * table holding its version as a dotted string, and GetExistingTableAsync reads that row back to
 * decide whether a table exists and at which version. Connections are opened per call from one
 * pooled connection string, so the instance holds no open connection between calls. TableRefCache
 * wraps a RegisteredObjectTable so callers hold only RegisteredObject handles.
 */
using System.Data;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;

namespace Torritix.TechHub.DataManager;

using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Sdk.Common.Utilities;
using Sdk.Common.Utilities.Extensions;
using Sdk.Common.Utilities.Helpers;
using Sdk.Common.Utilities.Logging;

public sealed partial class DataStorePlugin
{
    /// <summary>
    /// Only SQLite has an implementation here; CreateDataStore throws a DataStoreException for the
    /// other members.
    /// </summary>
    public enum DataStoreType { SQLite, ODBC, OleDb, Oracle, }
    
    private static class DataStoreFactory
    {
        /// <summary>
        /// For SQLite, building the store opens, verifies and prepares the database file, so this
        /// call can block for a while and throw a DataStoreException.
        /// </summary>
        public static IDataStore CreateDataStore(DataStoreType dataStoreType, string dataSource, int version,
                                                 IDtpLog log)
        {
            switch (dataStoreType) {
                case DataStoreType.SQLite:
                    return new SQLiteDataStore(dataSource, version, log);
                default:
                    // Any value that gets past EnumValidator still ends in the DataStoreException
                    // below, because only the SQLite case returns a store.
                    EnumValidator.Validate(dataStoreType);
                    throw new DataStoreException($"No data store is implemented for {dataStoreType}");
            }
        }

        /// <summary>
        /// Numbering starts at 1, so default(FileCheckBehavior), which is 0, is neither member;
        /// DeleteFileSystemItemImpl treats every value other than Delete, including 0, like Ignore
        /// and only logs a warning.
        /// </summary>
        internal enum FileCheckBehavior { Ignore = 1, Delete = 2 }

        /// <summary>
        /// Makes two attempts: the first resets access rules through AclHelper (recursively for a
        /// directory) and then deletes; if anything in it throws, the error is logged and a second
        /// attempt deletes without touching the rules. Only an exception from the second attempt
        /// reaches the caller.
        /// </summary>
        internal static void DeleteFileSystemItem(string path, FileCheckBehavior behavior, IDtpLog log)
        {
            // With any behavior other than Delete this logs a warning and returns, so both
            // attempts do nothing and the item stays in place.
            void DeleteFileSystemItemImpl(string t, FileCheckBehavior v, bool takeOwnership)
            {
                if (v != FileCheckBehavior.Delete) {
                    log.Warning($"Access rule check failed but behavior is {v}");
                    return;
                }

                // File.GetAttributes works for files and directories alike and throws when the
                // path does not exist; the Directory flag decides between a recursive directory
                // delete and a single file delete.
                var attr = File.GetAttributes(t);
                if (attr.HasFlag(FileAttributes.Directory)) {
                    if (takeOwnership) {
                        TakeOwnership(new DirectoryInfo(t));
                    }
                    // The recursive flag makes this remove every file and subdirectory under the
                    // path as well.
                    Directory.Delete(t, true);
                    log.Info("Deleted untrusted directory");
                    return;
                }

                if (takeOwnership) {
                    AclHelper.SetAccessRules(new FileInfo(t));
                }

                File.Delete(t);
                log.Info("Deleted untrusted file");
            }

            void TakeOwnership(DirectoryInfo root)
            {
                foreach (var subDir in root.EnumerateDirectories()) {
                    TakeOwnership(subDir);
                }

                foreach (var file in root.EnumerateFiles()) {
                    AclHelper.SetAccessRules(file);
                }
                AclHelper.SetAccessRules(root);
            }

            // The return means the second attempt only runs after the first attempt has thrown.
            try {
                DeleteFileSystemItemImpl(path, behavior, takeOwnership: true);
                return;
            }
            catch (Exception e) {
                var msg = "Failed to delete untrusted DB path.";
                log.Error(msg)
                   .Debug(e, $"{msg} ({path})");
                log.Error(msg)
                   .Debug("Try the following way alternatively.");
            }

            try {
                DeleteFileSystemItemImpl(path, behavior, takeOwnership: false);
            }
            catch (Exception e) {
                var msg = "Still failed to delete untrusted DB path.";
                log.Error(msg)
                   .Debug(e, $"{msg} ({path})");
                // Rethrows the exception from the second attempt with its stack trace; the first
                // attempt's exception was only logged.
                throw;
            }
        }

        /// <summary>
        /// All of its state except ReferenceTable is fixed by the end of construction, and each
        /// operation opens its own connection from _connectionString. Dispose only sets a flag.
        /// </summary>
        private class SQLiteDataStore : DebugExProperty, IDataStore
        {
            /// <summary>
            /// The maximum recommended size of the database.
            /// </summary>
            private const int MaximumDatabaseSizeBeforeOptimization = 1 << 30;   // one gigabyte

            /// <summary>
            /// With Delete, a database folder or file whose access-rule check fails is removed
            /// instead of kept, and the startup code then recreates it.
            /// </summary>
            private const FileCheckBehavior CurrentFileCheckBehavior = FileCheckBehavior.Delete;

            /// <summary>
            /// Name of the internal bookkeeping table that maps each user table name to its
            /// version; the reference table never appears as a row in itself.
            /// </summary>
            private const string RefTableName          = "5600d978-2148-4700-a8a3-a6493afb72e7";
            private const string RefTableNameColumn    = "TableName";
            private const string RefTableVersionColumn = "TableVersion";
            
            /// <summary>
            /// Full path of the database file; its parent directory is the folder that CleanupPath
            /// and SetOrCreateDbDirectory manage.
            /// </summary>
            public string DataSource { get; init; }
            public int    Version    { get; init; }

            private readonly IDtpLog                 _log;
            /// <summary>
            /// Kept so that OptimizeDbAsync can copy DataSource, Version and JournalMode into a
            /// separate connection string with pooling turned off.
            /// </summary>
            private readonly SQLiteConnectionStringBuilder _connectionStringBuilder;
            private readonly string                        _connectionString;

            private bool _disposedValue;

            /// <summary>
            /// Null until the end of CreateDatabaseAsync. Creating the reference table itself does
            /// not touch it, because CreateNewTableAsync skips UpdateReferenceTableAsync for
            /// RefTableName, and DeleteTableAsync and UpdateReferenceTableAsync rely on it
            /// afterwards.
            /// </summary>
            private IDataTable ReferenceTable;

            public SQLiteDataStore(string dataSource, int version, IDtpLog log)
                            : base(log)
            {
                _log              = log;
                DataSource        = dataSource;
                Version           = version;
                // Pooling keeps connections open for reuse, WAL journal mode lets readers and a
                // writer work at the same time, and BusyTimeout of 30_000 ms makes a locked
                // database be retried for up to 30 seconds before a busy error.
                _connectionStringBuilder = new SQLiteConnectionStringBuilder {
                    DataSource  = DataSource,
                    Version     = Version,
                    Pooling     = true,
                    JournalMode = SQLiteJournalModeEnum.Wal, // default-off, best for performance
                    BusyTimeout = 30_000,
                };
                _connectionString = _connectionStringBuilder.ConnectionString;
                _log.Debug("Connection String = " + _connectionString);

                try {
                    // Task.Wait reports failures as an AggregateException, which is not a
                    // DataStoreException, so the handler below wraps it in one.
                    CreateDatabaseAsync(CancellationToken.None).Wait();
                }
                catch (Exception e) when (e is not DataStoreException)
                {                    
                    throw new DataStoreException(e);
                }
            }

            public async Task<IDataTable> CreateTableAsync(string                      tableName,
                                                           VersionInfo                 tableVersion,
                                                           IEnumerable<ColumnInfo> tableSchema,
                                                           CreationDisposition         creationDisposition,
                                                           CancellationToken           ct)
            {
                
                // Checks the disposition before any database access, so an undefined value fails
                // without side effects.
                EnumValidator.Validate(creationDisposition);
                try {
                    ValidateTableAndSchema(tableName, tableVersion, tableSchema);
                    // Null means either that SQLite has no such table or that the reference table
                    // has no row for it; both lead to the creation path.
                    var existingTable = await GetExistingTableAsync(tableName, ct);

                    // The reference table is opened as it stands, without comparing version or
                    // schema. For other tables, && short-circuits, so the schema is only read from
                    // the database when the versions are already equal.
                    if (existingTable is not null) {
                        // special check for the reference or special table
                        if ((tableName == RefTableName ||
                             // other tables are compared with version and schema
                             ( existingTable.TableVersion == tableVersion &&
                               await IsSchemaIdenticalAsync(tableName, tableSchema, ct)
                             ))) {
                            // need to open the existing table instead - note: positive determination is implied
                            return await OpenTableAsync(tableName, tableVersion, tableSchema, ct);
                        }
                        
                        // table already exists but version or schema is different
                        switch (creationDisposition) {
                            // Both OrFail cases land here only on a mismatch, because a matching
                            // table was already opened above.
                            case CreationDisposition.OpenExistingTableOrFail:
                            case CreationDisposition.CreateNewTableOrFail:
                            {
                                throw ExceptionExtension.CreateExceptionAndLog<SchemaMismatchException>(
                                        "Failure while creating or opening requested table",
                                        _log,
                                        $"The Table {tableName} already exists with different schema and/or version " +
                                        $"(version: {tableVersion}) than specified");
                            }

                            // No return here: after the drop, control falls through to
                            // CreateNewTableAsync below.
                            case CreationDisposition.DropExistingAndCreateNewTable:
                                _log.Info($"Table {tableName} already exists, dropping it, as requested");
                                await DeleteTableAsync(existingTable.TableName, ct);
                                break;
                        }
                    }
                    
                    // Only a missing table reaches this check with OpenExistingTableOrFail, since
                    // mismatches under that disposition already threw and drops only happen under
                    // DropExistingAndCreateNewTable.
                    if (creationDisposition == CreationDisposition.OpenExistingTableOrFail)
                        throw ExceptionExtension.CreateExceptionAndLog<DataStoreException>(
                            "Cannot open a table that does not exist",
                            _log,
                            $"Table {tableName} with provided schema and version: {tableVersion} does not exist");

                    return await CreateNewTableAsync(tableName, tableVersion, tableSchema, ct);
                }
                catch (Exception e) when (e is not DataStoreException)
                {
                    // Turns validation errors such as ArgumentNullException or
                    // InvalidOperationException, and SQLite errors, into DataStoreException, so
                    // callers deal with one exception type.
                    throw new DataStoreException(e);
                }
            }

            /// <summary>
            /// Drops the table inside a transaction and then removes its row from the reference
            /// table. The argument check sits outside the try, so a blank name raises a plain
            /// ArgumentNullException.
            /// </summary>
            public async Task DeleteTableAsync(string tableName, CancellationToken ct)
            {
                if (string.IsNullOrWhiteSpace(tableName)) {
                    throw new ArgumentNullException(nameof(tableName));
                }

                try {
                    var        table      = await GetExistingTableAsync(tableName, ct);
                    using var connection = await GetConnectionAsync(ct);
                    await using var transaction = await connection.BeginTransactionAsync(ct);
                    try {
                        // Doubling embedded double quotes keeps the identifier intact inside the
                        // quoted DROP statement: a name a"b becomes "a""b".
                        var escapedName = table.TableName.Replace("\"", "\"\"");
                        await using var command = (SQLiteCommand)table.CreateCommand(connection, @$"Drop Table ""{escapedName}""");
                        await command.ExecuteNonQueryAsync(ct);
                        await transaction.CommitAsync(ct);
                        // NOTE: we explicitly didn't revoke that table object, because a client
                        //       might hold that reference still, validity is checked when used to
                        //       access a table object from this data store.
                        var parameter = CreateParameter(RefTableNameColumn, table.TableName);
                        // The table name is the reference table's primary key, so exactly one row
                        // must be removed; zero or several rows count as failure.
                        if (await ReferenceTable.DeleteRecordAsync(parameter, "=", ct) != 1) {
                            const string msg = "Failed to remove the table entry from reference table";
                            _log.Error(msg).Debug($"{msg}, table {table.TableName}");
                            throw new DataStoreException(msg);
                        }

                        _log.Info("Successfully dropped table " + tableName);
                    }
                    catch (Exception e) {
                        _log.Error("Failed to delete table " + table.TableName)
                            .Debug(e);
                        await transaction.RollbackAsync(ct);
                        throw;
                    }
                }
                catch (Exception e) when (e is not DataStoreException)
                {                    
                    throw new DataStoreException(e);
                }
            }

            /// <summary>
            /// The format must match exactly, with three fractional digits and no offset;
            /// AssumeUniversal reads the value as UTC, which matches the way CreateParameter writes
            /// DateTimeOffset values.
            /// </summary>
            public DateTimeOffset ParseDateTimeDbFormat(string value)
            {
                if (!DateTimeOffset.TryParseExact(value, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture,
                      DateTimeStyles.AssumeUniversal, out var result))
                    throw new DataStoreException($"Failed to parse {value} as a DateTimeOffset");

                return result;
            }

            /// <summary>
            /// For DbType.DateTimeOffset the value is stored as UTC text in the fixed format
            /// yyyy-MM-dd HH:mm:ss.fff, so stored values compare and sort as strings in time order
            /// and ParseDateTimeDbFormat can read them back. Strings go through ParseToUtcTime and
            /// DateTimeOffset values through UtcDateTime; any other value type throws. Values for
            /// other DbTypes pass through unchanged.
            /// </summary>
            public IDbDataParameter CreateParameter(string name, object? value, DbType dbType)
            {
                try {
                    if (value is not null) {
                        if (dbType == DbType.DateTimeOffset) {
                            if (value is string parsedValue) {
                                var converted = parsedValue.ParseToUtcTime();

                                value = converted.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                            }
                            else if (value is DateTimeOffset runtimeValue) {
                                // UtcDateTime shifts to UTC first: a value of 12:00:00 at offset
                                // +02:00 is written as 10:00:00.000 of the same day.
                                value = runtimeValue.UtcDateTime.ToString(@"yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                            }
                            else {
                                // Caught by the handler below and wrapped in a DataStoreException
                                // that names the parameter, the type and the value.
                                throw new ArgumentException(
                                    $"Saving as {DbType.DateTimeOffset} requires a valid {nameof(DateTimeOffset)} or a " +
                                    $"string already formatted as {@"yyyy-MM-dd HH:mm:ss.fff"}");
                            }
                        }
                    }
                    
                    // A null value becomes DBNull.Value, which is bound as SQL NULL.
                    return new DataStoreParameter {
                        ParameterName = name,
                        DbType        = dbType,
                        SourceVersion = DataRowVersion.Current,
                        Value         = value ?? DBNull.Value
                    };
                }
                catch (Exception e) {
                    throw new DataStoreException(
                        $"Cannot create parameter {name} with DB type {dbType} and value {value ?? "null"}", e);
                }
            }

            public IDbDataParameter CreateParameter(string name, string value)
                => CreateParameter(name, value, DbType.String);

            public IDbDataParameter CreateParameter(string name, int value)
                => CreateParameter(name, value, DbType.Int32);

            public IDbDataParameter CreateParameter(string name, byte[] value)
                => CreateParameter(name, value, DbType.Binary);

            public IDbDataParameter CreateParameter(string name, Guid value)
                => CreateParameter(name, value, DbType.Guid);

            /// <summary>
            /// The value is formatted to a string first, so the general overload takes its string
            /// branch and runs it through ParseToUtcTime before formatting it again.
            /// </summary>
            public IDbDataParameter CreateParameter(string name, DateTimeOffset value)
                => CreateParameter(name, value.UtcDateTime.ToString(@"yyyy-MM-dd HH:mm:ss.fff",
                                                                    CultureInfo.InvariantCulture),
                                   DbType.DateTimeOffset);

            /// <summary>
            /// The TimeSpan is passed through unchanged with DbType.Time; only DateTimeOffset
            /// values are reformatted.
            /// </summary>
            public IDbDataParameter CreateParameter(string name, TimeSpan value)
                => CreateParameter(name, value, DbType.Time);

            /// <inheritdoc/>
            public IDbCommand CreateCommand(IDbConnection connection, string commandText)
                => new SQLiteCommand(commandText, connection as SQLiteConnection);

            /// <inheritdoc/>
            public async Task OptimizeDbAsync(int sizeThreshold, CancellationToken ct)
            {
                // Uses the same file, version and journal mode as the pool, but with Pooling off,
                // so disposing this connection closes its file handle instead of returning it to
                // the pool.
                async Task<SQLiteConnection> CreateSpecialConnectionAsync(CancellationToken ct)
                {
                    var specialConnectionStringBuilder = new SQLiteConnectionStringBuilder
                    {
                        DataSource = _connectionStringBuilder.DataSource,
                        Version = _connectionStringBuilder.Version,
                        // important to avoid more accesses to the Data Store!
                        Pooling = false,
                        JournalMode = _connectionStringBuilder.JournalMode
                    };
                    var connection = new SQLiteConnection(specialConnectionStringBuilder.ConnectionString);
                    await connection.OpenAsync(ct);
                    return connection;
                }

                // Clears every pool and forces finalization before and after VACUUM so that no
                // other SQLiteConnection still holds the file while it is rebuilt or moved
                // afterwards.
                async Task VacuumAsync(CancellationToken ct)
                {
                    // should remove the read-locks previously imposed by readers
                    SQLiteConnection.ClearAllPools();
                    // WaitForPendingFinalizers lets finalizers of unreferenced connections run,
                    // releasing handles that were never disposed.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // Vacuum requires DB to be in "Auto-Commit" mode
                    // (usually it is, but when it's not, it would yield an exception)
                    await using (var connection = await CreateSpecialConnectionAsync(ct)) {
                        // VACUUM rebuilds the file without its free pages; it cannot run inside an
                        // open transaction.
                        await using var command    = (SQLiteCommand)CreateCommand(connection, "vacuum");
                        await command.ExecuteNonQueryAsync(ct);
                    }

                    // whenever there's a SQLiteConnection alive, the DB file is blocked for changes!
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                try {
                    // Zero is allowed and means vacuum at any size, since every file length is at
                    // least 0.
                    if (sizeThreshold < 0)
                        throw new ArgumentOutOfRangeException(nameof(sizeThreshold),
                                                              "Must be greater or equal to zero");

                    // FileInfo.Length throws FileNotFoundException when the database file does not
                    // exist.
                    var size = new FileInfo(DataSource).Length;
                    // Example: with the 1 << 30 threshold (1,073,741,824 bytes) used at startup, a
                    // 500,000,000-byte file returns here without vacuuming.
                    if (size < sizeThreshold)
                        return;

                    var timer = new Performance();
                    await timer.MeasureExecution(async () => await VacuumAsync(ct));

                    var newSize = new FileInfo(DataSource).Length;
                    // No change in size means there is nothing to report.
                    if (size == newSize)
                        return;

                    // Example: 2,000,000 bytes shrinking to 1,500,000 gives 100 * 500,000 /
                    // 2,000,000 = 25.0 %.
                    var reduction = 100.0 * (size - newSize) / size;
                    _log.Info($"The database was reduced by {reduction:0.0} % ({size:n0} -> {newSize:n0}) in " +
                              $"{timer.ExecutionTimeSpan.TotalMilliseconds:N0}ms");
                } 
                catch (Exception x) {
                    // Logs and rethrows; during construction the exception ends up wrapped by the
                    // constructor's handler.
                    _log.Error("Error while optimizing the database").Debug(x);
                    throw;
                }
            }

            /// <summary>
            /// The order matters: the path must be cleaned before the folder is created, the file
            /// verified or recreated before it is vacuumed, and the reference table opened last,
            /// once the file is final.
            /// </summary>
            private async Task CreateDatabaseAsync(CancellationToken ct)
            {
                // cleanup that...
                CleanupPath();
                SetOrCreateDbDirectory();

                await CreateUpdateOrCleanupDb(ct);
                await OptimizeDbAsync(MaximumDatabaseSizeBeforeOptimization, ct);
                // reference table must exist
                ReferenceTable = await CreateOrOpenReferenceTableAsync(CancellationToken.None);
            }

            /// <summary>
            /// A symlinked folder is deleted and nothing else is checked, because
            /// SetOrCreateDbDirectory then recreates it. A regular file sitting where the folder
            /// should be is deleted; FileInfo.Exists is false for a directory, so a real folder is
            /// kept. Only then is the database file itself removed if it is a symlink.
            /// </summary>
            private void CleanupPath()
            {
                var dbPath = Path.GetDirectoryName(DataSource)!;
                if (RemoveIfSymlink(new DirectoryInfo(dbPath)))
                    return;

                var dbFile = new FileInfo(dbPath);
                if (dbFile.Exists)
                {
                    _log.Error($@"Removing the file ""{dbFile.FullName}"".");
                    dbFile.Delete();
                    return;
                }

                RemoveIfSymlink(new FileInfo(DataSource));
            }

            /// <summary>
            /// Returns true only when the item was a link and was deleted, which tells CleanupPath
            /// to stop.
            /// </summary>
            private bool RemoveIfSymlink(FileSystemInfo fi)
            {
                if (!fi.IsSymLink()) return false;
                _log.Error($@"Removing the {(fi is FileInfo ? "file" : "folder")} ""{fi.FullName}"" reparse point.");
                fi.Delete();
                return true;
            }

            /// <summary>
            /// Each call opens a new connection that the caller must dispose; because of pooling,
            /// disposing usually hands it back to the pool instead of closing the file.
            /// </summary>
            private async Task<SQLiteConnection> GetConnectionAsync(CancellationToken ct)
            {
                     SQLiteConnection connection = new(_connectionString);
                     await connection.OpenAsync(ct);
                     return connection;
            }

            private static IEnumerable<string> ConvertTypesToSQLiteTypes(IEnumerable<Type> types)
            {
                return types.Select(ToSqlType)
                            .ToList();
            }

            /// <summary>
            /// Matches on Type.Name, so typeof(long) gives Int64 and maps to INTEGER, and byte[]
            /// gives Byte[] and maps to BLOB. Types not listed, such as UInt64 or Char, throw a
            /// DtpException. IsSchemaIdenticalAsync compares the type text SQLite reports with this
            /// same mapping, so both sides must stay in step.
            /// </summary>
            private static string ToSqlType(Type type)
            {
                return type.Name switch
                {
                    nameof(SByte) or nameof(Int16) or nameof(Int32) or nameof(Int64)
                        or nameof(Byte) or nameof(UInt16) or nameof(UInt32)
                        or nameof(Boolean) => "INTEGER",
                    nameof(Single) or nameof(Double) => "REAL",
                    nameof(Guid) or nameof(String) or nameof(Version) or nameof(TimeSpan)
                        or nameof(DateTime)
                        or nameof(DateTimeOffset) => "TEXT",
                    "Byte[]" => "BLOB",
                    _ => throw new DtpException($"Unexpected .NET type!"),
                };
            }

            /// <summary>
            /// The name column is the primary key, so each table has at most one row, and versions
            /// are stored as dotted strings.
            /// </summary>
            private async Task<IDataTable> CreateOrOpenReferenceTableAsync(CancellationToken ct)
            {
                var refTableColumns
                    = new ColumnInfo[]
                        {
                            new(RefTableNameColumn, typeof(string), ColumnConstraint.PrimaryKey),
                            new(RefTableVersionColumn, typeof(string), ColumnConstraint.NotNull)
                        };
                // Although the disposition asks for a drop, CreateTableAsync opens the reference
                // table whenever it already exists, so its rows survive and it is only created
                // when missing.
                return await CreateTableAsync(RefTableName,
                                               new(0, 0, 0, 2),
                                               refTableColumns,
                                               CreationDisposition.DropExistingAndCreateNewTable,
                                               ct);
            }

            private async Task UpdateReferenceTableAsync(string tableName,
                                                         VersionInfo ti,
                                                         CancellationToken ct)
            {
                if (tableName == RefTableName) {
                    // not allowed to be added!
                    throw new ArgumentException(@"The reference table cannot be added", nameof(tableName));
                }

                var parameter = CreateParameter(RefTableNameColumn, tableName);
                await ReferenceTable.DeleteRecordAsync(parameter, "=", ct);
                var version   = $"{ti.Major}.{ti.Minor}.{ti.Build}.{ti.Revision}";
                var parameters = new[] {
                    CreateParameter(RefTableNameColumn, tableName),
                    CreateParameter(RefTableVersionColumn, version)
                };
                var created = await ReferenceTable.CreateRecordAsync(parameters, ct);
                
                // Exactly one inserted row is expected; anything else aborts with a
                // DataStoreException.
                if (created != 1) {
                    const string msg = $"Failed to update the reference table";
                    _log.Error(msg).Trace($"{msg} for table {tableName}");
                    throw new DataStoreException(msg);
                }
            }

            /// <summary>
            /// Checks the SQLite catalog first and then looks for the name in the reference table.
            /// The reference table gets a fixed version without a lookup; for any other table the
            /// stored version string becomes the returned object's version.
            /// </summary>
            private async Task<IDataTable?> GetExistingTableAsync(string            tableName,
                                                                  CancellationToken ct)
            {
                var tableExists = await TableExistsAsync(tableName, ct);
                if (!tableExists) return null;

                // special treatment for reference table
                if (tableName.Equals(RefTableName))
                    return new DataTable(tableName, new(0, 0, 0, 1), _connectionString, _log);

                try {
                    // Reads the whole reference table and scans it row by row; the table holds one
                    // row per user table.
                    var commandText = $"Select * from '{RefTableName}'";
                    await using var connection = await GetConnectionAsync(ct);
                    await using var command    = new SQLiteCommand(commandText, connection);
                    using var       set        = new DataSet();
                    using var       adapter    = new SQLiteDataAdapter(command);
                    _ = adapter.Fill(set, RefTableName);
                    var table = set.Tables[0];
                    // An empty reference table means no user table is registered, so null is
                    // returned.
                    if (table?.Rows is null || table.Rows.Count <= 0 || table.Rows[0] is null) {
                        _log.Debug($"{tableName} does not exist");
                        return null;
                    }

                    foreach (var row in table.Rows.Cast<DataRow>())
                    {
                        var versionInfo = new VersionInfo(0, 0, 0, 1);
                        if (row.Field<string>(RefTableNameColumn)!
                               .Equals(tableName)) {
                            var versionString
                                = row.Field<string>(RefTableVersionColumn);
                            var versions
                                = versionString?.Split(".");
                            if (versions is null) {
                                throw new DataStoreException("Version present in database shouldn't be null");
                            }

                            versionInfo = new(int.Parse(versions[0]),
                                              int.Parse(versions[1]),
                                              int.Parse(versions[2]),
                                              int.Parse(versions[3]));
                            _log.Trace($@"Table {tableName} already exists with version: {versionString}");
                            return new DataTable(tableName, versionInfo, _connectionString, _log);
                        }
                        // Cancellation is checked after each row that does not match.
                        ct.ThrowIfCancellationRequested();
                    }

                    _log.Debug($@"{tableName} does not exist in the {RefTableName} reference table.");
                    return null;
                }
                catch (Exception e) {
                    _log.Error("Failed to check if " + tableName + " exists").Debug(e);
                    // NOTE: exception needs to propagate!
                    throw;
                }
            }

            /// <summary>
            /// Opens a dedicated connection just for the catalog query and disposes it in finally,
            /// whatever the query does.
            /// </summary>
            private async Task<bool> TableExistsAsync(string tableName, CancellationToken ct)
            {
                var connection = new SQLiteConnection(_connectionString);
                try {
                    await connection.OpenAsync(ct);
                    return TableExists(tableName, connection);
                }
                finally {
                    connection?.Dispose();
                }
            }

            /// <summary>
            /// Lists the names of all tables from sqlite_schema and compares them with
            /// string.Equals, which is ordinal and case-sensitive.
            /// </summary>
            private bool TableExists(string tableName, SQLiteConnection connection)
            {
                try {
                    var commandText = "Select name from 'sqlite_schema' Where type = 'table' Order by name";
                    using var command = new SQLiteCommand(commandText, connection);
                    using var set = new DataSet();
                    using var adapter = new SQLiteDataAdapter(command);
                    var rows = adapter.Fill(set, "sqlite_schema");
                    // A database with no tables at all gives zero rows and returns false at once.
                    if (rows < 1) {
                        return false;
                    }

                    foreach (var row in set.Tables[0].Rows.Cast<DataRow>())
                    {
                        var str = row.Field<string>("name");
                        if (str.Equals(tableName) ||
                            (str.Equals(RefTableName) &&
                             RefTableName.Equals(tableName))) {
                            return true;
                        }
                    }

                    return false;
                }
                catch (Exception e) {
                    _log.Error("Failed to check if " + tableName + " exists").Debug(e);
                    // NOTE: exception needs to propagate!
                    throw;
                }
            }

            /// <summary>
            /// Throws ArgumentNullException for a blank name, a null or blank version, or a null or
            /// empty schema; throws InvalidOperationException for more than one PrimaryKey column;
            /// each column's type is then checked by SQLiteHelper.ValidateColumnType.
            /// </summary>
            private static void ValidateTableAndSchema(string                   tableName,
                                                       VersionInfo              tableVersion,
                                                       IEnumerable<ColumnInfo>? tableSchema)
            {
                if (string.IsNullOrWhiteSpace(tableName)) {
                    throw new ArgumentNullException(nameof(tableName));
                }

                if (string.IsNullOrWhiteSpace(tableName)) {
                    throw new ArgumentException(@"Table name cannot be empty or whitespace", nameof(tableName));
                }
                if (tableVersion is null || string.IsNullOrWhiteSpace(tableVersion.ToString())) {
                    throw new ArgumentNullException(nameof(tableVersion));
                }

                // `?.Any() != true` covers both cases: null gives null, which is not true, and an
                // empty sequence gives false.
                if (tableSchema?.Any() != true) {
                    throw new ArgumentNullException(nameof(tableSchema));
                }

                tableName = SQLiteHelper.Canonicalize(tableName);
                var primaryKeyColumns = tableSchema
                                       .Where(p => p.Constraint == ColumnConstraint.PrimaryKey)
                                       .Count();
                // Only a single-column primary key is supported: a schema with two PrimaryKey
                // columns is rejected before any SQL runs.
                if (primaryKeyColumns > 1) {
                    throw new InvalidOperationException("A table cannot have more than one primary key.");
                }

                foreach (var column in tableSchema) {
                    SQLiteHelper.ValidateColumnType(column.Type);
                }
            }

            private async Task<bool> IsSchemaIdenticalAsync(string                        tableName,
                                                            IEnumerable<ColumnInfo> tableSchema,
                                                            CancellationToken             ct)
            {
                var connection = await GetConnectionAsync(ct);
                try {
                    await using var command = new SQLiteCommand();
                    command.Connection = connection;
                    // NOTE: table name argument in pragma command may be schema qualified, like schema.table,
                    // this can be useful for special cases (special tables), but not supported now!
                    command.CommandText = "SELECT * FROM pragma_table_info(@tableName)";
                    command.Parameters.AddWithValue("@tableName", tableName);

                    // get existing table's schema
                    await using var reader = await command.ExecuteReaderAsync();
                    var columnCount = 0;
                    while (await reader.ReadAsync()) {
                        var columnName = reader.GetString("name");
                        // ensure expected database and column name
                        var expected = tableSchema.FirstOrDefault(o => o.Name == columnName);
                        if (expected is null) {
                            _log.Error($"The {tableName} table contains the unknown {columnName} column.");
                            return false;
                        }

                        // ensure expected type and constraint
                        var expectedType = reader.GetString("type");
                        if (expectedType != ToSqlType(expected.Type)) {
                            _log.Error($"Unexpected {expectedType} type for column {columnName} in the {tableName} table.");
                            return false;
                        }

                        // The pk value is the column's position in the primary key, counted from
                        // 1; with only single-column keys allowed, 1 marks the key column.
                        var primaryKey = reader.GetInt32("pk") == 1;
                        if (primaryKey != (expected.Constraint == ColumnConstraint.PrimaryKey)) {
                            _log.Error($@"Unexpected {(primaryKey ? "non PRIMARY KEY" : "PRIMARY KEY")} for column {columnName} in the {tableName} table.");
                            return false;
                        }

                        var notNull = reader.GetInt32("notnull") == 1;
                        // A key column reported as nullable is accepted only when it is named ID
                        // (in any case) with type long; otherwise an InvalidConstraintException
                        // propagates instead of returning false.
                        if (primaryKey && !notNull) {
                            if (columnName.ToUpper() != "ID" || expected.Type != typeof(long))
                                throw new InvalidConstraintException("Primary Key has to be not null");
                        }
                        // For columns outside the key, NOT NULL in the table must match a NotNull
                        // or NotNullUnique constraint: a column declared NotNull that allows NULL
                        // in the table returns false.
                        if (!primaryKey && (notNull != (expected.Constraint is ColumnConstraint.NotNull or ColumnConstraint.NotNullUnique))) {
                            _log.Error($"Unexpected {(notNull ? "NOT NULL" : "NULL")} for column {columnName} in the {tableName} table.");
                            return false;
                        }

                        ++columnCount;
                    }

                    var expectedCount = tableSchema.Count();
                    // Example: three matching columns in the table against four in the schema
                    // returns false here.
                    if (columnCount != expectedCount) {
                        _log.Error($@"Incorrect amount of columns in the {tableName} table (existing: {columnCount} expected: {expectedCount}");
                        return false;
                    }

                    // ensure unique columns match
                    var uniqueColumns = tableSchema.Where(c => c.Constraint is ColumnConstraint.Unique or ColumnConstraint.NotNullUnique)
                                                   .Select(c => c.Name);
                    // Only runs when the schema declares unique columns; each column that the
                    // database reports in a UNIQUE constraint index must be declared Unique or
                    // NotNullUnique.
                    if (uniqueColumns.Any())
                    {
                        foreach (var uniqueDbColumn in await GetUniqueColumnsAsync(connection, tableName)) {
                            var foundColumn = uniqueColumns.FirstOrDefault(dbColumn => uniqueDbColumn == dbColumn);
                            if (foundColumn is null) {
                                _log.Error($@"The column {uniqueDbColumn} from the {tableName} table should be UNIQUE.");
                                return false;
                            }
                        }
                    }

                    _log.Verbose($"{tableName} schema is correct.");
                    return true;
                }
                catch (Exception e) {
                    _log.Error(e);
                    // NOTE: an error is no schema mismatch, the exception needs to propagate!
                    throw;
                }
                finally {
                    // Disposes the connection in finally, after the command and reader have been
                    // disposed by their using declarations.
                    connection?.Dispose();
                }
            }

            private async Task<List<string>> GetUniqueColumnsAsync(SQLiteConnection connection, string tableName)
            {
                var uniqueColumns = new List<string>();

                var uniqueIndexes = await GetUniqueIndexesAsync(connection, tableName);
                foreach (var uniqueIndex in uniqueIndexes) {
                    await using var command = new SQLiteCommand();
                    command.Connection = connection;
                    command.CommandText = "SELECT * FROM pragma_index_info(@uniqueIndex)";
                    command.Parameters.AddWithValue("@uniqueIndex", uniqueIndex);

                    await using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                        uniqueColumns.Add(reader.GetString("name"));
                }

                return uniqueColumns;
            }

            private static async Task<List<string>> GetUniqueIndexesAsync(SQLiteConnection connection,
                                                                          string           tableName)
            {
                await using var command = new SQLiteCommand();
                command.Connection = connection;
                // NOTE: table name argument in pragma command may be schema qualified, like schema.table,
                // this can be useful for special cases (special tables), but not supported now! 
                command.CommandText = "SELECT * FROM pragma_index_list(@tableName)";
                command.Parameters.AddWithValue("@tableName", tableName);

                await using var reader        = await command.ExecuteReaderAsync();
                var             uniqueIndexes = new List<string>();
                while (await reader.ReadAsync() &&
                       (reader.GetInt32("unique") == 1 && reader.GetString("origin") == "u")) {
                    uniqueIndexes.Add(reader.GetString("name"));
                }

                return uniqueIndexes;
            }

            /// <summary>
            /// Runs CREATE TABLE ... STRICT in a transaction, commits it, and then records the
            /// table's version in the reference table, except for the reference table itself.
            /// STRICT makes SQLite enforce the declared types, and ToSqlType only produces INTEGER,
            /// REAL, TEXT and BLOB, all of which strict tables accept.
            /// </summary>
            private async Task<IDataTable> CreateNewTableAsync(string                         tableName,
                                                               VersionInfo ti,
                                                               IEnumerable<ColumnInfo> columns,
                                                               CancellationToken ct)
            {
                var columnData = FormatColumnData(columns);
                _log.Verbose("Creating table " + tableName);
                using var connection = await GetConnectionAsync(ct);
                await using var transaction = await connection.BeginTransactionAsync(ct);
                try {
                    // Embedded double quotes are doubled so the name stays a single quoted
                    // identifier in the CREATE statement.
                    var escapedName = tableName.Replace("\"", "\"\"");
                    var createTableQuery = @$"CREATE TABLE ""{escapedName}"" ({string.Join(",", columnData)}) STRICT";
                    await using var command = new SQLiteCommand(createTableQuery, connection);

                    await command.ExecuteNonQueryAsync(ct);

                    // The reference row is written after the commit, through ReferenceTable rather
                    // than through this transaction's command.
                    await transaction.CommitAsync(ct);
                    if (tableName != RefTableName) {
                        await UpdateReferenceTableAsync(tableName, ti, ct);
                    }

                    _log.Verbose($"Table {tableName} created successfully");
                    return new DataTable(tableName, ti, _connectionString, _log);
                }
                catch (Exception e) {
                    _log.Error($"Failed to create {tableName}").Debug(e);
                    await transaction.RollbackAsync(ct);
                    throw;
                }
            }

            /// <summary>
            /// Generates the appropriate definitions to be used as part of the Create Table
            /// SQL command for the columns.
            /// </summary>
            /// <param name="tableSchema"></param>
            private static IEnumerable<string> FormatColumnData(IEnumerable<ColumnInfo> tableSchema)
            {
                // The SQL types are computed in the same order as the columns and paired with them
                // through the index i; ConvertTypesToSQLiteTypes builds a list, so an unsupported
                // type throws before any SQL runs.
                var types          = ConvertTypesToSQLiteTypes(tableSchema
                                                              .Select(s => s.Type));
                var columnInfos    = new List<string>(tableSchema.Count());
                var i              = 0;
                foreach (var column in tableSchema) {
                    // None adds nothing; any constraint not listed, such as Unique, is written as
                    // its enum name, so Unique becomes the SQL keyword Unique.
                    var info = column.Constraint switch {
                        ColumnConstraint.None          => string.Empty,
                        ColumnConstraint.PrimaryKey          => "Primary Key Not Null",
                        ColumnConstraint.NotNull             => "Not Null",
                        ColumnConstraint.NotNullUnique       => "Not Null Unique",
                        _                              => $"{column.Constraint}",
                    };
                    // Produces entries such as "Name" TEXT Not Null, with the canonicalized column
                    // name in double quotes.
                    var entry = @$"""{SQLiteHelper.Canonicalize(column.Name)}"" {types.ElementAt(i++)} {info}";
                    columnInfos.Add(entry);
                }

                return columnInfos;
            }

            /// <summary>
            /// Validates the arguments again and confirms the table exists, then returns an object
            /// carrying the requested version; the caller has already checked that it equals the
            /// stored one, except for the reference table.
            /// </summary>
            private async Task<IDataTable> OpenTableAsync(string                    tableName,
                                                          VersionInfo               version,
                                                          IEnumerable<ColumnInfo>   schema,
                                                          CancellationToken         ct)
            {
                ValidateTableAndSchema(tableName, version, schema);
                var existing = await GetExistingTableAsync(tableName, ct);
                if (existing is null) {
                    throw new InvalidOperationException("Attempting to open a table that doesn't exist");
                }

                return new DataTable(tableName, version, _connectionString, _log);
            }

            /// <summary>
            /// The integrity check's errors are logged and swallowed, so the result comes only from
            /// the connection's ResultCode, which RepairVerificationAsync then checks. The using
            /// declarations are disposed in reverse order after the return value is computed: the
            /// pools are cleared first, then the connection is disposed.
            /// </summary>
            private async Task<SQLiteErrorCode> GetDatabaseStatusAsync(CancellationToken ct)
            {
                // Dispose of all connections after Integrity Check, otherwise database access will not be available for entirely different Connection/DbContext.
                using var connection = new SQLiteConnection(_connectionString);
                // Pooling a database connection implies keeping at least one connection active, thus any requests result in active connections
                // In order to use the database or move the db file, it should be cleared of all pools and connections
                using var _ = new Disposable(SQLiteConnection.ClearAllPools);
                try {
                    await using var command = new SQLiteCommand(connection);
                    command.CommandText = "pragma quick_check";
                    
                    await connection.OpenAsync(ct);
                    // quick_check returns a single "ok" row for a sound file and otherwise one row
                    // per problem found; the loop stops at "ok" and logs every other row.
                    using var reader = command.ExecuteReader();

                    while (reader.Read()) {
                        var result = reader.GetString(0);
                        if (result.ToUpper() == "OK")
                        {
                            _log.Verbose("Database integrity check succeeded");
                            break;
                        }

                        _log.Error($"Database integrity check failed, status: {result}, resultCode: {connection.ResultCode()}");
                    }
                }
                catch (Exception e) {
                    _log.Error("Failed to check database integrity.").Trace(e);
                }

                return connection.ResultCode();
            }

            /// <summary>
            /// A false result from AclHelper only logs a warning, while an exception, for example
            /// for a missing path, is logged and rethrown to the startup code.
            /// </summary>
            private void SetAccessRules(string path)
            {
                try {
                    var attr = File.GetAttributes(path);
                    if (attr.HasFlag(FileAttributes.Directory)) {
                        if (!AclHelper.SetAccessRules(new DirectoryInfo(path))) {
                            _log.Warning($"Access rules for {path} not set");
                        }
                    } else {
                        if (!AclHelper.SetAccessRules(new FileInfo(path))) {
                            _log.Warning($"Access rules for {path} not set");
                        }
                    }
                }
                catch (Exception e) {
                    _log.Error("Failed to set access controls!")
                        .Debug(e, path);
                    throw;
                }
            }

            /// <summary>
            /// If AclHelper reports wrong rules, or the check itself throws, the item goes to
            /// DeleteFileSystemItem, which removes it only under FileCheckBehavior.Delete;
            /// exceptions from that deletion propagate.
            /// </summary>
            private void CheckAccessRules(string path, FileCheckBehavior behavior)
            {
                try {
                    var attr = File.GetAttributes(path);
                    if (attr.HasFlag(FileAttributes.Directory)) {
                        if (!AclHelper.CheckAccessRules(new DirectoryInfo(path), 
                            s => _log.Debug(path + ":\n" + s)))
                        {
                            DataStoreFactory.DeleteFileSystemItem(path, behavior, _log);
                        }
                    } else {
                        if (!AclHelper.CheckAccessRules(new FileInfo(path), 
                            s => _log.Debug(path + ":\n" + s)))
                        {
                            DataStoreFactory.DeleteFileSystemItem(path, behavior, _log);
                        }
                    }   
                }
                catch (Exception e) {
                    _log.Error("Failed to check access controls!")
                        .Debug(e, path);
                    DataStoreFactory.DeleteFileSystemItem(path, behavior, _log);
                }
            }

            #region IDisposable
            /// <summary>
            /// Only sets the flag, because the store keeps no open connection between calls.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!_disposedValue) {
                    _disposedValue = true;
                }
            }
            
            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }
            #endregion

            /// <exception cref="UnauthorizedAccessException"></exception>
            /// <exception cref="IOException"></exception>
            private void SetOrCreateDbDirectory()
            {
                // Set database directories
                var dbPath = Path.GetDirectoryName(DataSource)!;
                // If the check deletes the folder, the second Exists test below is false and the
                // folder is recreated; a folder that passes the check is kept.
                if (Directory.Exists(dbPath)) {
                    CheckAccessRules(dbPath, CurrentFileCheckBehavior);
                }
                
                if (!Directory.Exists(dbPath)) {
                    _log.Debug($"About to create Database directory");
                    Directory.CreateDirectory(dbPath);
                    _log.Info($"Database directory created");
                }

                // Rules are applied on every start, to a folder that was just created and to one
                // that was kept.
                SetAccessRules(dbPath);
            }

            /// <summary>
            /// A file with wrong access rules may be deleted first. The integrity check comes next,
            /// and the schema check runs only if it passed; if either fails, the existing file is
            /// backed up or deleted and an empty file is created. On a first start there is no
            /// reference table, so this path creates the file.
            /// </summary>
            private async Task CreateUpdateOrCleanupDb(CancellationToken ct)
            {
                if (File.Exists(DataSource)) {
                    CheckAccessRules(DataSource, CurrentFileCheckBehavior);
                }
                    
                var success = await RepairVerificationAsync(ct);

                if (success) success = await SchemaVerificationAsync(ct);

                if (success) return;
                BackupDb();

                _log.Debug("Creating the database file.");
                // CreateFile creates an empty database file; the reference table is added later by
                // CreateOrOpenReferenceTableAsync.
                SQLiteConnection.CreateFile(DataSource);
                _log.Info("Database created");
                SetAccessRules(DataSource);
            }

            /// <summary>
            /// Only the Corrupt and NotADb codes count as failure; any other code, including the
            /// one left after a swallowed error, passes.
            /// </summary>
            private async Task<bool> RepairVerificationAsync(CancellationToken ct)
            {
                // Delete/Backup of DB
                var status = await GetDatabaseStatusAsync(ct);
                // https://www.sqlite.org/rescode.html#corrupt
                if (status == SQLiteErrorCode.Corrupt || status == SQLiteErrorCode.NotADb) {
                    _log.Error($"Bad database status ({status})");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Passes only when the set of real tables minus the registered names is exactly the
            /// reference table and every registered name exists. Example: real {ref, A, B} with
            /// rows {A, B} passes; an extra real table C gives the difference {ref, C}, Single
            /// throws, and the catch returns false. A reference table with no rows also fails, so
            /// that database is backed up and recreated.
            /// </summary>
            private async Task<bool> SchemaVerificationAsync(CancellationToken ct)
            {
                try {
                    using var connection = await GetConnectionAsync(ct);
                    if (!TableExists(RefTableName, connection)) {
                        _log.Error("No Reference Table");
                        return false;
                    }

                    var iTableNames = GetRefRowNames(connection);
                    if (iTableNames is null) {
                        _log.Error("Empty Reference Table");
                        return false;
                    }

                    var existingTableNames = GetTableRowNames(connection); //what SQLite sees
                    if (existingTableNames is null) {
                        _log.Error("The Reference Table is the only table in the DB");
                        return false;
                    }

                    // Except returns a set difference without duplicates, so each table name
                    // appears at most once in the result.
                    var sTableNames = existingTableNames.Except(iTableNames);
                    var diff = sTableNames.Single();
                    if (string.CompareOrdinal(diff, RefTableName) != 0) {
                        _log.Error("Unexpected " + diff + " table in DB ");
                        return false;
                    }
                    if (iTableNames.Except(existingTableNames).Any()) {
                        _log.Error("One or more unexpected tables in Reference Table");
                        return false;
                    }

                    return true;
                }
                catch (Exception e) {
                    _log.Error("Mismatch between reference table content and actual DB content").Debug(e);
                    return false;
                }
            }

            /// <summary>
            /// Reads the TableName column of every reference row.
            /// </summary>
            private IEnumerable<string> GetRefRowNames(SQLiteConnection connection)
                => ExecuteSingleColumnQuery(connection, $"Select {RefTableNameColumn} from '{RefTableName}'");

            /// <summary>
            /// Lists user tables, leaving out SQLite's own tables whose names start with sqlite_.
            /// </summary>
            private IEnumerable<string> GetTableRowNames(SQLiteConnection connection)
                => ExecuteSingleColumnQuery(connection, "Select name from sqlite_master where type = 'table' and name not like 'sqlite_%'");

            /// <summary>
            /// Returns the first column of every row as a string. When a query returns no rows, the
            /// DtpException is caught with all other errors, logged, and turned into null, which
            /// the callers check.
            /// </summary>
            private IEnumerable<string> ExecuteSingleColumnQuery(SQLiteConnection connection, string command)
            {
                try {
                    using var cmd = new SQLiteCommand(command, connection);
                    using var set = new DataSet();
                    using var adapter = new SQLiteDataAdapter(cmd);
                    var rows = adapter.Fill(set);
                    if (rows < 1) {
                        throw new DtpException("Empty query result");
                    }

                    return set.Tables[0].Rows.Cast<DataRow>().Select(row => row.Field<string>(0)!);
                }
                catch (Exception e) {
                    _log.Error("Cannot retrieve any row from the table").Debug(e);
                    return default;
                }
            }

            /// <summary>
            /// Moves the file to DataSource plus "." plus the UTC time in yyyy-MM-dd_HHmmssZ form
            /// plus ".bak". If the move fails the file is deleted instead, so CreateFile always
            /// starts from scratch.
            /// </summary>
            private void BackupDb()
            {
                if (!File.Exists(DataSource)) return;
                var backupFile =
                    DataSource + "." + DateTime.UtcNow.ToString("yyyy-MM-dd_HHmmssZ") + ".bak";
                try {
                    // Data Store uses pooling and it must be cleared in order to release the file handle for move.
                    SQLiteConnection.ClearAllPools();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    
                    _log.Debug($"Backing up the database to {backupFile}");
                    File.Move(DataSource, backupFile);
                    _log.Info("Database was backed up");
                }
                catch (Exception e) {
                    _log.Error("Cannot backup the database")
                       .Debug(e, backupFile);
                    DeleteDb();
                }
            }

            /// <summary>
            /// A failure here is only logged; CreateUpdateOrCleanupDb still calls CreateFile
            /// afterwards.
            /// </summary>
            private void DeleteDb()
            {
                try {
                    _log.Debug($"Deleting the database.");
                    System.IO.File.Delete(DataSource);
                    _log.Info("Database deleted.");
                }
                catch (Exception e) {
                    _log.Error("The database could not be deleted")
                        .Debug(e);}
            }
        }
     }
    
    /// <summary>
    /// Defines a construct to cache DataStore table objects.
    /// </summary>
    private class TableRefCache
    {
        private readonly IDtpLog _log;
        
        public TableRefCache(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Registers the given <see cref="IDataTable"/> object in the cache.
        /// </summary>
        /// <param name="table">The <see cref="IDataTable"/> instance to register.</param>
        /// <returns>
        /// An opaque <see cref="RegisteredObject"/> instance that can be used to retrieve the
        /// registered object at a later time.
        /// </returns>
        public RegisteredObject RegisterTable(IDataTable table)
            => _cache.Register(table, CancellationToken.None);

        /// <summary>
        /// An unknown or already revoked handle only logs an error and does not throw.
        /// </summary>
        public void DeregisterTable(RegisteredObject tableRef)
        {
            if (!_cache.TryRevoke(tableRef, CancellationToken.None))
                _log.Error("attempt to revoke non-existent table reference");
        }

        /// <summary>
        /// Throws ArgumentException, with the given message when there is one, if the handle is
        /// unknown or revoked; every public plugin API method resolves its handles through here.
        /// </summary>
        public IDataTable GetTable(RegisteredObject tableRef, string? errMessage = null)
        {
            var (f, table) = _cache.TryGetObject<IDataTable>(tableRef, CancellationToken.None);
            if (!f)
                throw new ArgumentException(errMessage ?? $"{nameof(tableRef)}: the given reference is invalid");
            return table;
        }

        /// <summary>
        /// Every call into the table passes CancellationToken.None, so cache operations cannot be
        /// cancelled.
        /// </summary>
        private readonly RegisteredObjectTable _cache = new();
    }
}
