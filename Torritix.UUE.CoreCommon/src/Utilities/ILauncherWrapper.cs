using System.Diagnostics;

namespace Torritix.UUE.CoreCommon.Utilities;

/// <summary>
/// This wrapper class encapsulates application launch routing.
/// </summary>
public interface ILauncherWrapper
{
    /// <summary>
    /// Launch blocks the caller; LaunchAsync reports success as a bool.
    /// </summary>
    void Launch(string launchArguments);

    Task<bool> LaunchAsync(string launchArguments);

    /// <summary>
    /// Lets a caller start a process with its own settings.
    /// </summary>
    void Start(ProcessStartInfo info);
}
