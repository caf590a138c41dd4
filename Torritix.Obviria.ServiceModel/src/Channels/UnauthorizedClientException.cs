/*
 * Sealed CommunicationException with only the three standard constructors, so its type alone lets
 * callers catch this case apart from other communication errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceModel.Channels;

[ExcludeFromCodeCoverage]
public sealed class UnauthorizedClientException : CommunicationException
{
    public UnauthorizedClientException()
        : base()
    {
    }

    public UnauthorizedClientException(string message)
        : base(message)
    {
    }

    public UnauthorizedClientException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
