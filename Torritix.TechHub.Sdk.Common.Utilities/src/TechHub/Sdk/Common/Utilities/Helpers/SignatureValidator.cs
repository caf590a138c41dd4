using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Checks that a binary carries an Authenticode signature whose certificate chain is valid.
/// </summary>
public static class SignatureValidator
{
    /// <summary>
    /// Throws a <see cref="CryptographicException"/> when the file is unsigned or its signer's chain does not verify.
    /// </summary>
    public static void ValidateAnySignature(string file)
    {
#pragma warning disable SYSLIB0057
        using var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
#pragma warning restore SYSLIB0057
        using var chain = new X509Chain();
        if (!chain.Build(certificate))
        {
            throw new CryptographicException($"The signature of {file} does not verify: " +
                string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation)));
        }
    }
}
