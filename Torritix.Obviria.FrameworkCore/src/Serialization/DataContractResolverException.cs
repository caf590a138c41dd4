/*
 * Defines an exception type with no added state, offering the three usual Exception constructors:
 * none, a message, or a message with an inner exception.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    public class DataContractResolverException : Exception
    {
        public DataContractResolverException() { }

        public DataContractResolverException(string message) : base(message) { }

        public DataContractResolverException(string message, Exception innerException) : base(message, innerException) { }
    }
}
