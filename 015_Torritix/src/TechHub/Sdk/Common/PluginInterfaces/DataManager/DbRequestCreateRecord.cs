using System.Data;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>
/// A parameter described by name, value and type; the data store turns it into its own parameter.
/// </summary>
public sealed record DbParameterDescriptor(string Name, object? Value, DbType DbType)
{
    public static DbParameterDescriptor Create(string name, object? value, DbType dbType) => new(name, value, dbType);

    /// <summary>Identifiers and other values without a DB type of their own are stored as strings.</summary>
    public static DbParameterDescriptor Create(string name, object? value) => value switch
    {
        int => new(name, value, DbType.Int32),
        long => new(name, value, DbType.Int64),
        bool => new(name, value, DbType.Boolean),
        double => new(name, value, DbType.Double),
        byte[] => new(name, value, DbType.Binary),
        DateTimeOffset => new(name, value, DbType.DateTimeOffset),
        DateTime => new(name, value, DbType.DateTime),
        Enum e => new(name, Convert.ToInt32(e), DbType.Int32),
        null => new(name, null, DbType.String),
        _ => new(name, value.ToString(), DbType.String)
    };

    public IDbDataParameter ToDbDataParameter(IDataStorePlugin dataStore, CancellationToken ct)
        => dataStore.CreateParameterAsync(Name, Value, DbType, ct).AsTask().GetAwaiter().GetResult();
}

/// <summary>The parameters of one record to create.</summary>
public sealed record DbRequestCreateRecord(IEnumerable<DbParameterDescriptor> Parameters)
{
    public DbRequestCreateRecord(params DbParameterDescriptor[] parameters) : this((IEnumerable<DbParameterDescriptor>)parameters)
    {
    }

    public DbRequestCreateRecord(DbParameterDescriptor first, IEnumerable<DbParameterDescriptor> rest) : this(rest.Prepend(first))
    {
    }

    public static DbRequestCreateRecord Create(IEnumerable<DbParameterDescriptor> parameters) => new(parameters);
}
