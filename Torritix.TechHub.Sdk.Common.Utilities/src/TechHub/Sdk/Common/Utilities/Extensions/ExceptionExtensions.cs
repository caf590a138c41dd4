using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class ExceptionExtensions
{
    /// <summary>Logs a failed operation and gives the exception to throw: a DTP exception as it is, any other wrapped in one.</summary>
    public static Exception WrapAndLog(this Exception exception, string context, IDtpLog log, string operation)
    {
        log.Error($"{operation} failed").Debug(exception, context);
        return exception as DtpException ?? new DtpException($"{operation} failed: {context}", exception);
    }
}
