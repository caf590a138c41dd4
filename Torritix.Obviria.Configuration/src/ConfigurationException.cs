/*
 * Base exception for configuration failures, with the three standard constructors;
 * InvalidFormatException and ValidationException derive from it, so catching it covers both.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Configuration
{
    [ExcludeFromCodeCoverage]
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        {
        }

        public ConfigurationException(string message) :
            base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
