using System.Diagnostics;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.UserSession;

/// <summary>
/// Marks a collector (or one collection method) whose data must be collected in the signed-in user's session.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
public class UserSessionAttribute : Attribute
{
    /// <summary>Whose identity the user-session process collects under.</summary>
    public enum UserIdentity
    {
        User,
        ElevatedUser
    }

    public UserSessionAttribute(UserIdentity executionIdentity = UserIdentity.User) => ExecutionIdentity = executionIdentity;

    public UserIdentity ExecutionIdentity { get; }

    /// <summary>Whether the service may collect itself when the user's process cannot.</summary>
    public bool DefaultCollection { get; init; }
}

/// <summary>
/// Session-zero checks and collection through the user-session process.
/// </summary>
public static class Helper
{
    /// <summary>True when this process runs in session 0 (a service).</summary>
    public static bool InSessionZero => Process.GetCurrentProcess().SessionId == 0;

    /// <summary>
    /// Calls <paramref name="call"/> on the user-session process plugin; false when there is none, it is not
    /// functional, or the call fails.
    /// </summary>
    public static bool InvokeInUserProcess<T>(Func<IUserProcessProxy, T> call, IAgent agent, IDtpLog? log, out T results)
    {
        results = default!;
        var proxy = agent?.PluginManager?.FindPluginByType<IUserProcessProxy>();
        if (proxy is not { IsFunctional: true })
        {
            log?.Debug("No functional user-session process");
            return false;
        }

        try
        {
            results = call(proxy);
            return true;
        }
        catch (Exception e)
        {
            log?.Error(e, "The call in the user-session process failed");
            return false;
        }
    }
}
