/*
 * Serializable exception with empty, message and message-plus-inner constructors that add nothing
 * to Exception.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
[Serializable]
public class WmiException : Exception
{
    public WmiException()
    {

    }
    public WmiException(string message) : base(message)
    {
    }

    public WmiException(string message, Exception inner) : base(message, inner)
    {
    }
}
