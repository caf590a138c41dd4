using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;
using Serialization = Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    /// Base for data-contract messages that carry their own signature. The hash covers the
    /// serialized form of the runtime type, so every signed member must be a DataMember.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SignableMessage")]
    public class SignableMessage
    {
        #region CONSTANTS

        /// <summary>
        /// Must match the SHA256 used in ComputeHash, since the name tells the provider which hash
        /// the bytes came from.
        /// </summary>
        private const string HASH_ALGORITHM_NAME = "SHA256";

        #endregion CONSTANTS

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Serialized with the message so a receiver can verify it; it is cleared while hashing so
        /// the signature never covers itself.
        /// </summary>
        [DataMember(Name = "Signature")]
        private Signature? Signature { get; set; }

        public Boolean IsSigned
        {
            get
            {
                return Signature != null;
            }
        }

        #endregion PUBLIC PROPERTIES

        #region CONSTRUCTORS

        protected SignableMessage()
        {
        }

        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        /// <summary>
        ///   Signs the message.
        /// </summary>
        /// <param name="privateKey">The private key to use for encryption.</param>
        /// <returns>Returns the <see cref="SignableMessage"/>, for chaining calls.</returns>
        public SignableMessage Sign(PrivateKey privateKey)
        {
            // A null privateKey only fails when the lambda runs inside Sign.
            return Sign(hash => privateKey.SignHash(hash, HASH_ALGORITHM_NAME));
        }

        /// <summary>
        ///   Signs the message.
        /// </summary>
        /// <param name="cryptoProvider">The private key to use as RSA provider.</param>
        /// <returns>Returns the <see cref="SignableMessage"/>, for chaining calls.</returns>
        public SignableMessage Sign(RSACryptoServiceProvider cryptoProvider)
        {
            return Sign(hash => new Signature(cryptoProvider.SignHash(hash, HASH_ALGORITHM_NAME)));
        }

        /// <summary>
        ///   Determines whether the message's origin is the holder of the specified public key.
        /// </summary>
        /// <param name="publicKey">The public key that the message should be checked against.</param>
        /// <returns><c>true</c> if the message's origin is the owner of the specified key; otherwise, <c>false</c>.</returns>
        public Boolean IsAuthentic(PublicKey publicKey)
        {
            return IsAuthentic((hash, signature) => publicKey.VerifyHash(hash, HASH_ALGORITHM_NAME, signature));
        }

        /// <summary>
        ///   Determines whether the message's origin is the holder of the specified public key.
        /// </summary>
        /// <param name="cryptoProvider">The public key to check the signature with.</param>
        /// <returns><c>true</c> if the message's origin is the owner of the specified key; otherwise, <c>false</c>.</returns>
        public Boolean IsAuthentic(RSACryptoServiceProvider cryptoProvider)
        {
            return IsAuthentic((hash, signature) => cryptoProvider.VerifyHash(hash, HASH_ALGORITHM_NAME, signature.AsByteArray()));
        }

        #endregion PUBLIC METHODS

        #region HELPER METHODS

        /// <summary>
        /// If no hash can be computed the message is left unchanged and unsigned, with no error.
        /// </summary>
        private SignableMessage Sign(Func<Byte[], Signature> fnSignHash)
        {
            // The hash is taken while Signature is null, the state IsAuthentic recreates, so a
            // message signed again still verifies.
            Signature? previous = Signature;
            Byte[] hash;
            Signature = null;
            try
            {
                hash = ComputeHash();
            }
            finally
            {
                Signature = previous;
            }

            if (hash != null)
            {
                Signature = fnSignHash(hash);
            }

            return this;
        }

        private Boolean IsAuthentic(Func<Byte[], Signature, Boolean> fnVerifyHash)
        {
            if (Signature != null)
            {
                Signature signature = Signature.Value;
                // Clearing the signature before hashing reproduces the exact bytes that were
                // hashed at signing time, when no signature was set yet.
                Signature = null;
                try
                {
                    Byte[] hash = ComputeHash();
                    return fnVerifyHash(hash, signature);
                }
                finally
                {
                    // Restored in finally so a failed verification never strips the signature from
                    // the message.
                    Signature = signature;
                }
            }

            // An unsigned message is never authentic.
            return false;
        }

        private Byte[] ComputeHash()
        {
            using (MemoryStream stream = new MemoryStream())
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                // The resolver must match the one used at signing; any change to how types are
                // written changes the hash and breaks all earlier signatures.
                DataContractSerializerSettings settings = new DataContractSerializerSettings() { DataContractResolver = new Serialization.GlobalDataContractResolver() };
                DataContractSerializer serializer = new DataContractSerializer(GetType(), settings);
                serializer.WriteObject(writer, this);
                // Flush before hashing, or buffered binary XML would be left out of the hash.
                writer.Flush();

                // Rewind so the hash reads from the start of what was written.
                stream.Position = 0;
                using (HashAlgorithm algorithm = SHA256.Create())
                {
                    if (algorithm != null)
                    {
                        return algorithm.ComputeHash(stream);
                    }
                }
            }

            return null;
        }

        #endregion HELPER METHODS
    }
}
