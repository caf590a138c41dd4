using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// An executor call made while its request handler is missing, unavailable, or the client app is not registered.
/// </summary>
public class ExecutorNotInitializedException : DtpException
{
    public ExecutorNotInitializedException(string message) : base(message) { }
}

/// <summary>
/// A default-alert subscription the analytics request handler already holds.
/// </summary>
public class ExecutorAlreadySubscribeAlertException : DtpException
{
    public ExecutorAlreadySubscribeAlertException(string message) : base(message) { }
}
