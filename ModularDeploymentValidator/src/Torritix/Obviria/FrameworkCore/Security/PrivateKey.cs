using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Cryptography;

using Arrays = Torritix.Obviria.FrameworkCore.Collections.ArrayEx;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    ///   Represents a cryptographic asymmetric private-key. This class cannot be inherited.
    /// </summary>
    /// <remarks>
    ///   This class provide the functionalities of the method in class <see cref="System.Security.Cryptography.RSACryptoServiceProvider"/>.
    /// </remarks>
    [Serializable]
    [DataContract(Name = "PrivateKey")]
    [SuppressMessage("Microsoft.Maintainability", "CA1067: Override Object.Equals(object) when implementing IEquatable<T>", Justification = "Cannot be modified, may cause BC break")]
    public sealed class PrivateKey : IDisposable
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
        ///   Initializes a new instance of the <see cref="PrivateKey"/>.
        /// </summary>
        /// <param name="value">The encoded value of the key.</param>
        internal PrivateKey(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _Value = value;
            // The provider is built lazily, so an invalid blob only fails on first Decrypt or
            // SignHash, not here.
            _Provider = new Lazy<RSACryptoServiceProvider>(CreateProvider);
        }

        /// <summary>
        ///   Releases all resources used by the current instance of the <see cref="PrivateKey"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816: Dispose methods should call SuppressFinalize", Justification = "Proper implementation, analyzer is buggy")]
        public void Dispose()
        {
            // Checking IsValueCreated avoids building a provider just to dispose it; a later use
            // after Dispose would reuse the disposed provider.
            if (_Provider.IsValueCreated)
            {
                _Provider.Value.Dispose();
            }
        }

        /// <summary>
        ///   Gets the hash code of the current instance.
        /// </summary>
        /// <returns>Hash code of the current instance.</returns>
        public override int GetHashCode()
        {
            // Hash and equality both depend only on the key bytes, so two instances over the same
            // blob are equal.
            return (int)Arrays.GetHashCode(_Value, 0u);
        }

        /// <summary>
        ///   Determines whether the current instance is equal to the specified object.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>True if the current instance is equal to the specified object.</returns>
        public override bool Equals(object obj)
        {
            PrivateKey key = obj as PrivateKey;
            return key != null && Arrays.Equals(_Value, key._Value);
        }

        /// <summary>
        ///   Returns a string that represents the current instance.
        /// </summary>
        /// <returns>A string that represents the current instance.</returns>
        public override string ToString()
        {
            // Emits only the type name so that logging this object never writes out key material.
            return base.ToString();
        }

        /// <summary>
        ///   Decrypts an RSA-encrypted PKCS#1 block.
        /// </summary>
        /// <param name="encryptedSymmetricKey">The data that was encrypted with the RSA algorithm.</param>
        /// <returns>The decrypted data.</returns>
        public byte[] Decrypt(byte[] encryptedSymmetricKey)
        {
            // The true argument selects OAEP padding, so data must have been encrypted with OAEP,
            // as PublicKey.Encrypt does.
            return _Provider.Value.Decrypt(encryptedSymmetricKey, true);
        }

        /// <summary>
        ///   Computes the signature for the specified hash value by encrypting it with the private key.
        /// </summary>
        /// <param name="hash">The hash value of the data that is being signed.</param>
        /// <param name="hashAlgorithmName">
        ///   The name of the hash algorithm to be used for the creation of the signature.
        ///   The hash algorithm must also be supported by the underlying cryptographic service provider (CSP).
        /// </param>
        /// <returns>A valid signature for the specified hash value.</returns>
        public Signature SignHash(byte[] hash, string hashAlgorithmName)
        {
            return new Signature(_Provider.Value.SignHash(hash, hashAlgorithmName));
        }

        /// <summary>
        ///   Gets the internal byte array.
        /// </summary>
        /// <returns>The internal byte array.</returns>
        internal byte[] AsByteArray()
        {
            // Returns the live array, not a copy; changing it changes this key and its hash code.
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
            // Runs before members are filled in, but the lazy factory reads _Value only later, so
            // it sees the deserialized bytes.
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
            // ImportCspBlob expects the CryptoAPI key blob format; a public-only blob makes
            // signing and decryption fail.
            provider.ImportCspBlob(_Value);
            return provider;
        }

        #endregion Helper Methods

        #region Equality Operator Overloading

        public static Boolean operator ==(PrivateKey left, PrivateKey right)
        {
            // Object.Equals handles null on either side before calling the overridden Equals.
            return Object.Equals(left, right);
        }

        public static Boolean operator !=(PrivateKey left, PrivateKey right)
        {
            return !Object.Equals(left, right);
        }

        #endregion Equality Operator Overloading
    }
}
