/*
 * Telemetry event tag strings extending TelemetryEventTag; most start with the same prefix, but
 * CalenderAlerts uses a different one and RestoreAlerts maps to a GUI tag.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CoreInterfaces.Telemetry;

namespace Torritix.UUE.CoreCommon.Telemetry
{
    [ExcludeFromCodeCoverage]
    public class EventTag : TelemetryEventTag
    {
        public const string SettingChange = "RalveZa-SettingChange";
        public const string MonthlySettings = "RalveZa-Monthly-Settings";
        public const string UPDSnoozeClick = "RalveZa-UPDSnoozeClick";
        public const string AudioTelemetry = "RalveZa-AudioTelemetry";
        public const string RestoreAlerts = "RalveZa-GUI";
        public const string CalenderAlerts = "SystemPowerConfiguration-PeakShiftConfig";
    }
}
