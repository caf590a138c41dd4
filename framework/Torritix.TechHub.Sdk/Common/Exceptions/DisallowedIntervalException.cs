using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Sdk.Common.Exceptions;

/// <summary>A collection interval shorter than the shortest one allowed for the datatype.</summary>
public class DisallowedIntervalException : DtpException
{
    public DisallowedIntervalException(string message) : base(message) { }
}
