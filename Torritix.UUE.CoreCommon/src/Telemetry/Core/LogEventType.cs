namespace Torritix.UUE.CoreCommon.Telemetry.Core;

/// <summary>
/// Describes an event type to be sent to a cloud server.
/// </summary>
public enum LogEventType
{
    /// <summary>
    /// We need send this every 28 days
    /// </summary>
    LogOneTimePing,

    /// <summary>
    /// No remediation
    /// </summary>
    LogEvent,

    /// <summary>
    /// Telemetry data
    /// </summary>
    LogMetricEvent,

    /// <summary>
    /// No remediation (No alerts for end-user)
    /// </summary>
    LogDdvAlertEvent,

    /// <summary>
    /// Remediation may be required
    /// </summary>
    LogDdvSummaryEvent,

    /// <summary>
    /// More than 1 event sent at same time
    /// </summary>
    LogComplexEvent,

    /// <summary>
    /// Unified Agent Telemetry SDK Heartbeat Event
    /// </summary>
    LogHeartBeat,
}
