/*
 * CryptographicException subtype for mismatched data. It adds only the three usual constructors
 * and is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Torritix.Obviria.FrameworkCore.Security
{
    [ExcludeFromCodeCoverage]
    public class DataMismatchException : CryptographicException
    {
        public DataMismatchException()
        {
        }

        public DataMismatchException(string message)
            : base(message)
        {
        }

        public DataMismatchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
