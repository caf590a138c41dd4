using System;
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public enum PowerStatus
    {
        /// <summary>
        /// Zero is the unknown state, so a default PowerStatus reads as unknown, not as on AC or
        /// battery.
        /// </summary>
        UnknownPowerStatus = 0,
        AdapterConnected = 1,
        OnBattery = 2,
    }

    public class PowerDeliveryMode
    {
        /// <summary>
        /// Timeouts are in seconds, so a 10-minute display timeout reads 600.
        /// </summary>
        public uint? TurnOffDisplayAfterSeconds;    // CONSOLELOCK time for power mode
        public uint? SleepAfterSeconds;             // STANDBYIDLE time for power mode
        public uint? DisplayBrightnessPercentage;   // DISPBRIGHTNESS system display brightness for power mode
    }

    public class PowerPlan
    {
        public string Name;
        public bool? Active;                        // Current power plan is active
        /// <summary>
        /// AC and DC settings are held apart; either may be null if that mode was not read.
        /// </summary>
        public PowerDeliveryMode ACMode;            // ACPowerMode object
        public PowerDeliveryMode DCMode;            // DCPowerMode object
        public List<string> Capability;
    }

    public class PowerSource
    {
        public PowerStatus State;                   // AC or DC power
    }

    
    public class PowerSourceChangeEvent
    {
        public PowerStatus StateChange;             // Power status has been changed
        /// <summary>
        /// Nullable, so an event with no known time keeps null rather than a default date.
        /// </summary>
        public DateTimeOffset? Timestamp;           // UTC time of when the power status is changed from DC to AC or vice versa
    }
}
