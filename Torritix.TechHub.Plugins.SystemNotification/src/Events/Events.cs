namespace Torritix.TechHub.Plugins.SystemNotification.Events;

/// <summary>
/// The base of every system event a listener delivers: when it happened.
/// </summary>
public abstract class BaseEvent
{
    protected BaseEvent(DateTime occurrenceTime) => OccurrenceTime = occurrenceTime;

    public DateTime OccurrenceTime { get; }
}

/// <summary>
/// One window message the hidden window received.
/// </summary>
public class Win32MessageArgument : EventArgs
{
    public Win32MessageArgument(uint message, nuint wParam, nuint lParam, DateTime timestamp)
    {
        Message = message;
        WParam = wParam;
        LParam = lParam;
        Timestamp = timestamp;
    }

    public uint Message { get; }

    public nuint WParam { get; }

    public nuint LParam { get; }

    public DateTime Timestamp { get; }
}

/// <summary>The power source GUID_ACDC_POWER_SOURCE reports (SYSTEM_POWER_CONDITION).</summary>
public enum POWER_SOURCE
{
    PoAc = 0,
    PoDc = 1,
    PoHot = 2
}

/// <summary>The battery charging state a power setting notification reports.</summary>
public enum POWER_CHARGING
{
}

/// <summary>The suspend and resume codes of WM_POWERBROADCAST.</summary>
public enum RESUME_NOTIFICATION
{
    PBT_APMSUSPEND = 0x4,
    PBT_APMRESUMESUSPEND = 0x7,
    PBT_APMRESUMEAUTOMATIC = 0x12
}
