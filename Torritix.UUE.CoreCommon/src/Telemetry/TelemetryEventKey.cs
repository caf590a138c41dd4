/*
 * Holds telemetry event key names as constants, excluded from coverage. nameof makes each key
 * equal its member name, so renaming a member changes the key that is sent.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry;

[ExcludeFromCodeCoverage]
public static class MonthlyTelemetryEventKey
{
    public const string Value = nameof(Value);
    public const string Locked = nameof(Locked);
    public const string ClientName = nameof(ClientName);
    public const string Message = nameof(Message);
}

[ExcludeFromCodeCoverage]
public static class TelemetryEventKey
{
    public const string PluginName = nameof(PluginName);
    public const string PropertyName = nameof(PropertyName);
    public const string ValueFrom = nameof(ValueFrom);
    public const string ValueTo = nameof(ValueTo);
    public const string ClientName = nameof(ClientName);
    public const string ClientVersion = nameof(ClientVersion);
    public const string Result = nameof(Result);
    public const string FeatureName = nameof(FeatureName);
    /// <summary>
    /// This is the one key not taken from its member name: FeatureAction is sent as Action.
    /// </summary>
    public const string FeatureAction = "Action";
}
