using System.Management;

namespace Torritix.TechHub.Plugins.SystemNotification.Events;

/// <summary>
/// The system is suspending, has resumed or its power status changed (WM_POWERBROADCAST), as the power mode
/// of a session sees it.
/// </summary>
public class PowerModeChangedEvent : BaseEvent
{
    public enum PowerMode
    {
        Resume = 1,
        StatusChange = 2,
        Suspend = 3
    }

    public PowerModeChangedEvent(PowerMode mode, DateTime occurrenceTime)
        : base(occurrenceTime)
        => Mode = mode;

    public PowerMode Mode { get; }
}

/// <summary>
/// The effective power mode changed (PowerRegisterForEffectivePowerModeNotifications).
/// </summary>
public class EffectivePowerModeEvent : BaseEvent
{
    public EffectivePowerModeEvent(EFFECTIVE_POWER_MODE effectivePowerMode, DateTime occurrenceTime)
        : base(occurrenceTime)
        => EffectivePowerMode = effectivePowerMode;

    public EFFECTIVE_POWER_MODE EffectivePowerMode { get; }
}

/// <summary>
/// A Plug and Play device was added, changed or removed (WMI instance events of Win32_PnPEntity).
/// </summary>
public class DeviceStateChangedEvent : BaseEvent
{
    public enum DeviceState
    {
        Added,
        Changed,
        Removed
    }

    public DeviceStateChangedEvent(DeviceState state, PropertyDataCollection propertyData, DateTime occurrenceTime)
        : base(occurrenceTime)
    {
        State = state;
        PropertyData = propertyData;
    }

    public DeviceState State { get; }

    /// <summary>The properties of the Win32_PnPEntity instance.</summary>
    public PropertyDataCollection PropertyData { get; }
}
