using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Cryptography;

using Arrays = Torritix.Obviria.FrameworkCore.Collections.ArrayEx;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    ///   Represents a cryptographic asymmetric public-key. This class cannot be inherited.
    /// </summary>
    /// <remarks>
    ///   This class provide the functionalities of the methods in the class <see cref="System.Security.Cryptography.RSACryptoServiceProvider"/>.
    /// </remarks>
    /// <seealso cref="System.Security.Cryptography.RSACryptoServiceProvider.VerifyHash(byte[], string, byte[])"/>
    [Serializable]
    [DataContract(Name = "PublicKey")]
    [SuppressMessage("Microsoft.Maintainability", "CA1067: Override Object.Equals(object) when implementing IEquatable<T>", Justification = "Cannot be modified, may cause BC break")]
    public sealed class PublicKey : IDisposable
    {
        /// <summary>
        /// Only the raw CSP blob is serialized; the provider is rebuilt from it on demand.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly byte[] _Value;

        /// <summary>
        /// Not readonly because deserialization bypasses the constructor and must assign it again.
        /// </summary>
        private Lazy<RSACryptoServiceProvider> _Provider;

        /// <summary>
        ///   Initializes a new instance of the <see cref="PublicKey"/>.
        /// </summary>
        /// <param name="value">The encoded value of the key.</param>
        internal PublicKey(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _Value = value;
            // The provider is built lazily, so an invalid blob only fails on first Encrypt or
            // VerifyHash.
            _Provider = new Lazy<RSACryptoServiceProvider>(CreateProvider);
        }

        /// <summary>
        ///   Releases all resources used by the current instance of the <see cref="PublicKey"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816: Dispose methods should call SuppressFinalize", Justification = "Proper implementation, analyzer is buggy")]
        public void Dispose()
        {
            // Checking IsValueCreated avoids building a provider just to dispose it.
            if (_Provider.IsValueCreated)
            {
                _Provider.Value.Dispose();
            }
        }

        public override int GetHashCode()
        {
            // Hash and equality depend only on the key bytes.
            return (int)Arrays.GetHashCode(_Value, 0u);
        }

        public override bool Equals(object obj)
        {
            PublicKey key = obj as PublicKey;
            return key != null && Arrays.Equals(_Value, key._Value);
        }

        public override string ToString()
        {
            return ConvertEx.HexStringEncode(_Value);
        }

        /// <summary>
        ///   Encrypts data using the public key. The data cannot be decrypted without the corresponding <see cref="PrivateKey"/>
        /// </summary>
        /// <param name="symmetricKey">The data to be encrypted.</param>
        /// <returns>The encrypted data.</returns>
        public byte[] Encrypt(byte[] symmetricKey)
        {
            // OAEP padding (true); the matching PrivateKey.Decrypt uses the same padding. Input
            // length is limited by key size and padding.
            return _Provider.Value.Encrypt(symmetricKey, true);
        }

        /// <summary>
        ///   Verifies that a signature for the specified hash value is valid.
        /// </summary>
        /// <param name="hash">The hash value of the data.</param>
        /// <param name="hashAlgorithmName">
        ///   The name of the hash algorithm (for example, "SHA1").
        ///   The hash algorithm must also be supported by the underlying CSP.
        /// </param>
        /// <param name="signature">The signature for the specified data.</param>
        /// <returns><c>true</c> if the signature can be verified; otherwise, <c>false</c>.</returns>
        public bool VerifyHash(byte[] hash, string hashAlgorithmName, Signature signature)
        {
            // A default Signature carries a null array, which the provider rejects.
            return _Provider.Value.VerifyHash(hash, hashAlgorithmName, signature.AsByteArray());
        }

        /// <summary>
        ///   Gets the internal byte array.
        /// </summary>
        /// <returns>The internal byte array.</returns>
        internal byte[] AsByteArray()
        {
            // Returns the live array, not a copy.
            return _Value;
        }

        #region ISerializable Members

        /// <summary>
        ///   Recreates cryptographic provider after deserialization.
        /// </summary>
        /// <param name="context">describes the source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Runs before members are filled in; the lazy factory reads _Value only later, after
            // deserialization completes.
            _Provider = new Lazy<RSACryptoServiceProvider>(CreateProvider);
        }

        #endregion ISerializable Members

        #region Helper Methods

        /// <summary>
        ///   Creates a new instance of <see cref="RSACryptoServiceProvider"/> with the current key.
        /// </summary>
        /// <returns>An instance of <see cref="RSACryptoServiceProvider"/> with the current key.</returns>
        private RSACryptoServiceProvider CreateProvider()
        {
            var provider = new RSACryptoServiceProvider();
            // ImportCspBlob expects the CryptoAPI key blob format.
            provider.ImportCspBlob(_Value);
            return provider;
        }

        #endregion Helper Methods

        #region Equality Operator Overloading

        public static Boolean operator ==(PublicKey left, PublicKey right)
        {
            // Object.Equals handles null on either side before calling the overridden Equals.
            return Object.Equals(left, right);
        }

        public static Boolean operator !=(PublicKey left, PublicKey right)
        {
            return !Object.Equals(left, right);
        }

        #endregion Equality Operator Overloading
    }
}
