using System.Data;
using System.Globalization;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>Typed reads of the identifier, time and blob columns the data managers store, and the unix time they store.</summary>
public static class DataRowIdentifierExtensions
{
    public static ClientAppId GetClientAppIdField(this DataRow row, string fieldName) => new(row[fieldName].ToString()!);

    public static DatatypeId GetDatatypeIdField(this DataRow row, string fieldName) => new(row[fieldName].ToString()!);

    public static ItemId GetItemIdField(this DataRow row, string fieldName) => new(row[fieldName].ToString()!);

    public static CollectionRequestId GetCollectionRequestIdField(this DataRow row, string fieldName) => new(row[fieldName].ToString()!);

    public static TimeSpan GetTimeSpanField(this DataRow row, string fieldName) => TimeSpan.Parse(row[fieldName].ToString()!, CultureInfo.InvariantCulture);

    /// <summary>A "yyyy-MM-dd HH:mm:ss.fff" UTC column, or unix seconds.</summary>
    public static DateTimeOffset? GetDateTimeOffsetField(this DataRow row, string fieldName)
        => row[fieldName] switch
        {
            DBNull => null,
            long l => DateTimeOffset.FromUnixTimeSeconds(l),
            int i => DateTimeOffset.FromUnixTimeSeconds(i),
            var v => DateTimeOffset.ParseExact(v.ToString()!, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal)
        };

    public static byte[]? GetByteArrayField(this DataRow row, string fieldName) => row[fieldName] as byte[];

    public static long ToUnix(this DateTimeOffset value) => value.ToUnixTimeSeconds();
}
