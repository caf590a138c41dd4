/*
 * Looks up an X.509 certificate by thumbprint, searching the current user's store and then the
 * local machine's. Each store is opened read-only and closed even when the search throws.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.FrameworkCore.Security
{
	public sealed class CertificateStorage
	{
		public X509Certificate2 FindByThumbprint(string thumbprint)
		{
			// First check current user certificates
			var certificate = FindByThumbprint(StoreLocation.CurrentUser, thumbprint);
			// A match in the current user store wins, and the machine store is searched only when
			// none is found there.
			if (certificate != null) return certificate;

			// Next check local machine certificates
			return FindByThumbprint(StoreLocation.LocalMachine, thumbprint);
		}

		public X509Certificate2 FindByThumbprint(StoreLocation storeLocation, string thumbprint)
		{
			var store = new X509Store(storeLocation);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
				if (certs.Count == 0)
				{
					return null;
				}
				else
				if (certs.Count == 1)
				{
					return certs[0];
				}
				throw new CryptographicException("Multiple certificates with the same thumbprint are found");
			}
			finally
			{
				store.Close();
			}
		}
	}
}
