using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Exceptions;

/// <summary>A commodity member (property, event) is not supported.</summary>
public class MemberNotSupportedException : DtpException
{
    public MemberNotSupportedException(string member) : base($"The member {member} is not supported.") { }
}

/// <summary>A collection interval is not allowed.</summary>
public class InvalidIntervalException : DtpException
{
    public InvalidIntervalException(string message) : base(message) { }
}
