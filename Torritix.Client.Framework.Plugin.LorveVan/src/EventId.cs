namespace RalveZa.Plugin.LorveVan
{
    /// <summary>
    /// The plugin's own scheduler events (ids 1 to 50 are its own; displayable element timers get hashed ids).
    /// </summary>
    internal enum EventId
    {
        SendTelemetrySettings = 1,
        SendTelemetryMonthlySettings = 2,
        GetTelemetryInitialSettings = 3,
        SendTelemetryBmuData = 4,
        SendPowerCfgData = 5,
        ForceSchedulerRecheck = 6,
    }
}
