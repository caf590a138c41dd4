/// <summary>
///     Represents startup result.
/// </summary>
namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// The last two values mean another instance was already running and this one was not started.
    /// </summary>
    public enum StartupResult
    {
        /// <summary>
        ///     Continue startup.
        /// </summary>
        ContinueStartup,

        /// <summary>
        ///     Break startup.
        /// </summary>
        BreakStartup,

        /// <summary>
        ///     Specified instance has been already active, and has been activated.
        /// </summary>
        FirstInstanceActivated,

        /// <summary>
        ///     Specified instance has been already active, but failed to activate it.
        /// </summary>
        FailedActivateFirstInstance
    }
}
