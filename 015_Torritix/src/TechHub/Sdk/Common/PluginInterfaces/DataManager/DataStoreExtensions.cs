using System.Data;
using System.Globalization;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>Names, operators and conditions as the data store writes them into its SQL.</summary>
public static class DataStoreExtensions
{
    private static readonly string[] LogicalOperators = ["=", "==", "!=", "<>", "<", "<=", ">", ">=", "LIKE", "IS", "IS NOT"];

    /// <summary>A name or value without surrounding blanks and quotes.</summary>
    public static string Canonicalize(this string value) => value?.Trim().Trim('"', '\'', '[', ']', '`');

    public static void ValidateLogicalOperator(this string operation)
    {
        if (!LogicalOperators.Contains(operation?.Trim(), StringComparer.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"Invalid logical operator \"{operation}\"");
        }
    }

    public static void ValidateConjunctionParameter(this string conjunction)
    {
        if (conjunction?.Trim().ToUpperInvariant() is not ("AND" or "OR" or ","))
        {
            throw new InvalidOperationException($"Invalid conjunction \"{conjunction}\"");
        }
    }

    /// <summary><c>name op value</c> for each condition, joined by the conjunction.</summary>
    public static string FormatParametersAndValues(this IEnumerable<(IDbDataParameter Param, string Op)> conditions, string conjunction)
    {
        var list = conditions.ToList();
        conjunction = string.IsNullOrWhiteSpace(conjunction) ? "AND" : conjunction;
        conjunction.ValidateConjunctionParameter();
        foreach (var (_, op) in list)
        {
            op.ValidateLogicalOperator();
        }

        return string.Join($" {conjunction.Trim()} ", list.Select(c => $"\"{c.Param.ParameterName.Canonicalize()}\" {c.Op.Trim()} {ToLiteral(c.Param)}"));
    }

    /// <summary><c>name = value</c> for each parameter, joined by the conjunction (",", "AND", "OR").</summary>
    public static string FormatParametersAndValues(this IEnumerable<IDbDataParameter> parameters, string conjunction)
        => parameters.Select(p => (p, "=")).FormatParametersAndValues(conjunction);

    public static string FormatJoinParameters(this string table, string other, IEnumerable<(IDbDataParameter Left, IDbDataParameter Right)> joinParameters)
        => string.Join(" AND ", joinParameters.Select(j =>
            $"\"{table}\".\"{j.Left.ParameterName.Canonicalize()}\" = \"{other}\".\"{j.Right.ParameterName.Canonicalize()}\""));

    /// <summary>A parameter's value as an SQL literal: numbers as they are, text quoted with its quotes doubled.</summary>
    private static string ToLiteral(IDbDataParameter p)
    {
        var value = p.Value;
        if (value is null || value == DBNull.Value)
        {
            return "NULL";
        }

        return value switch
        {
            bool b => b ? "1" : "0",
            sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal
                when p.DbType is not (DbType.String or DbType.AnsiString) => Convert.ToString(value, CultureInfo.InvariantCulture),
            DateTimeOffset d => Quote(d.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)),
            Enum e => Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture),
            _ => Quote(Convert.ToString(value, CultureInfo.InvariantCulture))
        };

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
    }

    /// <summary>Parses a stored or given time; a time without offset is taken as UTC.</summary>
    public static DateTimeOffset ParseToUtcTime(this string value)
        => DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
}
