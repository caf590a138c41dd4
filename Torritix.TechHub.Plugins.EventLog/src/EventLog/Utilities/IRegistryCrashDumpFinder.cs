namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>Where the system writes its crash dump.</summary>
public interface IRegistryCrashDumpFinder
{
    string? GetCrashDumpPath();
}
