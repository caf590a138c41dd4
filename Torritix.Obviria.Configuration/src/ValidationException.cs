/*
 * Configuration exception that carries, in Result, the object a validation returned, such as the
 * result of ConfigValidator.Validate; each constructor takes it, and derived classes may replace
 * it through the protected setter.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Configuration
{
    [ExcludeFromCodeCoverage]
    public class ValidationException : ConfigurationException
    {
        public object? Result { get; protected set; }

        public ValidationException(object? result)
        {
            Result = result;
        }

        public ValidationException(object? result, string message) :
            base(message)
        {
            Result = result;
        }

        public ValidationException(object? result, string message, Exception innerException) :
            base(message, innerException)
        {
            Result = result;
        }
    }
}
