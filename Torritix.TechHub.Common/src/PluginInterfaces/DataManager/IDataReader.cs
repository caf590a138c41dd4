namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>Datastore interface.  Use to define a data reader object, which is usually Sqlite Datareader.</summary>
public interface IDataReader : IDisposable, IAsyncDisposable
{
    /// <summary>Gets a value indicating if the reader contain rows or not.That means either the first bool value of Read() is True (Regardless of column objects) or PostgreSQL RowsAffected>0 .</summary>
    /// <value>True If the reader contain rows, False Otherwise.</value>
    public bool HasRows { get; }

    /// <summary>Asynchronously advances the reader to the next record in a result set.</summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation; true if there are more rows, otherwise false.</returns>
    public Task<bool> ReadAsync(CancellationToken ct);

    /// <summary>Gets the specified named field from the current record in the database.</summary>
    /// <typeparam name="T">Generic wrapper to cast data.</typeparam>
    /// <param name="name">Value representation of FieldName.</param>
    /// <returns>Returns the value object.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Invalid Column value or column index mismatch update.</exception>
    /// <exception cref="InvalidCastException">Invalid cast column objects returned.</exception>
    public T GetFieldValue<T>(string name);

    /// <summary>Gets a value indicating whether the field of the current record contains a database null value.</summary>
    /// <param name="field">Field associated to check.</param>
    /// <returns>True If the field is null, False Otherwise.</returns>
    public bool IsDBNull(string field);
}
