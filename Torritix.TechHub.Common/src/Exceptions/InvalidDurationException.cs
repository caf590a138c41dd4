using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Exceptions;

/// <summary>A request duration is not allowed.</summary>
public class InvalidDurationException : DtpException
{
    public InvalidDurationException(string message) : base(message) { }
}
