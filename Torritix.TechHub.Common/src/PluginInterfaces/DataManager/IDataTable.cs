using System.Data;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>DataTable interface.  This is used to store and retrieve data from the store as a table. </summary>
public interface IDataTable : IDisposable
{
    /// <summary>Gets the name of the table.</summary>
    public string TableName { get; init; }

    /// <summary>Gets the current version of the table.</summary>
    /// <value>Returns the version of the table as VersionInfo object. </value>
    public VersionInfo TableVersion { get; init; }

    /// <summary>A constructor for IDbCommand.</summary>
    /// <param name="connection">The connection to be wrapped.</param>
    /// <param name="commandText">The command text that is used to execute the command.</param>
    /// <returns>Returns a new IDbCommand object.</returns>
    public IDbCommand CreateCommand(IDbConnection connection, string commandText);

    /// <summary>Add an Index. Not that the name of the Index needs to be defined in a parameter and has to start with the prefix "@Index".</summary>
    /// <param name="parameters">An enumerable collection of parameters that defines the column to be indexed.</param>
    /// <param name="uniqueIndexBehavior">Unique index behavior.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Task that indicates the index has been created succesfully.</returns>
    /// <exception cref="ArgumentException"> Invalid Index Parameters.</exception>
    public Task AddIndexAsync(IEnumerable<IDbDataParameter> parameters, UniqueIndexBehavior uniqueIndexBehavior, CancellationToken ct);

    /// <summary>Adds a Unique Index. Not that the name of the Index needs to be defined in a parameter and has to start with the prefix "@Index".</summary>
    /// <example>
    /// <code>
    /// IDataStore datastore = new SqliteDataStore(...);
    /// IDataTable datatable = await datastore.CreateTableAsync("MyTable", version, schema, disposition, cancelTokenSource.Token);
    /// IEnumerable&lt;IDbDataParameter&gt; index_parameter;
    /// index_parameter.add(cmd.createparameter("@indexname","myindex");
    /// index_parameter.add(cmd.createParameter("column1"));
    /// index_parameter.add(cmd.createParameter("column2"));
    /// datatable.AddUniqueIndexAsync(index_parameter, ignorethrow, cancelTokenSource.Token);
    /// </code>
    /// </example>
    /// <param name="parameters">An enumerable collection of parameters that defines the column to be indexed. First parameter needs to be the name of index. Following parameters
    /// need to be the column names that are used to set up the index.
    /// </param>
    /// <param name="ignoreThrow">If set to true and if there's a exception in adding the index, an error is logged and throw will not be raised. If false, an exception will be thrown.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Task that indicates the index has been created succesfully.</returns>
    /// <exception cref="ArgumentException"> Invalid Index Parameters.</exception>
    [Obsolete("Use AddIndexAsync instead.")]
    public Task AddUniqueIndexAsync(IEnumerable<IDbDataParameter> parameters, bool ignoreThrow, CancellationToken ct);

    /// <summary>Creates a new Record in the table.</summary>
    /// <example>
    /// <code>
    /// await datatable.CreateRecordAsync( parameters, cancelTokenSource.Token);
    /// </code>
    /// </example>
    /// <param name="parameters">An enumerable collection of parameters that defines the column values to be inserted with a command parameter.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns number of records inserted.</returns>
    /// <exception cref="ArgumentException"> Invalid Create Parameters.</exception>
    public Task<int> CreateRecordAsync(IEnumerable<IDbDataParameter> parameters, CancellationToken cancellationToken);

    /// <summary>Reads an existing Record in the table with the given index paramters.</summary>
    /// <example>
    /// <code>
    /// await datatable.ReadRecordAsync(conditionParameters, "AND", cancelTokenSource.Token);
    /// </code>
    /// </example>
    /// <param name="conditionParameters">An enumerable collection of parameters that defines the column values to be filtered.</param>
    /// <param name="conjuctionParameter">A value or/and (optional).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task that indicates the table has been read succesfully.</returns>
    /// <exception cref="ArgumentException">Null Or Empty Index Parameters.</exception>
    public Task<System.Data.DataSet> ReadRecordAsync(IEnumerable<(IDbDataParameter, string)> conditionParameters, string conjuctionParameter, CancellationToken cancellationToken);

    /// <summary>This API is used for reading the records of this table with another table .
    /// using SQL Inner Join will filter out records that meet the following conditions:
    /// records from 2 tables that do not have the same value in respective columns in one table's join parameters, as well as
    /// records from 2 tables that do not meet the conditions (in parameters parameter provided).<br />
    /// Sample SQL Query might be of the form:<br />
    /// SELECT * FROM thisTableName INNER JOIN joinTable <br />
    /// ON joinedTable.column1=thisTableName.column1 AND <br />
    /// joinedTable.column2=thisTableName.column2 <br />
    /// WHERE (insertTime >= mytime AND ConfigScuecssTask= succes)).
    /// </summary>
    /// <param name="other">Table to join.</param>
    /// <param name="conjuctionParameter">A value or/and (optional).</param>
    /// <param name="joinParameters">The parameters that defines how the join will be made.</param>
    /// <param name="conditionParameters">An enumerable collection of parameters that defines the column values to be filtered.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns the dataset of Inner Joined table.</returns>
    public Task<System.Data.DataSet> ReadRecordInnerJoinAsync(IDataTable other, IEnumerable<(IDbDataParameter, IDbDataParameter)> joinParameters, IEnumerable<(IDbDataParameter, string)> conditionParameters, string conjuctionParameter, CancellationToken cancellationToken);

    /// <summary>This api supports aggregation of data of the same type. This API gives the readStream to the aggregated data from the table.
    ///  SQL Datatables.select(filterExpression) api does not allow larger than 2GB of data, and gets an exception for large data arithmetic overflow.
    ///  Sqlite also limits the page size as to 8MB per page. Therefore, to fetch, aggregate or filter.
    /// As the size of the database increases, the overhead of reading for this stream affects the performance due to LIMIT/OFFSET clauses.
    /// To overcome the reading overhead for large DBs, database should have PRIMARY KEY as RowIdAlias(ROWID ALIAS) field and the table
    /// should have index for identifying timestamp parameter.Using these RowId and timestamp, the database reader decreases the memory overhead.
    /// Sample SQL Query might be of the form:<br />
    /// SELECT * from thisTableName WHERE (insertTime >= mytime AND ConfigScuecssTask= succes)).
    /// </summary>
    /// <example>
    /// <code>
    /// CancellationTokenSource cancellationTokenSource = new();
    /// using (IDataReader reader = await datatable.ReadRecordStreamAsync(timeParameterArray, "AND", cancellationTokenSource.Token).ConfigureAwait(false))
    /// {
    ///    while (await reader.ReadAsync(cancellationTokenSource.Token).ConfigureAwait(false))
    ///    {
    ///        var data1 = reader.GetFieldValue&lt;string&gt;("ConfigSuccessTask");
    ///        var data2 = reader.GetFieldValue&lt;DateTime&gt;("ConfigSuccessTimestamp");
    ///        var data3 = reader.GetFieldValue&lt;string&gt;("UpdateConfigStatus");
    ///    }
    /// } 
    /// </code>
    /// </example>
    /// <param name="conditionParameters">An enumerable collection of parameters that defines the column values to be filtered.</param>
    /// <param name="conjuctionParameter">A value or/and (optional).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task that indicates the table has been read succesfully.</returns>
    public Task<IDataReader> ReadRecordStreamAsync(IEnumerable<(IDbDataParameter, string)> conditionParameters, string conjuctionParameter, CancellationToken cancellationToken);

    /// <summary>Update the Key-value of a record .
    ///  Sample SQL Query might be of the form:<br />
    /// UPDATE tablename SET columnKeyName = columnKeyValue WHERE id=someID.
    /// </summary>
    /// <param name="id">The record needed to be updated.</param>
    /// <param name="updateParameters">An enumerable collection of parameters that defines the updated column values.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns number of records updated.</returns>
    public Task<int> UpdateRecordAsync(IDbDataParameter id, IEnumerable<IDbDataParameter> updateParameters, CancellationToken cancellationToken);

    /// <summary>Updates an existing record in the database based on the provided index parameters.
    /// This method is used to update a record based on a single id or more than one condition parameters (indication of multi update).
    /// </summary>
    /// <param name="indexParameters">The parameters to locate the record to be updated.</param>
    /// <param name="updateParameters">The column parameters of the record to be updated.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The number of records updated.</returns>
    /// <exception cref="ArgumentException">Invalid Index or Update Parameters.</exception>
    public Task<int> UpdateRecordAsync(IEnumerable<IDbDataParameter> indexParameters, IEnumerable<IDbDataParameter> updateParameters, CancellationToken cancellationToken);

    /// <summary>Delete an existing record in the Table .
    /// Sample SQL Query might be of the form:<br />
    /// DELETE from table where id=@idParameter.
    /// </summary>
    /// <param name="id">The record needed to be deleted.</param>
    /// <param name="operation">Add the operation needed to adjust this query(Not required in this parameter).</param>
    /// <param name="conditionParameters">An enumerable collection of parameters that defines the column values to be filtered.</param>
    /// <param name="conditionOperation">The operation between the condition parameters(!=,&gt;,&lt;,OR,AND,LIKE).</param>
    /// <param name="conjunctiveOperator">The operator between different conditions(OR,AND,etc).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns the number of records deleted.</returns>
    public Task<int> DeleteRecordAsync(IDbDataParameter id, string operation, IEnumerable<IDbDataParameter> conditionParameters, string conditionOperation, string conjunctiveOperator, CancellationToken cancellationToken);

    /// <summary>Delete existing records in the Table .
    /// Sample SQL Query might be of the form:<br />
    /// DELETE from table where id=@idParameter.
    /// </summary>
    /// <param name="id">The record needed to be deleted.</param>
    /// <param name="operation">The operation needed to be set between id and other parameters (&lt;, &gt;, and, etc).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns the number of records deleted.</returns>
    public Task<int> DeleteRecordAsync(IDbDataParameter id, string operation, CancellationToken cancellationToken);

    /// <summary>Constructor for TransactionFactory.</summary>
    /// <returns>Transactional connection.</returns>
    public ITransactionalConnectionFactory GetTransactionalConnectionFactory();

    /// <summary>A overloaded function for API supporting Transactions.</summary>
    /// <param name="parameters">An enumerable collection of parameters that defines the column values to be inserted with a command parameter.</param>
    /// <param name="connection">Connection for Transactional API.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns number of records inserted.</returns>
    public Task<int> CreateRecordAsync(IEnumerable<IDbDataParameter> parameters, ITransactionalConnection connection, CancellationToken cancellationToken);

    /// <summary>An overloaded function for API supporting Transactions creating one row in every open transaction.</summary>
    /// <param name="parameters">An enumerable collection of parameters that defines the column values to be inserted with a command parameter.</param>
    /// <param name="connection">Connection for Transactional API.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns the row id of the inserted record.</returns>
    public Task<long> CreateRecordAndReturnRowIdAsync(IEnumerable<IDbDataParameter> parameters, ITransactionalConnection connection, CancellationToken cancellationToken);
}
