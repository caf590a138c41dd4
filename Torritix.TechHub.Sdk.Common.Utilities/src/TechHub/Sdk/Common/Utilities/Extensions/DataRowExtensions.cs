/*
 * Reads a row column as a long, accepting only values boxed as int or long; DBNull or any other
 * type throws ArgumentException carrying the field name.
 */
using System.Data;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class DataRowExtensions
{
    public static long GetIntegerField(this DataRow row, string? fieldName)
    {
        var val = row[fieldName!];
        switch (val)
        {
            case int i:
                return i;
            case long l:
                return l;
            default: throw new ArgumentException(fieldName);
        }
    }
}
