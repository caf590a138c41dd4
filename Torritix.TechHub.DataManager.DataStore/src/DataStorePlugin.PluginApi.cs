/*
 * Exposes the data store through the plugin interfaces, handing out table handles instead of table
 * objects. The constructor only sets up logging, the handle cache and initialization signaling;
 * OnStartPlugin makes sure the database folder exists, builds the SQLite store and then signals
 * initialization. Each data method first awaits the initialization support, then turns its
 * RegisteredObject handles into tables through the cache and hands the work to them or to the
 * store. Table handles are registered when a table is created or opened and deregistered when it
 * is deleted.
 */
using System.Data;
using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.DataManager;

using Client.Framework.Common.Annotations;

[DtpPlugin(
    "{024189cd-e1fe-49a9-b07e-e0d9ac262945}",
    Name,
    Description)]
[DtpPublisher]
[PublishedInterface(typeof(IDataStorePlugin))]
public sealed partial class DataStorePlugin : DebugExProperty, IDataStoreProvider, IDataStorePlugin,
                                              IInitializationNotificationSupport
{
    private const string Name        = "Data Store Plugin";
    private const string LogId       = "DataStore";
    private const string Description = "This lives in the Data Manager sub-agent and exposed the Data Store " +
                                       "functionality.";

    private readonly IDtpLog   _log;
    /// <summary>
    /// Null until OnStartPlugin has built the store; the readiness check given to
    /// InitializationNotificationSupport tests exactly this.
    /// </summary>
    private          IDataStore _dataStore;
    /// <summary>
    /// Set only when OnStartPlugin built the store in this process; IsNewDataStore reports it.
    /// </summary>
    private bool                      _datastoreCreated;
    private readonly InitializationNotificationSupport   _notificationSupport;
    private readonly TableRefCache                       _tableCache;
    /// <summary>
    /// Read from KnownFolders.Database at construction; the database file is placed inside this
    /// folder.
    /// </summary>
    private readonly string                              _databasePath;

    /// <summary>
    /// The store type is fixed to SQLite, the only type the factory implements.
    /// </summary>
    private IDataStore CreateDataStore(string dataSource, int version, IDtpLog log)
    {
        return DataStoreFactory.CreateDataStore(DataStoreType.SQLite, dataSource, version, log);
    }

    public bool IsNewDataStore => _datastoreCreated;

    public IDataStore DataStore => _dataStore;

    private readonly Client.Framework.Interfaces.IAgent _agent = AgentInstance.Current;

    /// <summary>
    /// Events from the inner notification support are forwarded to this class's event through
    /// SafeInvoke, so subscribers see them with the original sender and arguments.
    /// </summary>
    public DataStorePlugin(Client.Framework.Interfaces.IAgent agent)
    {
        _log                  = DtpLog.Create(LogId);
        _tableCache           = new TableRefCache(_log);
        _notificationSupport  = new InitializationNotificationSupport(
            this,
            _log,
            () => _dataStore is not null);
        _notificationSupport.InitializationStateNotification +=
            (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        _databasePath        = KnownFolders.Database;
    }

    public async ValueTask<IDbDataParameter> CreateParameterAsync(string               name,
    									      object?              value,
    									      DbType               dbType,
    									      CancellationToken    ct)
    {
	// Waits for initialization before touching _dataStore, which is null until OnStartPlugin has
	// run.
	await _notificationSupport.WaitForStartAsync(ct);
	return _dataStore.CreateParameter(name, value, dbType);
    }

    public async Task DeleteTableReferenceAsync(RegisteredObject  tableRef,
    						CancellationToken ct)
    {
	await _notificationSupport.WaitForStartAsync(ct);
	// The handle is resolved before anything is dropped, so an invalid handle throws
	// ArgumentException and leaves the database unchanged.
	var table  = _tableCache.GetTable(tableRef);
	
	await _dataStore.DeleteTableAsync(table.TableName, ct);
	// Deregistration happens only after a successful drop; if DeleteTableAsync throws, the handle
	// stays valid.
	_tableCache.DeregisterTable(tableRef);
    }

    public async ValueTask<DateTimeOffset> ParseDateTimeDbFormatAsync(string            value,
    								      CancellationToken ct)
    {
	await _notificationSupport.WaitForStartAsync(ct);
	return _dataStore.ParseDateTimeDbFormat(value);
    }
    
    /// <inheritdoc/>
    public async Task<RegisteredObject> CreateTableReferenceAsync(
        string                     tableName,
        VersionInfo                tableVersion,
        IEnumerable<ColumnInfo>    tableSchema,
        CreationDisposition        creationDisposition,
        CancellationToken          ct)
    {
        // The store opens, drops and recreates, or creates the table according to the disposition;
        // the resulting object is registered and only its handle is returned.
        await _notificationSupport.WaitForStartAsync(ct);
        var tableObject = await _dataStore.CreateTableAsync(
            tableName,
            tableVersion,
            tableSchema,
            creationDisposition,
            ct);
        return _tableCache.RegisterTable(tableObject);
    }

    public async Task<int> CreateRecordByReferenceAsync(
        RegisteredObject             tableRef,
        IEnumerable<IDbDataParameter> parameters,
        CancellationToken             ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        var table = _tableCache.GetTable(tableRef);
        return await table.CreateRecordAsync(parameters, ct);
    }

    /// <summary>
    /// All inserts share one transactional connection: either every record is committed or all are
    /// rolled back. Row IDs are returned in the order of the requests, and on failure the list is
    /// cleared and the exception rethrown.
    /// </summary>
    public async Task<IEnumerable<long>> CreateMultipleRecordsByReferenceAsync(
        RegisteredObject                    tableRef,
        IEnumerable<DbRequestCreateRecord>  requests,
        CancellationToken                   ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        var createdRowIds = new List<long>();
        
        var table = _tableCache.GetTable(tableRef);
        
        // create a transactional connection and factory from the underlying table
	var connectionFactory  = table.GetTransactionalConnectionFactory();
	var connection     = await connectionFactory.CreateAsync();

	try {
	    // Holds the name of the current step so that the error log says whether inserting or
	    // committing failed.
	    var action = string.Empty;
    
	    try {
	        action = "create records";
		foreach (var create in requests) {
		    // NOTE: we treat the converted enumerable as an array!
		    var parms = create.Parameters
		    .Select(p => p.ToDbDataParameter(this,
		    				 ct))
		    .ToArray();
		    createdRowIds.Add(await table.CreateRecordAndReturnRowIdAsync(parms, connection, ct));
		}

		action = "commit the transaction for create-record requests";
		// if we get here, we can commit the transaction
		await connection.CommitAsync();
	    }
	    catch (Exception e) {
	        _log.Error($"failed to {action}")
		     .Debug(e);
		createdRowIds.Clear();
		
		await connection.RollbackAsync();
		throw;
	    }

	    return createdRowIds;
	}
	finally {
	    // ensure we clean up the resources that we used!
	    if (connection is not null) {
	        // Runs on success and on failure, so the transactional connection is always disposed.
	        await connection.DisposeAsync();
	    }
	}
    }

    /// <inheritdoc/>
    public async Task<DataSet> ReadRecordByReferenceAsync(
        RegisteredObject                                tableRef,
        IEnumerable<(IDbDataParameter Param, string Op)> conditionParameters,
        string                                     conjunctionParameter,
        CancellationToken                          ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        var table = _tableCache.GetTable(tableRef);
        return await table.ReadRecordAsync(conditionParameters, conjunctionParameter, ct);
    }

    /// <inheritdoc/>
    public async Task<DataSet> ReadRecordInnerJoinByReferenceAsync(
        RegisteredObject                                     left,
        RegisteredObject                                     right,
        IEnumerable<(IDbDataParameter Left, IDbDataParameter Right)> joinParameters,
        IEnumerable<(IDbDataParameter Param, string Op)>             conditionParameters,
        string                                               conjunctionParameter,
        CancellationToken                                    cancellationToken)
    {
        await _notificationSupport.WaitForStartAsync(cancellationToken);
        var leftTable  = _tableCache.GetTable(left, "Unknown left table!");
        var rightTable = _tableCache.GetTable(right, "Unknown right table!");
        return await leftTable.ReadRecordInnerJoinAsync(rightTable, joinParameters,
                       conditionParameters, conjunctionParameter, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<int> UpdateRecordByReferenceAsync(
        RegisteredObject             tableRef,
        IDbDataParameter             id,
        IEnumerable<IDbDataParameter> updateParameters,
        CancellationToken            ct)
    {
        // Fails fast when the token is already cancelled, before waiting for initialization.
        ct.ThrowIfCancellationRequested();
        await _notificationSupport.WaitForStartAsync(ct);
        var table = _tableCache.GetTable(tableRef);
        return await table.UpdateRecordAsync(id, updateParameters, ct);
    }

    /// <inheritdoc/>
    public async Task<int> UpdateRecordByReferenceAsync(
        RegisteredObject             tableRef,
        IEnumerable<IDbDataParameter> indexParameters,
        IEnumerable<IDbDataParameter> updateParameters,
        CancellationToken             ct)
    {
        ct.ThrowIfCancellationRequested();
        // ConfigureAwait(false) lets the continuation resume on any thread instead of the captured
        // context.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        var table = _tableCache.GetTable(tableRef);
        return await table.UpdateRecordAsync(indexParameters, updateParameters, ct).ConfigureAwait(false);
    }
    
    /// <inheritdoc/>
    public async Task<int> DeleteRecordByReferenceAsync(
        RegisteredObject             tableRef,
        IDbDataParameter             id,
        string                       operation,
        IEnumerable<IDbDataParameter> conditionParameters,
        string                       conditionOperation,
        string                       conjunctiveOperator,
        CancellationToken            ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        var table = _tableCache.GetTable(tableRef);
        return await table.DeleteRecordAsync(id, operation, conditionParameters, conditionOperation, conjunctiveOperator, ct);
    }

    /// <inheritdoc/>
    public async Task AddUniqueIndexByReferenceAsync(
        RegisteredObject             tableRef,
        IEnumerable<IDbDataParameter> parameters,
        bool                         ignoreThrow,
        CancellationToken            ct)
        => await AddIndexByReferenceAsync(tableRef, parameters,
               ignoreThrow ? UniqueIndexBehavior.ReturnCurrentIndexingValue : UniqueIndexBehavior.Throw, ct);

    /// <inheritdoc/>
    public async Task AddIndexByReferenceAsync(
        RegisteredObject             tableRef,
        IEnumerable<IDbDataParameter> parameters,
        UniqueIndexBehavior          uniqueIndexBehavior,
        CancellationToken            ct)
    {
        // The handle is resolved after initialization; UniqueIndexBehavior decides what the table
        // does with uniqueness, including the mapping from ignoreThrow in
        // AddUniqueIndexByReferenceAsync.
        await _notificationSupport.WaitForStartAsync(ct);
        var table = _tableCache.GetTable(tableRef);
        await table.AddIndexAsync(parameters, uniqueIndexBehavior, ct);
    }

    #region > IPlugin <

    /// <inheritdoc />
    public Client.Framework.Common.AgentPluginInfo GetAgentPluginInfo()
    {
        // All fields are constants; the plugin GUID comes from the shared PluginInformation class.
        var agentPluginInfo = new Client.Framework.Common.AgentPluginInfo()
        {
	    PluginName        = Name,
	    PluginGuid        = Torritix.TechHub.Common.PluginInformation.DataManager.DataStorePlugin.Guid,
            PluginVersion     = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled     = true,
            PluginApiVersion  = "3.1.3.8174"
        };

        return agentPluginInfo;
    }

    /// <inheritdoc/>
    public void OnStartPlugin()
    {
        // The trace scope logs entry now and exit when m is disposed at the end of the method.
        using var m = DebugEx.TraceEntryAndExit();
        try {
            // The store is built only once; a later call skips creation and only signals
            // initialization again.
            if (_dataStore is null) {
                // Removes a file occupying the folder path and creates the folder. Errors are
                // logged, and CreateDirectory runs again in finally, so a persisting failure
                // reaches the outer catch.
                void SafeCreateDataBaseFolderIfNeeded()
                {
                    var dbFolder = _databasePath;
                    try {
                        DeleteIfPathIsAFile(dbFolder);
                        Directory.CreateDirectory(dbFolder);
                    }
                    catch (Exception e) {
                        var msg = "Failed to create the folder for database.";
                        _log.Error(msg).Debug(e, msg);
                    }
                    finally {
                        // Directory.CreateDirectory is not a destructive operation: if the 
                        // folder with the proper permissions exists, the operation is a no-op
                        Directory.CreateDirectory(dbFolder);
                    }
                }

                void DeleteIfPathIsAFile(string path)
                {
                    if (!File.Exists(path))
                        return;

                    _log.Debug($"{path} is a file not directory, delete it before creation");

                    // Deletes with FileCheckBehavior.Delete, so the file is removed and not just
                    // reported.
                    DataStoreFactory.DeleteFileSystemItem(path, DataStoreFactory.FileCheckBehavior.Delete, _log);
                }

                SafeCreateDataBaseFolderIfNeeded();
                // The store constructor verifies or recreates the database before returning, so
                // this call can take long and throws on failure; the version number goes into the
                // connection string.
                _dataStore = CreateDataStore(
                    Path.Combine(_databasePath, "DTPDB.DB"),
                    3,
                    _log);
                // Not reached when creation throws, so IsNewDataStore stays false.
                _datastoreCreated = true;
            }

            // The client is running, the data store was successfully (created or) loaded.
            _notificationSupport.SignalInitialization();
        }
        catch (Exception e) {
            // Any failure is wrapped in UnavailablePluginDependencyException, and initialization
            // is not signaled.
            var msg = "Failed to create the Data Store.";
            _log.Error(msg)
                .Debug(e, msg);
            // The client running, incapacitated..
            throw new UnavailablePluginDependencyException(msg, e); 
        }
    }

    /// <inheritdoc/>
    public void OnStopPlugin()
    {
        // Dispose on the SQLite store only marks it disposed; pooled connections are left as they
        // are.
        using var m = DebugEx.TraceEntryAndExit();

        // Dispose of the underlying datastore
        _dataStore.Dispose();
    }

    /// <inheritdoc/>
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification ; 

    /// <summary>
    /// Delegates to the inner notification support, which decides the state with the _dataStore
    /// readiness check.
    /// </summary>
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() => await _notificationSupport.GetCurrentInitializationStateAsync();

    #endregion
}
