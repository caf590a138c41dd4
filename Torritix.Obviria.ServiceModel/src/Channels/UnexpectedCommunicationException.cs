/*
 * Sealed CommunicationException with just the standard constructors; callers can catch it by type
 * separately from other CommunicationException cases.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceModel.Channels;

[ExcludeFromCodeCoverage]
public sealed class UnexpectedCommunicationException : CommunicationException
{
    public UnexpectedCommunicationException()
        : base()
    {
    }

    public UnexpectedCommunicationException(string message)
        : base(message)
    {
    }

    public UnexpectedCommunicationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
