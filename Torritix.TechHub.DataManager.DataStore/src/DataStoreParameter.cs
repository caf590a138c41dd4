using System.Data;

namespace Torritix.TechHub.DataManager;

/// <summary>A data store parameter: name, DB type and value, bound by the SQLite commands.</summary>
internal sealed class DataStoreParameter : IDbDataParameter
{
    public DbType DbType { get; set; }

    public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

    public bool IsNullable => Value is null || Value == DBNull.Value;

    public string ParameterName { get; set; } = string.Empty;

    public string SourceColumn { get; set; } = string.Empty;

    public DataRowVersion SourceVersion { get; set; }

    public object? Value { get; set; }

    public byte Precision { get; set; }

    public byte Scale { get; set; }

    public int Size { get; set; }
}
