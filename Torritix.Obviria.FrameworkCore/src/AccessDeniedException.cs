/*
 * Defines a sealed exception type for denied access, with the three usual exception constructors,
 * which pass the message and the inner exception to the base class.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore
{
    [ExcludeFromCodeCoverage]
    public sealed class AccessDeniedException : Exception
    {
        public AccessDeniedException() { }

        public AccessDeniedException(string message)
            :base(message) { }

        public AccessDeniedException(string message, Exception innerException)
            :base(message, innerException) { }
    }
}
