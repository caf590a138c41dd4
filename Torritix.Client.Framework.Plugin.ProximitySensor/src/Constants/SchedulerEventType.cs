namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    /// <summary>
    /// Values start at 1, so the default 0 names no timer and can stand for an unset value.
    /// </summary>
    public enum SchedulerEventType
    {
        WALSnoozeTimer = 1, //WAL-Walkaway Lock.
        ODSnoozeTimer = 2, //OD-Onlooker Detection
        LADDimmedTimer = 3, // Adaptive dimming -LAD
        LADTelemetryTimer = 4, // LAD telemetry report, every LADTelemetryTimerInDays days
        LADDimmedScheduler = LADTelemetryTimer
    }
}
