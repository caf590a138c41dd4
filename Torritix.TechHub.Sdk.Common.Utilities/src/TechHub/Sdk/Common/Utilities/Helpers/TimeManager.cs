namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>The clock and the local time zone.</summary>
public interface ITimeManager
{
    DateTimeOffset GetCurrentUtcTime();

    TimeSpan GetTimeZoneOffset();
}

/// <inheritdoc />
public class TimeManager : ITimeManager
{
    public DateTimeOffset GetCurrentUtcTime() => DateTimeOffset.UtcNow;

    public TimeSpan GetTimeZoneOffset() => TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
}
