using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;

using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    /// Represent the signable and serializable objects. To sign and validate the object a certificate is needed.
    /// <para>
    /// <code>
    /// // data object to be sent
    /// public class Command: SignableMessage
    /// {
    ///     public int CommandE { get; set; }
    /// }
    /// 
    /// // object which is signed. This is transmitted over to the receiver
    /// Message msg = new Message { CommandE = 1 }.Sign( certificate.PrivateKey as RSACryptoServiceProvider );
    /// 
    /// // Receiver logic to validate the message content.
    /// if ( msg.IsAuthentic( msg.PublicKeyOverridable as RSACryptoServiceProvider ) )
    /// {
    ///     // do something...
    /// }
    /// </code>
    /// </para>
    /// </summary>
    [Serializable]
    [DataContract( Name = "SignableMessage" )]
    public class SignableMessage
    {
        /// <summary>
        /// Signing and verifying must pass the same algorithm name, or verification fails.
        /// </summary>
        private const string HASH_ALGORITHM_NAME = "SHA256";

        /// <summary>
        /// The signature is part of the serialized data contract, so it travels with the message.
        /// It is also written into the hash input unless it has been cleared first.
        /// </summary>
        [DataMember( Name = "Signature" )]
        private Signature? Signature { get; set; }

        /// <summary>
        /// Determines if session entity object valid signature.
        /// </summary>
        public bool IsSigned => Signature.HasValue;

        /// <summary>
        /// Creates an instance of <see cref="SignableMessage"/>.
        /// </summary>
        protected SignableMessage()
        {
        }

        /// <summary>
        /// Sign the session entity object with private key provided.
        /// </summary>
        /// <param name="privateKey">Private key to sign the entity.</param>
        /// <returns><see cref="SignableMessage"/> object instance.</returns>
        public SignableMessage Sign( PrivateKey privateKey )
        {
            return Sign( hash => privateKey.SignHash( hash, HASH_ALGORITHM_NAME ) );
        }

        /// <summary>
        /// Sign the session entity object with X509 certificate provided. The private key associated with provided certificate
        /// repository will be used to sign the entity object. Certificate must have private key attached to it.
        /// </summary>
        /// <param name="cryptoProvider">Private key to sign the entity.</param>
        /// <returns><see cref="SignableMessage"/> object instance.</returns>
        public SignableMessage Sign( RSACryptoServiceProvider cryptoProvider )
        {
            return Sign( hash => new Signature( cryptoProvider.SignHash( hash, HASH_ALGORITHM_NAME ) ) );
        }

        /// <summary>
        /// Verify the authenticity of the session entity. If the object has been modified, sender and receiver both compute
        /// different hashes, so signature shall not match.
        /// </summary>
        /// <param name="publicKey">Public key to verify the session entity.</param>
        /// <returns>true if signature matches, otherwise false</returns>
        public bool IsAuthentic( PublicKey publicKey )
        {
            return IsAuthentic( ( hash, signature ) => publicKey.VerifyHash( hash, HASH_ALGORITHM_NAME, signature ) );
        }

        /// <summary>
        /// Verify the authenticity of the session entity. If the object has been modified, sender and receiver both compute
        /// different hashes, so signature shall not match.
        /// </summary>
        /// <param name="cryptoProvider">Public key to verify the session entity.</param>
        /// <returns>true if signature matches, otherwise false</returns>
        public bool IsAuthentic( RSACryptoServiceProvider cryptoProvider )
        {
            return IsAuthentic( ( hash, signature ) => cryptoProvider.VerifyHash( hash, HASH_ALGORITHM_NAME, signature.AsByteArray() ) );
        }

        /// <summary>
        /// If no hash comes back, the message stays as it was. The same instance is always
        /// returned, so calls can be chained.
        /// </summary>
        private SignableMessage Sign( Func<byte[], Signature> fnSignHash )
        {
            Signature? previous = Signature;
            byte[] hash;
            try
            {
                Signature = null;
                hash = ComputeHash();
            }
            finally
            {
                Signature = previous;
            }

            if ( hash is not null )
            {
                // The signature is taken over the serialized message while Signature is null,
                // and IsAuthentic recreates that state before it hashes.
                Signature = fnSignHash( hash );
            }

            return this;
        }

        private bool IsAuthentic( Func<byte[], Signature, bool> fnVerifyHash )
        {
            if ( Signature is { } sig )
            {
                try
                {
                    // The signature is cleared before hashing so that the hash covers the same
                    // serialized form the signer hashed. Without this, the signature would be part
                    // of the hashed data, and a message would never verify.
                    Signature = null;
                    byte[] hash = ComputeHash();

                    return fnVerifyHash( hash, sig );
                }
                finally
                {
                    // The original signature is restored even when hashing or verification throws,
                    // so checking a message never strips its signature.
                    Signature = sig;
                }
            }

            // An unsigned message always reports false; no key is consulted.
            return false;
        }

        private byte[] ComputeHash()
        {
            using ( MemoryStream memoryStream = new MemoryStream() )
            using ( var xmlWriter = XmlDictionaryWriter.CreateBinaryWriter( memoryStream ) )
            {
                // serializer does not maintain any state, so thread safety is guaranteeable
                // to perform xml serialization of the data.
                var setting = new DataContractSerializerSettings { DataContractResolver = new GlobalDataContractResolver() };
                // GetType() serializes the runtime derived type, so all of its data members are
                // covered by the hash. Both sides must therefore use the same contract and the
                // same resolver.
                new DataContractSerializer( GetType(), setting ).WriteObject( xmlWriter, this );
                // The writer is flushed so the buffered bytes reach the stream before it is
                // rewound and hashed.
                xmlWriter.Flush();

                // The stream is rewound because hashing reads from the current position. Without
                // this the hash would cover no data.
                memoryStream.Position = 0;
                using ( HashAlgorithm resolveHash = SHA256.Create() )
                {
                    return resolveHash?.ComputeHash( memoryStream );
                }
            }
        }
    }
}
