using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>Creates an exception after logging its message (and the details at debug level).</summary>
public static class ExceptionExtension
{
    public static T CreateExceptionAndLog<T>(string message, IDtpLog log, string details) where T : Exception
    {
        log?.Error(message).Debug($"{message}: {details}");
        return (T)Activator.CreateInstance(typeof(T), $"{message}: {details}")!;
    }
}
