/*
 * Exception for an unavailable service. Only the inner-exception constructor prefixes the message,
 * so "timeout" becomes "Proximity raised an exception:timeout", with no space.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException()
        {
        }

        public ServiceUnavailableException(string message)
            : base(message)
        {
        }

        public ServiceUnavailableException(string message, Exception innerException)
            : base("Proximity raised an exception:" + message, innerException)
        {
        }
    }
}
