using System.Reflection;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class MethodInfoExtensions
{
    /// <summary>Invokes the method on the target; a failure is logged and gives null.</summary>
    public static object? SafeInvoke(this MethodInfo method, object? target, IDtpLog log, object?[] args)
    {
        try
        {
            return method.Invoke(target, args);
        }
        catch (Exception ex)
        {
            log.Error($"{method.Name} failed").Debug(ex.InnerException ?? ex);
            return null;
        }
    }
}
