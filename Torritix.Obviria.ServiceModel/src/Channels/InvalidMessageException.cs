/*
 * Exception for malformed block-framed messages: the stream code throws it for an unknown block
 * type or for a block shorter than its header states.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceModel.Channels;

[ExcludeFromCodeCoverage]
public sealed class InvalidMessageException : CommunicationException
{
    public InvalidMessageException()
        : base()
    {
    }

    public InvalidMessageException(string message)
        : base(message)
    {
    }

    public InvalidMessageException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
