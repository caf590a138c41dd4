using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry;

/// <summary>
/// A fixed client name tags every telemetry event from this client.
/// </summary>
[ExcludeFromCodeCoverage]
public static class TelemetryEventValue
{
    /// <summary>
    /// Client name for telemetry transferred by SDK(TH), which client is this plugin belong to.
    /// </summary>
    public const string ClientNameValue = "RalveZa";
}
