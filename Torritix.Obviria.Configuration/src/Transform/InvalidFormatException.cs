/*
 * Sealed configuration exception for badly formed input, with the standard three constructors; as
 * a ConfigurationException, handlers for that base catch it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Configuration.Transform
{
    [ExcludeFromCodeCoverage]
    public sealed class InvalidFormatException : ConfigurationException
    {
        public InvalidFormatException()
        {
        }

        public InvalidFormatException(string message) :
            base(message)
        {
        }

        public InvalidFormatException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
