namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>Local-day helpers for schedules and daily/weekly runs.</summary>
public static class DateTimeOffsetExtensions
{
    /// <summary>The local calendar day of the instant.</summary>
    public static DateOnly ToDateOnly(this DateTimeOffset value) => DateOnly.FromDateTime(value.LocalDateTime);

    /// <summary>Midnight of the day at the given UTC offset.</summary>
    public static DateTimeOffset ToLocalMidnight(this DateOnly date, TimeSpan offset) => new(date.ToDateTime(TimeOnly.MinValue), offset);

    /// <summary>The local time zone's UTC offset at the instant.</summary>
    public static TimeSpan GetLocalUtcOffset(this DateTimeOffset value) => TimeZoneInfo.Local.GetUtcOffset(value);
}
