namespace Torritix.TechHub.Plugins.SystemNotification.Events;

/// <summary>
/// The power source changed (GUID_ACDC_POWER_SOURCE).
/// </summary>
public class AcDcPowerSourceEvent : BaseEvent
{
    /// <summary>SYSTEM_POWER_CONDITION.</summary>
    public enum SystemPowerCondition
    {
        Ac = 0,
        Dc = 1,
        Hot = 2
    }

    /// <summary>What a subscriber asks of the listener.</summary>
    public class UserArgument(bool auoReset)
    {
        /// <summary>Whether the subscriber wants the listener to start over with each run.</summary>
        public bool AutoReset { get; } = auoReset;
    }

    public AcDcPowerSourceEvent(SystemPowerCondition condition, DateTime occurrenceTime)
        : base(occurrenceTime)
        => Condition = condition;

    public SystemPowerCondition Condition { get; }
}

/// <summary>
/// The system is suspending or has resumed (WM_POWERBROADCAST).
/// </summary>
public class SuspendResumeNotificationEvent : BaseEvent
{
    public enum SuspendResumeType
    {
        Suspend = (int)RESUME_NOTIFICATION.PBT_APMSUSPEND,
        ResumeSuspend = (int)RESUME_NOTIFICATION.PBT_APMRESUMESUSPEND,
        ResumeAutomatic = (int)RESUME_NOTIFICATION.PBT_APMRESUMEAUTOMATIC,
        // The resume every wake-up sends (with or without a user), as 029 and 069 wait for it.
        Resume = ResumeAutomatic
    }

    public SuspendResumeNotificationEvent(SuspendResumeType type, DateTime occurrenceTime)
        : base(occurrenceTime)
        => Type = type;

    public SuspendResumeType Type { get; }
}

/// <summary>
/// A device of a watched interface class arrived or was removed (WM_DEVICECHANGE).
/// </summary>
public class DeviceChangeEvent : BaseEvent
{
    public enum EventType
    {
        DeviceArrival = 0x8000,
        DeviceRemoveComplete = 0x8004
    }

    /// <summary>The interface classes to watch, each with a filter on the device name.</summary>
    public class UserArgument(List<(Guid ClassId, Func<string, bool> NameFilter)> devices)
    {
        public List<(Guid ClassId, Func<string, bool> NameFilter)> Devices { get; } = devices;
    }

    public DeviceChangeEvent(EventType type, Guid classId, string deviceName, DateTime occurrenceTime)
        : base(occurrenceTime)
    {
        Type = type;
        ClassId = classId;
        DeviceName = deviceName;
    }

    public EventType Type { get; }

    public Guid ClassId { get; }

    public string DeviceName { get; }
}
