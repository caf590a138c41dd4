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

    /// <summary><c>name op @placeholder</c> for each condition, joined by the conjunction; <see cref="AddParameterValues"/> gives the values.</summary>
    public static string FormatParametersAndValues(this IEnumerable<(IDbDataParameter Param, string Op)> conditions, string conjunction)
    {
        var list = conditions.ToList();
        conjunction = string.IsNullOrWhiteSpace(conjunction) ? "AND" : conjunction;
        conjunction.ValidateConjunctionParameter();
        foreach (var (_, op) in list)
        {
            op.ValidateLogicalOperator();
        }

        return string.Join($" {conjunction.Trim()} ", list.Select((c, i) => $"\"{c.Param.ParameterName.Canonicalize()}\" {c.Op.Trim()} {Placeholder(conjunction, i)}"));
    }

    /// <summary><c>name = @placeholder</c> for each parameter, joined by the conjunction (",", "AND", "OR").</summary>
    public static string FormatParametersAndValues(this IEnumerable<IDbDataParameter> parameters, string conjunction)
        => parameters.Select(p => (p, "=")).FormatParametersAndValues(conjunction);

    /// <summary>Adds the values of the conditions that <see cref="FormatParametersAndValues(IEnumerable{ValueTuple{IDbDataParameter, string}}, string)"/> wrote as placeholders.</summary>
    public static void AddParameterValues(this IDbCommand command, IEnumerable<(IDbDataParameter Param, string Op)> conditions, string conjunction)
    {
        conjunction = string.IsNullOrWhiteSpace(conjunction) ? "AND" : conjunction;
        foreach (var (c, i) in (conditions ?? []).Select((c, i) => (c, i)))
        {
            var p = command.CreateParameter();
            p.ParameterName = Placeholder(conjunction, i);
            p.Value = ToDbValue(c.Param.Value);
            command.Parameters.Add(p);
        }
    }

    public static void AddParameterValues(this IDbCommand command, IEnumerable<IDbDataParameter> parameters, string conjunction)
        => command.AddParameterValues(parameters?.Select(p => (p, "=")), conjunction);

    public static string FormatJoinParameters(this string table, string other, IEnumerable<(IDbDataParameter Left, IDbDataParameter Right)> joinParameters)
        => string.Join(" AND ", joinParameters.Select(j =>
            $"\"{table}\".\"{j.Left.ParameterName.Canonicalize()}\" = \"{other}\".\"{j.Right.ParameterName.Canonicalize()}\""));

    /// <summary>Set values (",") and conditions take placeholders of their own, so one command can hold both.</summary>
    private static string Placeholder(string conjunction, int index) => (conjunction.Trim() == "," ? "@set" : "@where") + index;

    /// <summary>A value as the data store keeps it: times in its text format, enums as numbers.</summary>
    private static object ToDbValue(object value) => value switch
    {
        null => DBNull.Value,
        DateTimeOffset d => d.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        Enum e => Convert.ToInt64(e),
        _ => value
    };

    /// <summary>Parses a stored or given time; a time without offset is taken as UTC.</summary>
    public static DateTimeOffset ParseToUtcTime(this string value)
        => DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
}
