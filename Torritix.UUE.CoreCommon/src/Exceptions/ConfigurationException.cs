/*
 * Exception for configuration failures; the two-argument constructor builds its message from the
 * contract name and keeps the causing exception as the inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        { }

        public ConfigurationException(string message) : base(message)
        { }

        public ConfigurationException(string contractName, Exception exception)
            : base($"Unable to create the '{contractName}' configuration instance", exception)
        {

        }
    }
}
