using System.Data;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions.DataManager;

namespace Torritix.TechHub.DataManager
{
    [DtpPlugin("{c073f24f-5935-4be4-a5ad-ae7233b8e554}", "SecureFileStorePlugin", "Secure store for files")]
    [PluginRequires(Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}", Version = "3.1.3.8174", AllowDynamicResolving = false)]
    [PublishedInterface(typeof(ISecureFileStorePlugin))]
    public class SecureFileStorePlugin : DebugExProperty, ISecureFileStorePlugin
    {
        private const string Name = nameof(SecureFileStorePlugin);
        public const string LogId = "SecuStor";
        private const string Description = "Secure store for files";
        /// <summary>
        /// Retention must lie within 10 seconds and 61 days inclusive; both bounds are accepted.
        /// </summary>
        private static readonly TimeSpan MinimumRetention = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan MaximumRetention = TimeSpan.FromDays(61);
        private static readonly TimeSpan RetrievedFileMaxAge = TimeSpan.FromDays(30);
        private IDtpLog _log = DtpLog.Create(LogId);
        private readonly PluginDependencyHelper _pluginHelper;
        private readonly InitializationNotificationSupport _notificationSupport;
        private IDataStorePlugin? _dataStorePlugin;
        private const string TableName = "SecureFiles";
        private readonly SemaphoreSlim _tableCreationLock = new(1, 1);
        private RegisteredObject? _secureFilesDataTable;
        private CancellationTokenSource _tokenSource = new();
        private readonly SemaphoreSlim _doCleanupExecuting = new(1, 1);

        public SecureFileStorePlugin(IAgent agent)
        {
            // The data store plugin is taken only once it reports Initialized; until then every
            // public call waits in WaitForStartAsync.
            _pluginHelper = new PluginDependencyHelper(agent, _log, typeof(IDataStorePlugin), e =>
            {
                if (e.CurrentState == InitializationState.Initialized)
                {
                    OnInitialized();
                }
            });
            // Initialization counts as complete only once the data store plugin reference is set.
            _notificationSupport = new InitializationNotificationSupport(this, _log, () => _dataStorePlugin is not null);
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

            // Start the background thread to periodically check for secure stores files that need to be deleted because they
            // are older than the time that was given to us to save them.
            Task.Run(async Task? () => await PeriodicCleanupAsync(), _tokenSource.Token);
        }

        private void OnInitialized()
        {
            try
            {
                _log.Trace("SecureFileStorePlugin obtained the initialized Data Store Plugin");

                // Obtain the DataStorePlugin.
                _dataStorePlugin = _pluginHelper.GetPlugin<IDataStorePlugin>();

                // Signal that we have become initialized.
                _notificationSupport.SignalInitialization();

                // Create the paths for the plugin.
                CreateFolder(KnownFolders.SecureStore);
                CreateFolder(KnownFolders.Clients);
            }
            catch (Exception ex)
            {
                _log.Error("An exception occurred while processing the Data Store Plugin initialized notification")
                    .Debug(ex);
            }
        }

        private void CreateFolder(string name)
        {
            try
            {
                Directory.CreateDirectory(name);
            }
            catch (Exception e)
            {
                _log.Error(
                        "The SecureFileStorePlugin's " + new DirectoryInfo(name).Name +
                        " folder could not be created.")
                    .Debug(e);
                // Rethrown so OnInitialized logs the failure too; the plugin remains signalled as
                // initialized.
                throw;
            }
        }

        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;
        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            return await _notificationSupport.GetCurrentInitializationStateAsync();
        }

        /// <summary>
        /// Returns <see cref="AgentPluginInfo" /> object with information about this plugin.
        /// </summary>
        /// <returns><see cref="AgentPluginInfo" /> object.</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = Name,
                PluginGuid = PluginInformation.DataManager.SecureFileStorePlugin.Guid,
                PluginVersion = "3.1.3.8174",
                PluginDescription = Description,
                PluginEnabled = true,
                PluginApiVersion = "3.1.3.8174"
            };
        }

        /// <summary>
        /// Called by the TechHub Agent after loading is complete and debugger (if any) is attached.
        /// </summary>
        public void OnStartPlugin()
        {
            _log.Trace("OnStartPlugin started.");
        }

        /// <summary>
        /// Called by the TechHub Agent to stop the plugin.
        /// </summary>
        public void OnStopPlugin()
        {
            _log.Trace("OnStopPlugin: Stopping...");
            using var disposable = new Disposable(() => _log.Trace("OnStopPlugin: Stopped."), _log);
            // Cancelling stops the cleanup loop and any call using a linked token; calls made
            // after disposal would fail when linking.
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
        }

        /// <remarks>
        /// Create a token source that will be cancelled if the SecureStorePlugin's internal token source gets cancelled
        /// or the given token gets cancelled.
        /// Callers take ownership of the returned token source and MUST dispose it.
        /// </remarks>
        private CancellationTokenSource GetLinkedCancellationTokenSource(CancellationToken ct) =>
            CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, ct);

        private static string GetSecureStorePath(SecureFileId fileId) => Path.Combine(KnownFolders.SecureStore, fileId.ToString());

        /// <summary>
        /// Secure given file and associate it with the secure ID.
        /// The StoreFileAsync will move the file into the Secure Store folder. Also plugin will add new
        /// entry in database. The file in Secure Store folder will be deleted by automatic clean up task or when user
        /// calls RemoveFileAsync.
        /// </summary>
        /// <param name="fileId">Secure file ID.</param>
        /// <param name="path">Absolute path to file.</param>
        /// <param name="retention">Time the file will be kept. Must be longer than 10 seconds and shorter than 61 days.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Completion of the operation.</returns>
        public async Task StoreFileAsync(SecureFileId fileId, string path, TimeSpan retention, CancellationToken ct)
        {
            ValidateParameters(retention, path);

            bool fileMovedToSecureStore = false;
            SecureFileRecord? record = null;
            // The stored file is named only by its ID, so the original name and folder survive
            // only in the database record.
            string targetPath = GetSecureStorePath(fileId);
            try
            {
                using CancellationTokenSource cts = GetLinkedCancellationTokenSource(ct);
                await _notificationSupport.WaitForStartAsync(cts.Token);

                await MoveFileAsync(path, targetPath, cts.Token);
                fileMovedToSecureStore = true;

                // Both timestamps are UTC and DeleteOn = AddedOn + retention, e.g. a retention of
                // 2 days stored now expires 48 hours later even if never removed explicitly.
                record = new SecureFileRecord(fileId, Path.GetFileName(path), Path.GetDirectoryName(path)!, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow + retention);
                await InsertAsync(record, cts.Token);
                _log.Trace($"Securely stored the \"{path}\" file as {fileId} in the Secure Store.");
            }
            catch (Exception ex)
            {
                // Rolls back a completed move when the database insert fails, so no stored file
                // exists without a record. If that delete also fails, the file stays behind until
                // the untracked-file cleanup removes it.
                Exception? deleteException = null;
                if (fileMovedToSecureStore)
                {
                    deleteException = DeleteFile(targetPath);
                }
                // Either way the original exception is what the caller sees; the delete failure is
                // only logged.
                if (deleteException is null) throw new DataStoreException(ex);

                AggregateException aggregateException = new($"Record: {record}", ex, deleteException);
                _log.Error($"Cannot delete the file ({fileId}) from the Secure Store.").Debug(aggregateException);
                throw new DataStoreException(ex);
            }
        }

        /// <summary>
        /// Retrieves an entry by its SecureFileId key.
        /// Note that no record meta will be returned to the caller, instead the file itself is copied to the caller's local
        /// clients storage so that it can be accessed in the future.
        /// </summary>
        /// <param name="fileId">Unique string identifier.</param>
        /// <param name="appId">The ID of the App/Agent retrieving the entry.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Returns the path of the copied file and the original file name.</returns>
        public async Task<(string, string)> RetrieveFileAsync(SecureFileId fileId, ClientAppId appId, CancellationToken ct)
        {
            string targetPath = string.Empty;
            try
            {
                using CancellationTokenSource cts = GetLinkedCancellationTokenSource(ct);
                await _notificationSupport.WaitForStartAsync(cts.Token);

                SecureFileRecord record = await GetRecordAsync(fileId, cts.Token);

                // Each client app gets its own folder, and the copy name is prefixed with the ID
                // so two stored files with the same original name do not collide.
                targetPath = Path.Combine(KnownFolders.Clients, appId.ToString(), $"{fileId}_{record.Filename}");
                await CopyFileAsync(GetSecureStorePath(fileId), targetPath, cts.Token);
                _log.Trace($"\"{record.Filename}\" ({fileId}) was retrieved from the Secure Store and copied to \"{targetPath}\".");
                return (targetPath, record.Filename);
            }
            catch (Exception ex)
            {
                _log.Error($"The secure file ({fileId}) could not be retrieved.").Debug(ex, @$"fileId({fileId}), targetPath({targetPath})");
                throw new DataStoreException(ex);
            }
        }

        /// <summary>
        /// Deletes an entry by its SecureFileId key.
        /// </summary>
        /// <param name="fileId">Unique string identifier.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <exception cref="DataStoreException">The entry could not be removed from the Secure Store file system.</exception>
        public async Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct)
        {
            try
            {
                using CancellationTokenSource cts = GetLinkedCancellationTokenSource(ct);
                await _notificationSupport.WaitForStartAsync(cts.Token);

                SecureFileRecord record = await GetRecordAsync(fileId, cts.Token);

                // The record is deleted before the file, so if the file delete then fails the
                // entry is already gone and the orphaned file is picked up later as untracked.
                await DeleteAsync(record, cts.Token);
                DeleteFilesystemItem(record);

                _log.Trace($"\"{record.Filename}\" ({fileId}) was removed from Secure Store");
            }
            catch (Exception ex) when (ex is not DataStoreException)
            {
                _log.Error($"Cannot removed the file whose ID is ({fileId}) from the Secure Store.").Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the file is stored in the Secure Store file system by SecureFileId key.
        /// </summary>
        /// <param name="fileId">Unique string identifier.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns><see langword="true"/> if file exists; otherwise false.</returns>
        /// <remarks>
        /// This API will not return true if a file with that name exist on the File system but no record in database.
        /// </remarks>
        public async Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct)
        {
            try
            {
                (SecureFileRecord? record, Exception? _) = await TryGetRecordAsync(fileId, ct);
                // An error and a missing or expired record both yield false.
                if (record is null) return false;

                return File.Exists(GetSecureStorePath(fileId));
            }
            catch
            {
                // The most likely (only?) reason an exception would bubble up here is due to a DB connection error, in which
                // case we can't check the file system and we'll return false.
                return false;
            }
        }

        private static void ValidateParameters(TimeSpan retention, string path)
        {
            if (retention < MinimumRetention)
            {
                throw new ArgumentOutOfRangeException(nameof(retention), $"Must be longer than {MinimumRetention.TotalSeconds} seconds.");
            }
            if (retention > MaximumRetention)
            {
                throw new ArgumentOutOfRangeException(nameof(retention), $"Must be shorter than {MaximumRetention.TotalDays} days.");
            }
            // Retention is checked first, so an out-of-range retention throws before a null path
            // is noticed.
            ArgumentNullException.ThrowIfNull(path, nameof(path));
            FileInfo fileInfo = new(path);
            if (!fileInfo.Exists)
            {
                throw new ArgumentException("File doesn't exist", nameof(path));
            }
            // A symbolic link is refused so the move cannot copy from, and then delete, a link
            // instead of a real file.
            if (fileInfo.LinkTarget is not null)
            {
                throw new ArgumentException("File path contains one or more links.", nameof(path));
            }
        }

        /// <exception cref="DataStoreException">Record wasn't found or there was a database issue.</exception>
        private async Task<SecureFileRecord> GetRecordAsync(SecureFileId fileId, CancellationToken ct)
        {
            var (record, exception) = await TryGetRecordAsync(fileId, ct);
            if (exception is not null) throw exception;

            return record!;
        }

        /// <returns>Returns the SecureFileRecord upon success; Exception if something goes wrong.</returns>
        private async Task<(SecureFileRecord?, Exception?)> TryGetRecordAsync(SecureFileId fileId, CancellationToken ct)
        {
            try
            {
                DataRowCollection? rowCollection = await GetRowCollectionAsync(fileId, ct);
                // Exactly one row is required; zero rows, or more than one for the same ID, is
                // reported as a missing entry.
                if (rowCollection is null || rowCollection.Count != 1 || rowCollection[0] is not DataRow row)
                {
                    throw new DataStoreException($"No Secure Store entry for {fileId}.");
                }
                SecureFileRecord record = await CreateRecordAsync(row, ct);
                // An expired entry is treated as absent even before the cleanup has removed it, so
                // retrieve, remove and exists all reject it.
                if (IsExpired(record)) throw new DataStoreException($"Secure file is no longer valid ({fileId})");

                return (record, null);
            }
            catch (Exception ex)
            {
                return (null, ex);
            }
        }

        /// <summary>
        /// Strict comparison: at exactly DeleteOn the entry is still valid.
        /// </summary>
        private static bool IsExpired(SecureFileRecord record) => DateTimeOffset.UtcNow > record.DeleteOn;

        /// <summary>
        /// Extracts the fields from the given DataRow and composes a SecureFileRecord.
        /// </summary>
        /// <exception cref="InvalidCastException">Row is missing one or more required fields.</exception>
        private async Task<SecureFileRecord> CreateRecordAsync(DataRow row, CancellationToken ct)
        {
            SecureFileId fileId = new(row.Field<string>(Columns.FileId.Name)!);
            string filename = row.Field<string>(Columns.Filename.Name)!;
            string sourceDirectory = row.Field<string>(Columns.SourceDirectory.Name)!;
            DateTimeOffset addedOn = await _dataStorePlugin!.ParseDateTimeDbFormatAsync(row.Field<string>(Columns.AddedOn.Name)!, ct);
            DateTimeOffset deleteOn = await _dataStorePlugin!.ParseDateTimeDbFormatAsync(row.Field<string>(Columns.DeleteOn.Name)!, ct);

            return new SecureFileRecord(fileId, filename, sourceDirectory, addedOn, deleteOn);
        }

        /// <summary>
        /// Retrieves an entry by its fileId key.
        /// </summary>
        /// <param name="fileId">Unique string identifier.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Returns the rows of the matching entries.</returns>
        private async Task<DataRowCollection?> GetRowCollectionAsync(SecureFileId fileId, CancellationToken ct)
        {
            IDbDataParameter p1 = await _dataStorePlugin!.CreateParameterAsync(Columns.FileId.Name, fileId, Columns.FileId.DbType, ct);
            var parameters = new[] { (p1, "=") };

            RegisteredObject secureFilesDataTable = await GetSecureFilesDataTableAsync(ct);
            DataSet dsTarget = await _dataStorePlugin!.ReadRecordByReferenceAsync(secureFilesDataTable, parameters, null, ct);

            if (dsTarget.Tables?.Count != 1)
            {
                throw new DataStoreException("Error retrieving the Secure File Store table.");
            }

            return dsTarget.Tables[0].Rows;
        }

        private async Task<RegisteredObject> GetSecureFilesDataTableAsync(CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            // The lock makes concurrent first callers share a single table creation instead of
            // each creating one.
            using var _ = await _tableCreationLock.DisposableWaitAsync(ct);
            _secureFilesDataTable ??= await CreateSecureFilesTableAsync(ct);

            return _secureFilesDataTable;
        }

        /// <summary>
        /// Move a file. When the task completes sourcePath will be deleted.
        /// </summary>
        /// <param name="sourcePath">Absolute path to source file</param>
        /// <param name="targetPath">Path to new file</param>
        /// <param name="ct">Cancellation Token</param>
        /// <exception cref="IOException">I/O exception occurred.</exception>
        /// <exception cref="DataStoreException">The operation couldn't be completed due to an unhandled exception.</exception>
        private async Task MoveFileAsync(string sourcePath, string targetPath, CancellationToken ct)
        {
            await CopyOrMoveFileAsync(sourcePath, targetPath, deleteSource: true, ct);
        }

        /// <summary>
        /// Copies a file. An existing targetPath is overwritten.
        /// SourcePath will not be deleted, and both file will exist until deleted manualy.
        /// </summary>
        /// <param name="sourcePath">Absolute path to source file</param>
        /// <param name="targetPath">Path to new file</param>
        /// <param name="ct">Cancellation Token</param>
        /// <exception cref="IOException">I/O exception occurred.</exception>
        private async Task CopyFileAsync(string sourcePath, string targetPath, CancellationToken ct)
        {
            await CopyOrMoveFileAsync(sourcePath, targetPath, deleteSource: false, ct);
        }

        /// <exception cref="IOException">I/O exception occurred.</exception>
        /// <exception cref="DataStoreException">Source file couldn't be deleted.</exception>
        private async Task CopyOrMoveFileAsync(string sourcePath, string targetPath, bool deleteSource, CancellationToken ct)
        {
            const int BufferSize = 4096;

            string? targetDirectory = Path.GetDirectoryName(targetPath);

            try
            {
                using (FileStream sourceStream = new(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true))
                {
                    if (!Directory.Exists(targetDirectory)) Directory.CreateDirectory(targetDirectory!);
                    
                    // A move uses FileMode.CreateNew so an existing stored file is never overwritten;
                    // a copy replaces an earlier copy, so the same app can retrieve the same file again.
                    using (FileStream targetStream = new(targetPath, deleteSource ? FileMode.CreateNew : FileMode.Create, FileAccess.Write, FileShare.Read, BufferSize, useAsync: true))
                    {
                        await sourceStream.CopyToAsync(targetStream, ct);
                        // Flushes the source stream, which was only read from.
                        await sourceStream.FlushAsync();
                    }
                }

                // The source is deleted only after both streams are closed, so a failed copy never
                // loses the original; a failed delete leaves two copies and the caller treats the
                // move as failed.
                if (deleteSource)
                {
                    Exception? deleteException = DeleteFile(sourcePath);
                    if (deleteException is not null)
                    {
                        string errorMessage = $"Cannot delete the source file ({sourcePath})";
                        _log.Error(errorMessage).Debug(deleteException);
                        throw new DataStoreException(errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Error moving the \"({Path.GetFileName(sourcePath)})\" file ").Debug(ex);
                throw;
            }
        }

        /// <exception cref="DataStoreException">Record not found.</exception>
        private async Task<SecureFileRecord> DeleteAsync(SecureFileRecord record, CancellationToken ct)
        {
            // The table lookup and parameter creation are started together and awaited only when
            // both are needed.
            Task<RegisteredObject> tableTask = GetSecureFilesDataTableAsync(ct);
            ValueTask<IDbDataParameter> parameter = _dataStorePlugin!.CreateParameterAsync(Columns.FileId.Name, record.FileId, Columns.FileId.DbType, ct);
            // Zero affected rows means the entry was already gone, which is reported as an error.
            if (await _dataStorePlugin!.DeleteRecordByReferenceAsync(await tableTask, await parameter, "=", null, null, null, ct) == 0)
            {
                throw new DataStoreException($"The {record.FileId} entry could not be removed from the Secure Store.");
            }

            return record;
        }

        /// <summary>
        /// Attempts to delete the file associated with the given secure file ID and logs an Error if a file system exception occurs.
        /// </summary>
        private void DeleteFilesystemItem(SecureFileRecord record)
        {
            Exception? deleteException = DeleteFile(GetSecureStorePath(record.FileId));
            if (deleteException is not null)
            {
                _log.Error($"Secure File {record.FileId} could not be deleted from the file system.").Debug(deleteException, $"{record}");
            }
        }

        private Exception? DeleteFile(string path)
        {
            try
            {
                File.Delete(path);

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        private async Task<RegisteredObject> CreateSecureFilesTableAsync(CancellationToken ct)
        {
            // Table creation is requested once per plugin lifetime; the result is cached by
            // GetSecureFilesDataTableAsync.
            return await _dataStorePlugin!.CreateTableReferenceAsync(TableName,
                                                                       new VersionInfo(0, 0, 0, 1),
                                                                       GetColumnInfos(),
                                                                       CreationDisposition.AlwaysForceDbCreation,
                                                                       ct);
        }

        /// <returns>
        /// The number of rows successfully inserted, if any; otherwise 0 (zero) is returned.
        /// </returns>
        private async Task<int> InsertAsync(SecureFileRecord record, CancellationToken ct)
        {
            try
            {
                return await _dataStorePlugin!.CreateRecordByReferenceAsync(await GetSecureFilesDataTableAsync(ct),
                                                                              await CreateParameterListAsync(record, ct),
                                                                              ct);
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Failed to insert the record {record.FileId} into the Secure Store").Debug(ex, $"{record}");
                throw new DataStoreException(ex);
            }
        }

        private record ColumnDefinition(string Name, DbType DbType, Type Type, ColumnConstraint Constraint);

        private static class Columns
        {
            internal static ColumnDefinition FileId = new("FileId", DbType.Guid, typeof(Guid), ColumnConstraint.PrimaryKey);
            internal static ColumnDefinition Filename = new("Filename", DbType.String, typeof(string), ColumnConstraint.NotNull);
            internal static ColumnDefinition SourceDirectory = new("SourceDirectory", DbType.String, typeof(string), ColumnConstraint.NotNull);
            internal static ColumnDefinition AddedOn = new("AddedOn", DbType.DateTimeOffset, typeof(DateTimeOffset), ColumnConstraint.NotNull);
            internal static ColumnDefinition DeleteOn = new("DeleteOn", DbType.DateTimeOffset, typeof(DateTimeOffset), ColumnConstraint.NotNull);
        }

        internal static ColumnInfo[] GetColumnInfos()
        {
            return
            [
                new ColumnInfo(Columns.FileId.Name, Columns.FileId.Type, Columns.FileId.Constraint),
                new ColumnInfo(Columns.Filename.Name, Columns.Filename.Type, Columns.Filename.Constraint),
                new ColumnInfo(Columns.SourceDirectory.Name, Columns.SourceDirectory.Type, Columns.SourceDirectory.Constraint),
                new ColumnInfo(Columns.AddedOn.Name, Columns.AddedOn.Type, Columns.AddedOn.Constraint),
                new ColumnInfo(Columns.DeleteOn.Name, Columns.DeleteOn.Type, Columns.DeleteOn.Constraint)
            ];
        }

        private async Task<IDbDataParameter[]> CreateParameterListAsync(SecureFileRecord record, CancellationToken ct)
        {
            IDbDataParameter paramFileId = await _dataStorePlugin!.CreateParameterAsync(Columns.FileId.Name, record.FileId, Columns.FileId.DbType, ct);
            IDbDataParameter paramFileName = await _dataStorePlugin!.CreateParameterAsync(Columns.Filename.Name, record.Filename, Columns.Filename.DbType, ct);
            IDbDataParameter paramSourceDirectory = await _dataStorePlugin!.CreateParameterAsync(Columns.SourceDirectory.Name, record.SourceDirectory, Columns.SourceDirectory.DbType, ct);
            IDbDataParameter paramAddedOn = await _dataStorePlugin!.CreateParameterAsync(Columns.AddedOn.Name, record.AddedOn, Columns.AddedOn.DbType, ct);
            IDbDataParameter paramDeleteOn = await _dataStorePlugin!.CreateParameterAsync(Columns.DeleteOn.Name, record.DeleteOn, Columns.DeleteOn.DbType, ct);

            return new[] { paramFileId, paramFileName, paramSourceDirectory, paramAddedOn, paramDeleteOn };
        }

        private async Task<IEnumerable<SecureFileRecord>> GetExistingRecordsAsync(CancellationToken ct)
        {
            IDataStorePlugin dataStorePlugin = _dataStorePlugin!;
            RegisteredObject secureFilesTable = await GetSecureFilesDataTableAsync(ct);
            DataSet dsTarget = await dataStorePlugin.ReadRecordByReferenceAsync(secureFilesTable, null, null, ct);
            if (dsTarget.Tables?.Count != 1)
            {
                throw new DataStoreException("Error retrieving the Secure File Store table.");
            }

            DataRowCollection rowCollection = dsTarget.Tables[0].Rows;
            int rowCount = rowCollection.Count;
            if (rowCount == 0) return Enumerable.Empty<SecureFileRecord>();

            List<SecureFileRecord> records = new(rowCount);
            foreach (DataRow row in rowCollection.Cast<DataRow>())
            {
                records.Add(await CreateRecordAsync(row, ct));
            }

            return records;
        }

        /// <remarks>
        /// This method will try to delete the files from the file system and then delete the entries from the DB. It will continue to try to
        /// delete all possible items even if some of them encounter an exception.
        /// </remarks>
        private async Task DeleteExpiredRecordsAsync(IEnumerable<SecureFileRecord> records, CancellationToken ct)
        {

            // Deferred filter: IsExpired is evaluated per record while iterating, against the
            // current time.
            foreach (SecureFileRecord record in records.Where(record => IsExpired(record)))
            {
                try
                {
                    try
                    {
                        await DeleteAsync(record, ct);
                        _log.Trace($"Successfully deleted {record} from the Secure Store table.");
                    }
                    finally
                    {
                        DeleteFilesystemItem(record);
                        _log.Trace($"Successfully deleted the file associated with {record} from the Secure Store file system area.");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Error deleting the {record.FileId} file from the SecureStore").Debug(ex, record.ToString());
                }
            }
        }

        /// <remarks>
        /// It's possible for the file system to contain files that are no longer tracked in the database - either due to expiration or possibly due to an error during
        /// a NeedForAction scenario in a reboot.
        /// Checks whether the Secure Store area contains any files not present in the given record list and deletes those.
        /// </remarks>
        private void DeleteUntrackedFiles(IEnumerable<SecureFileRecord> records, CancellationToken ct)
        {
            foreach (string path in GetUntrackedFilePaths(records))
            {
                Exception? deleteException = DeleteFile(path);
                if (deleteException is not null)
                {
                    _log.Error($"Untracked \"{path}\" file could not be deleted from the file system.").Debug(deleteException, $"{records}");
                    // Stops at the first failure; remaining untracked files wait for the next
                    // hourly run.
                    return;
                }
                _log.Trace($"Untracked \"{path}\" was successfully deleted.");
            }
        }

        private static IEnumerable<string> GetUntrackedFilePaths(IEnumerable<SecureFileRecord> records)
        {
            // Paths are rebuilt from the IDs, so a file counts as tracked only if its name matches
            // an ID exactly, ignoring case.
            IEnumerable<string> trackedPaths = records.Select(r => GetSecureStorePath(r.FileId));

            return Directory.EnumerateFiles(KnownFolders.SecureStore, "*", SearchOption.TopDirectoryOnly)
                            .Where(path => IsUntrackedPath(path, trackedPaths));
        }

        internal static bool IsUntrackedPath(string path, IEnumerable<string> trackedPaths)
        {
            // Linear search per file: the cost grows with files times records.
            return trackedPaths.FirstOrDefault(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) is null;
        }

        private record SecureFileRecord(SecureFileId FileId, string Filename, string SourceDirectory, DateTimeOffset AddedOn, DateTimeOffset DeleteOn);

        private async Task PeriodicCleanupAsync()
        {
            // Wait for the plugin to be initialized...
            CancellationToken ct = _tokenSource.Token;
            await _notificationSupport.WaitForStartAsync(ct);

            // Cancellation makes Task.Delay throw, which ends the loop; the exception stays in the
            // task started by the constructor.
            while (!ct.IsCancellationRequested)
            {
                await DoCleanupAsync(ct);
                await Task.Delay(TimeSpan.FromHours(1), ct);
            }
        }

        /// <summary>
        /// Deletes the expired records, the untracked files and the retrieved files that are older than 30 days.
        /// A semaphore protects against concurrent cleanup executions.
        /// </summary>
        private async Task DoCleanupAsync(CancellationToken ct)
        {
            try
            {
                _log.Trace("DoCleanupAsync");

                // A second cleanup waits here for the first instead of running alongside it.
                using var _ = await _doCleanupExecuting.DisposableWaitAsync(ct);

                // The same record list, expired ones included, feeds the untracked check, so files
                // of just-expired records are not deleted twice in one run.
                IEnumerable<SecureFileRecord> records = await GetExistingRecordsAsync(ct);
                await DeleteExpiredRecordsAsync(records, ct);
                DeleteUntrackedFiles(records, ct);
                DeleteRetrievedFiles(ct);
            }
            catch (Exception ex)
            {
                // Any failure is only logged at debug level and the loop retries an hour later.
                _log.Debug(ex);
            }
        }
        
        /// <summary>
        /// Deletes the files retrieved from the Secure Store into the clients directory that are older than the Files TTL.
        /// Retrieved files are not saved in the DB so there is no DB clean up.
        /// </summary>
        private void DeleteRetrievedFiles(CancellationToken ct)
        {
            foreach (string file in Directory.EnumerateFiles(KnownFolders.Clients, "*", SearchOption.AllDirectories))
            {
                try
                {
                    // Files that expire today or before today's datetime are subject to deletion at this time.
                    if (File.GetCreationTime(file) + RetrievedFileMaxAge <= DateTime.Now)
                    {
                        File.Delete(file);
                        _log.Trace($"Successfully deleted the expired \"{file}\" file.");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Deleting retrieved secured file.").Debug(ex, file);
                }
            }
        }
    }
}
