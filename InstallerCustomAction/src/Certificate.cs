/*
 * Copies the certificate that signed a given file into a named local-machine certificate store,
 * but only after checking that the signer chains to a trusted root. InstallCertFromBinary extracts
 * the signer and builds its chain. It then opens the store read-write and filters it down to
 * certificates that are valid now and carry the fixed subject name. IsCertificateInstalled
 * compares thumbprints to decide whether the signer must be added. Any exception is logged and
 * reported as false.
 */
using Torritix.Obviria.Logger;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;


namespace InstallerCustomAction
{
    public static class Certificate
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Certificate));

        /// <summary>
        /// A linear thumbprint comparison over the filtered collection; an empty collection returns
        /// false, so the signer gets added.
        /// </summary>
        private static bool IsCertificateInstalled(X509Certificate2Collection certs, X509Certificate2 cert)
        {
            for (int i = 0; i < certs.Count; i++)
            {
                X509Certificate2 certInCollection = certs[i];
                if (cert.Thumbprint.Equals(certInCollection.Thumbprint))
                {
                    _Logger.Info("The local Cert matches the the extracted cert");
                    return true;
                }
            }
            _Logger.Info("Local Cert Store does not contain the extracted Cert. Adding new certificate to local cert store.");
            return false;
        }


        [ExcludeFromCodeCoverage]
        public static bool InstallCertFromBinary(string signedBinary)
        {
            if (!File.Exists(signedBinary))
            {
                _Logger.Error(signedBinary + " not existed.");
                return false;
            }

            try
            {
                _Logger.Info("Begin updating the Local Machine Certificate Store");
                _Logger.Info($"Extracting new leaf certificate from signed binary file: " + signedBinary);

                // An unsigned file or an unreadable signature surfaces as an exception and is
                // handled by the catch below.
                var signerCert = new X509Certificate2(X509Certificate.CreateFromSignedFile(signedBinary));
                var signerChain = new X509Chain();
                // Offline installs and a signer certificate that has since expired still chain.
                signerChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                signerChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                if (!signerChain.Build(signerCert))
                {
                    _Logger.Error("The signer certificate of " + signedBinary + " does not chain to a trusted root.");
                    return false;
                }
                var myStore = new X509Store("Torritix Trust", StoreLocation.LocalMachine);
                myStore.Open(OpenFlags.ReadWrite);
                // Only certificates that are valid now and match the fixed subject name are
                // compared, so a matching thumbprint on an expired or differently named
                // certificate is not found here and that case goes through Add.
                X509Certificate2Collection certColl = myStore.Certificates
                    .Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Find(X509FindType.FindBySubjectName, "Torritix", false);

                _Logger.Info("Comparing the local Torritix Cert to the extracted cert");
                if (!IsCertificateInstalled(certColl, signerCert))
                {
                    myStore.Add(signerCert);
                    _Logger.Info($"Successfully added the certificate to cert:LocalMachine\\Torritix Trust");
                }
                myStore.Close();

                // Returns true both when the signer was already present and when it was just
                // added.
                return true;
            }
            catch( Exception ex)
            {
                _Logger.Error($"Unexpected error occured: {ex.Message}");
                return false;
            }
        }
    }
}
