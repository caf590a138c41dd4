using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Sdk.Common.Exceptions;

/// <summary>A periodic request duration longer than the longest one allowed.</summary>
public class DisallowedDurationException : DtpException
{
    public DisallowedDurationException(string message) : base(message) { }
}
