namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// The installer's mode as reported in install telemetry: the default install type or any other (advanced).
    /// </summary>
    public enum InstallMode
    {
        Default,
        Advanced,
    }
}
