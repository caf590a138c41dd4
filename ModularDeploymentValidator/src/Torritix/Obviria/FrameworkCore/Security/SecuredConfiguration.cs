/*
 * Turns a signed payload back into a typed object using a certificate's RSA public key. The
 * signature bytes go to DecryptSignature on an RSA provider built from that key, and the result is
 * read as UTF-8 JSON into T. The certificate is null-checked once in the constructor and is the
 * only state.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.FrameworkCore.Security
{
    public sealed class SecuredConfiguration
    {
        private readonly X509Certificate2 _Certificate;

        #region CONSTRUCTORS

        public SecuredConfiguration(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            _Certificate = certificate;
        }

        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        public T Decrypt<T>(Byte[] signature)
        {
            // Keys of another RSA type are copied into a CSP provider; the else branch throws only
            // when the certificate has no RSA public key.
            var rsa = _Certificate.GetRSAPublicKey();
            var provider = rsa as RSACryptoServiceProvider;
            if (provider == null && rsa != null)
            {
                provider = new RSACryptoServiceProvider();
                // ExportParameters(false) copies only the public part, which is all the
                // certificate supplies here.
                provider.ImportParameters(rsa.ExportParameters(false));
            }
            if (provider != null)
            {
                var content = provider.DecryptSignature(signature);
                // The recovered bytes must be UTF-8 JSON that fits T, or deserialization fails.
                return Json.Deserialize<T>(Encoding.UTF8.GetString(content));
            }
            else
            {
                throw new CryptographicException("Certificate's public key does not implement RSA provider");
            }
        }

        #endregion PUBLIC METHODS
    }
}
