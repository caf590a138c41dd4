using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    /// Represent secured configuration container, which uses certificate internally to decrypt the secured content.
    /// </summary>
    public sealed class SecuredConfiguration
    {
        private readonly X509Certificate2 _Certificate;

        /// <summary>
        /// Creates <see cref="SecuredConfiguration"/> instance.
        /// </summary>
        /// <param name="certificate">Certificate instance to be used for decrypting underlying content.</param>
        public SecuredConfiguration(X509Certificate2 certificate)
        {
            if (certificate is null)
            {
                // The certificate is checked only here, so every later Decrypt call can rely on it
                // being set.
                throw new ArgumentNullException(nameof(certificate));
            }

            _Certificate = certificate;
        }

        /// <summary>
        /// Retrieves the decrypted value of <typeparamref name="T"/> from the secured configuration, which is encoded in the signature provided as parameter.
        /// </summary>
        /// <typeparam name="T">Object type of decrypted configuration</typeparam>
        /// <param name="signature">Encoded signature of <typeparamref name="T"/> object</param>
        /// <returns>Decrypted object of type <typeparamref name="T"/></returns>
        public T Decrypt<T>(byte[] signature)
        {
            // A public key of another RSA type is copied into an RSACryptoServiceProvider; only a
            // certificate without an RSA public key falls through to the exception below.
            var rsa = _Certificate.GetRSAPublicKey();
            var csp = rsa as RSACryptoServiceProvider;
            if (csp is null && rsa is not null)
            {
                csp = new RSACryptoServiceProvider();
                csp.ImportParameters(rsa.ExportParameters(false));
            }
            if (csp is not null)
            {
                // DecryptSignature is the provider's call for undoing a private-key operation with
                // the public key. The signature bytes therefore have to come from the matching
                // private key.
                var decryptedBuffer = csp.DecryptSignature(signature);
                // The decrypted bytes are read as UTF-8 JSON text, so the producer has to encode
                // the serialized configuration the same way.
                var decodedConfig = Encoding.UTF8.GetString(decryptedBuffer);

                return Serialization.Json.Deserialize<T>(decodedConfig);
            }

            throw new CryptographicException("Certificate's public key does not implement RSA provider");
        }
    }
}
