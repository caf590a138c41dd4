/*
 * CryptographicException subtype for expired data. It adds only the three usual constructors and
 * is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Torritix.Obviria.FrameworkCore.Security
{
    [ExcludeFromCodeCoverage]
    public class DataExpiredException : CryptographicException
    {
        public DataExpiredException()
        {
        }

        public DataExpiredException(string message)
            : base(message)
        {
        }

        public DataExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
