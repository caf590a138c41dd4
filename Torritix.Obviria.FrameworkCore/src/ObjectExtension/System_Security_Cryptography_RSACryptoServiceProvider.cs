using System;
using System.Numerics;
using System.Security.Cryptography;

using Torritix.Obviria.FrameworkCore.Numerics;
using Torritix.Obviria.FrameworkCore.Security;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Helpers that export CSP key blobs and recover a PKCS#1 v1.5 signature payload by using the
    /// public key.
    /// </summary>
    static public class System_Security_Cryptography_RSACryptoServiceProvider
    {
        static public PublicKey ExportPublicKey(this RSACryptoServiceProvider rsa)
        {
            return new PublicKey(rsa.ExportCspBlob(false));
        }

        static public PrivateKey ExportPrivateKey(this RSACryptoServiceProvider rsa)
        {
            return new PrivateKey(rsa.ExportCspBlob(true));
        }

        /// <summary>
        /// Applies the public operation m = c^e mod n and removes the signature padding from m,
        /// returning what follows the 00 separator.
        /// </summary>
        static public Byte[] DecryptSignature(this RSACryptoServiceProvider rsa, Byte[] cipherData)
        {
            if (cipherData == null)
                throw new ArgumentNullException(nameof(cipherData));

            // The true flag is passed in every conversion, so bytes are read as big-endian
            // unsigned values.
            var cipher = BigIntegerFactory.FromBigEndian(cipherData, true);
            var param = rsa.ExportParameters(false);
            var exponent = BigIntegerFactory.FromBigEndian(param.Exponent!, true);
            var modulus = BigIntegerFactory.FromBigEndian(param.Modulus!, true);

            var data = BigInteger.ModPow(cipher, exponent, modulus).ToBigEndian();

            // Perform signature validation as required by PKCS#1 v1.5+.

            // See also pg. 286 of Applied Cryptography: Protocols, Algorithms,
            // and Source Code in C by Bruce Schneier.

            // PKCS#1 v1.5 block structure for signatures
            // =====================
            //
            // 00 01 FF ... FF  00 ASN.1_DATA
            //
            // First byte is always 0, but is stripped off by .ToBigEndian().
            // Second byte is 01 and signifies that the block is for signing.
            // The 0xFFs represent the padding.
            // Following the FF padding and a single 00 byte is the original data.

            if (data[0] == 0x01)
            {
                // This stays -1 until the first 00 byte after the 01 marker is found.
                var paddingByteIndex = -1;
                var paddingByteMismatch = false;

                // The loop always scans to the end, even after the separator is found.
                for (var i = 1; i != data.Length; ++i)
                {
                    var current = data[i];

                    if (current == 0x00 && paddingByteIndex < 0)
                        paddingByteIndex = i;

                    // Every byte before the separator must be FF. Once the separator is found,
                    // later bytes are not checked.
                    paddingByteMismatch |= paddingByteIndex < 0 && current != 0xFF;
                }

                if (paddingByteMismatch)
                    throw new CryptographicException("Incorrect signature padding block");

                if (paddingByteIndex < 0)
                    throw new CryptographicException("Unable to parse padding");

                // The copy starts just after the separator. For example, 01 FF FF 00 AA BB gives a
                // separator at index 3 and returns AA BB.
                paddingByteIndex++;

                var signatureData = new Byte[data.Length - paddingByteIndex];
                Array.Copy(data, paddingByteIndex, signatureData, 0, signatureData.Length);

                return signatureData;
            }

            // Reached when the first byte after the leading zero is not 01, which marks a block
            // that is not a signature.
            throw new CryptographicException("Invalid signature padding type");
        }
    }
}
