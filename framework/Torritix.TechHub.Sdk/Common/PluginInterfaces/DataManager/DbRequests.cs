using System.Data;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>
/// A column value for a record to write, before the data store turns it into its own parameter. Without a
/// DbType, the type is taken from the value.
/// </summary>
public sealed record DbParameterDescriptor(string Name, object? Value, DbType DbType)
{
    public static DbParameterDescriptor Create(string name, object? value, DbType? dbType = null)
        => new(name, value, dbType ?? DbTypeOf(value));

    private static DbType DbTypeOf(object? value) => value switch
    {
        string or ItemId => DbType.String,
        int => DbType.Int32,
        long => DbType.Int64,
        double => DbType.Double,
        bool => DbType.Boolean,
        DateTimeOffset => DbType.DateTimeOffset,
        DateTime => DbType.DateTime,
        TimeSpan => DbType.Time,
        byte[] => DbType.Binary,
        Guid => DbType.Guid,
        not null when value.GetType().BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Identifier<>) => DbType.Guid,
        _ => DbType.Object
    };
}

/// <summary>
/// One record to create, as its column values.
/// </summary>
public sealed class DbRequestCreateRecord
{
    public DbRequestCreateRecord(params DbParameterDescriptor[] parameters) => Parameters = parameters;

    public IReadOnlyList<DbParameterDescriptor> Parameters { get; }

    public static DbRequestCreateRecord Create(IEnumerable<DbParameterDescriptor> parameters) => new([.. parameters]);
}
