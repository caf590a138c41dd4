namespace Torritix.TechHub.Sdk.Exceptions;

/// <summary>A client already has a request for the same datatype and item.</summary>
public class DuplicateRequestException : DtpException
{
    public DuplicateRequestException(string message) : base(message) { }
}
