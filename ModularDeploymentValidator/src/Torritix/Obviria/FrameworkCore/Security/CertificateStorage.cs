/*
 * Looks up X.509 certificates by thumbprint. The current user's store is searched first, then the
 * local machine's, and null is returned when neither holds a match.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.FrameworkCore.Security
{
    public sealed class CertificateStorage
    {
        public X509Certificate2 FindByThumbprint(string thumbprint)
        {
            return FindByThumbprint(StoreLocation.CurrentUser, thumbprint) ?? FindByThumbprint(StoreLocation.LocalMachine, thumbprint);
        }

        public X509Certificate2 FindByThumbprint(StoreLocation storeLocation, string thumbprint)
        {
            var store = new X509Store(storeLocation);
            store.Open(OpenFlags.ReadOnly);

            try
            {
                // validOnly is false, so expired or untrusted certificates still match.
                var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (certificates.Count == 0)
                {
                    return null;
                }
                else if (certificates.Count == 1)
                {
                    return certificates[0];
                }
                else
                {
                    // Duplicates are an error rather than an arbitrary pick.
                    throw new CryptographicException("Multiple certificates with the same thumbprint are found");
                }
            }
            finally
            {
                // The finally block closes the store on every path, including the throw.
                store.Close();
            }
        }
    }
}
