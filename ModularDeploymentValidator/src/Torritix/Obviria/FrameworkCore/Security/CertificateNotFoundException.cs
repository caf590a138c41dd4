/*
 * Exception for a certificate that cannot be found. It has the usual constructors, including the
 * protected one that rebuilds it from SerializationInfo, and it is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore.Security
{
    [ExcludeFromCodeCoverage]
    public class CertificateNotFoundException : Exception
    {
        public CertificateNotFoundException()
        {
        }

        public CertificateNotFoundException(string message)
            : base(message)
        {
        }

        public CertificateNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CertificateNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
