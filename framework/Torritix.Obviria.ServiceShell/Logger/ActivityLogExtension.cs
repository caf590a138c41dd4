using System.Runtime.CompilerServices;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Activity log lines: what the service did for which calling application.
    /// </summary>
    public static class ActivityLogExtension
    {
        public static void ActivityNormal(this ILog log, string applicationName, string message, [CallerMemberName] string methodName = "")
        {
            log.Info($"[{applicationName}] {methodName}: {message}");
        }
    }
}
