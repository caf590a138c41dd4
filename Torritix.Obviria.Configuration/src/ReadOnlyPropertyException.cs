/*
 * Exception with the three standard constructors that derives directly from Exception, not from
 * ConfigurationException, so a handler that catches ConfigurationException does not catch it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Configuration
{
    [ExcludeFromCodeCoverage]
    public class ReadOnlyPropertyException : Exception
    {
        public ReadOnlyPropertyException()
        {
        }

        public ReadOnlyPropertyException(string message) :
            base(message)
        {
        }

        public ReadOnlyPropertyException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
