using System.Data;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>DataStore interface.  Use to define a data store object, which is usually sqlite.</summary>
public interface IDataStore : IDisposable
{
    /// <summary>Gets the optional Data Source (usually the file path) representing this instance of the data store.</summary>
    public string DataSource { get; init; }

    /// <summary>Gets the version of future function calls via the API interface implemented by this data store.</summary>
    public int Version { get; init; }

    /// <summary>Create a Parameter.  To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// IDbDataParameter param = datastore.CreateParameter('id', 12345);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter. </param>
    /// <param name="value">The parameter value. </param>
    /// <param name="dbType">The database type of the parameter. </param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter. </returns>
    public IDbDataParameter CreateParameter(string name, object value, DbType dbType);

    /// <summary>Create a Parameter.  To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// IDbDataParameter param = datastore.CreateParameter('my string');
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The parameter value </param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter.</returns>
    public IDbDataParameter CreateParameter(string name, string value);

    /// <summary>Create a Parameter. To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// IDbDataParameter param1 = datastore.CreateParameter("id", 12345);
    /// IDbDataParameter param2 = datastore.CreateParameter(param1);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The parameter value.</param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter.</returns>
    public IDbDataParameter CreateParameter(string name, int value);

    /// <summary>Create a Parameter. To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// byte[] data = new byte[...];
    /// IDbDataParameter param = datastore.CreateParameter(nameof(data), data);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The parameter value.</param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter.</returns>
    public IDbDataParameter CreateParameter(string name, byte[] value);

    /// <summary>Create a Parameter. To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// Guid guid = Guid.NewGuid();
    /// IDbDataParameter param = datastore.CreateParameter(nameof(guid), guid);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The parameter value.</param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter.</returns>
    public IDbDataParameter CreateParameter(string name, Guid value);

    /// <summary>Create a Parameter. To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// DateTimeOffset time = DateTimeOffset.Now;
    /// IDbDataParameter param = datastore.CreateParameter("time", time);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The parameter value</param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter.</returns>
    public IDbDataParameter CreateParameter(string name, DateTimeOffset value);

    /// <summary>Create a Parameter. To reduce dependencies to non-standard db libraries, the functions are used to create parameters for common data types.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// TimeSpan span = TimeSpan.FromMinutes(10);//10 minutes
    /// IDbDataParameter param = datastore.CreateParameter("elapsed", span);
    /// </code>
    /// </example>
    /// <param name="name">The name of the parameter</param>
    /// <param name="value">The parameter value</param>
    /// <returns>Return an instance of the IDbDataParameter representing this parameter</returns>
    public IDbDataParameter CreateParameter(string name, TimeSpan value);

    /// <summary>Create a Table with the specified name and schema.</summary>
    /// <example>
    /// <code>
    ///    IDataStore datastore = new SqliteDataStore(...);
    ///    IDataTable datatable = await datastore.CreateTableAsync(
    ///     "MyTable", 
    ///     tableVersion,
    ///     _MyTableSchema,
    ///     CreationDisposition.IfNotExists, 
    ///     cancelTokenSource.Token);
    /// </code>
    /// </example>
    /// <param name="tableName">Table name to create.</param>
    /// <param name="tableVersion">Defines the version of the Table.</param>
    /// <param name="tableSchema"> An enumerable collection of column information that defines the table.</param>
    /// <param name="creationDisposition">Defines how the table is created.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Returns the IDataTable object that can be use to interact with the table going forward.</returns>
    public Task<IDataTable> CreateTableAsync(
        string tableName,
        VersionInfo tableVersion,
        IEnumerable<ColumnInfo> tableSchema,
        CreationDisposition creationDisposition,
        CancellationToken ct);

    /// <summary>Delete a table in DataStore.</summary>
    /// <example>
    /// <code>
    ///    IDataStore datastore = new SqliteDataStore(...);
    ///    await datastore.DeleteTableAsync("MyTable", cancelTokenSource.Token);
    /// </code>
    /// </example>
    /// <param name="tableName">Table name to be deleted.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>No return value for this method.</returns>
    public Task DeleteTableAsync(string tableName, CancellationToken ct);

    /// <summary>Parse the db format datetime to dotnet format datetime.</summary>
    /// <param name="value">The string object to be parsed.</param>
    /// <returns>Returns parsed value as DateTimeOffset object.</returns>
    public DateTimeOffset ParseDateTimeDbFormat(string value);

    /// <summary>Constructor for IDbCommand objects given command text.</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = await SqliteDataStore.CreateAsync(file, ct);
    /// IDbCommand command = datastore.CreateCommand(connection, "SELECT * from MyTable WHERE guid=@guid");
    /// command.AddParameter(guid);
    /// </code>
    /// </example>
    /// <param name="connection">The connection to be wrapped. </param>
    /// <param name="text">The text to form the command. </param>
    /// <returns>Returns a command object that is used to invoke query on the table.</returns>
    public IDbCommand CreateCommand(IDbConnection connection, string text);

    /// <summary>Optimizes the database to reclaim space using the "vacuum" command if the freelist count is at least the given size threshold.</summary>
    /// <param name="sizeThreshold">The size threshold in MB.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Returns a asyncronous task.</returns>
    public Task OptimizeDbAsync(int sizeThreshold, CancellationToken ct);
}
