using System.Data;
using System.Data.SQLite;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.DataManager;

/// <summary>Names and column types as the SQLite data store accepts them.</summary>
internal static class SQLiteHelper
{
    private static readonly HashSet<Type> ColumnTypes =
    [
        typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(byte), typeof(ushort), typeof(uint), typeof(bool),
        typeof(float), typeof(double), typeof(Guid), typeof(string), typeof(Version), typeof(TimeSpan), typeof(DateTime),
        typeof(DateTimeOffset), typeof(byte[])
    ];

    public static string Canonicalize(string name) => name.Canonicalize();

    public static void ValidateColumnType(Type type)
    {
        if (!ColumnTypes.Contains(type))
        {
            throw new DtpException($"The column type {type} cannot be stored");
        }
    }
}

/// <summary>Opens a connection with a transaction begun on it.</summary>
internal sealed class TransactionalConnectionFactory(string connectionString) : ITransactionalConnectionFactory
{
    public async Task<ITransactionalConnection> CreateAsync()
    {
        var connection = new SQLiteConnection(connectionString);
        await connection.OpenAsync();
        return new TransactionalConnection(connection, connection.BeginTransaction());
    }

    private sealed class TransactionalConnection(SQLiteConnection connection, SQLiteTransaction transaction) : ITransactionalConnection
    {
        public IDbCommand CreateCommand(string commandText) => new SQLiteCommand(commandText, connection, transaction);

        public Task CommitAsync() => transaction.CommitAsync();

        public Task RollbackAsync() => transaction.RollbackAsync();

        public async ValueTask DisposeAsync()
        {
            await transaction.DisposeAsync();
            await connection.DisposeAsync();
        }
    }
}
