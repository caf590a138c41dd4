/*
 * Immutable record of one signer: its certificate, the verify-as-of time (default when none
 * applies) and the hash algorithm name, which may be null.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.Verification
{
    internal class SigningInfo
    {
        public X509Certificate2 Certificate { get;  }

        public DateTime Timestamp { get;  }

        public string HashAlgorithm { get; }

        public SigningInfo(X509Certificate2 certificate, DateTime timestamp, string hashAlgorithm)
        {
            Certificate = certificate;
            Timestamp = timestamp;
            HashAlgorithm = hashAlgorithm;
        }
    }
}
