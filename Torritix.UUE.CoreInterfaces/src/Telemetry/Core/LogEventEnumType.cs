/*
 * Enumerates the kinds of telemetry log event; the seven values take 0 through 6 by declaration
 * order.
 */
namespace Torritix.UUE.CoreInterfaces.Telemetry.Core
{
    public enum LogEventEnumType
    {
        LogOneTimePing,
        LogEvent,
        LogMetricEvent,
        LogDdvAlertEvent,
        LogDdvSummaryEvent,
        LogComplexEvent,
        LogHeartBeat
    }
}
