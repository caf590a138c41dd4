using System;
using System.Runtime.Serialization;

using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    /// Represent the signature of the message encoded in binary representation.
    /// <para>
    /// The signature can be computed from the object of type SignableMessage using PrivateKey or X509Certificate2.
    /// <code>
    /// using System;
    /// using System.Security.Cryptography.X509Certificates;
    ///
    /// RSACryptoServiceProvider csp = cert.PrivateKey as RSACryptoServiceProvider;
    /// if ( csp != null )
    /// {
    ///     Signature sig = signableMessage.Sign( csp )
    /// }
    /// </code>
    /// </para>
    /// <para>
    /// Since the structure is immutable and only intended to carry encoded value for signed message, its construction is internal to the framework.
    /// </para>
    /// </summary>
    [Serializable]
    [DataContract( Name = "Signature" )]
    public struct Signature
    {
        /// <summary>
        /// This field is the only state. A default Signature holds a null array, and ToString
        /// prints that case as "&lt;empty&gt;".
        /// </summary>
        [DataMember( Name = "Value" )] private readonly byte[] _Value;

        internal Signature( byte[] value )
        {
            _Value = value;
        }

        /// <summary>
        /// Computes hash of the signature object.
        /// </summary>
        /// <returns>32 bit hash value of the signature instance.</returns>
        public override int GetHashCode()
        {
            // The hash is taken from the byte contents with seed 0, so equal arrays give equal
            // hashes, in step with Equals below.
            return (int) ArrayEx.GetHashCode( _Value, 0u );
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false</returns>
        public override bool Equals( object obj )
        {
            // Any object that is not a Signature compares unequal. A null reference is one such
            // case.
            if ( obj is Signature other )
            {
                // Equality compares array contents through ArrayEx, not references, so two
                // signatures built from separate arrays with the same bytes are equal.
                return ArrayEx.Equals( _Value, other._Value );
            }

            return false;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string representing the current object.</returns>
        public override string ToString()
        {
            if ( _Value is null )
            {
                return "<empty>";
            }

            return ConvertEx.HexStringEncode( _Value );
        }

        /// <summary>
        /// This returns the stored array itself, not a copy, so framework code that changes it also
        /// changes the signature.
        /// </summary>
        internal byte[] AsByteArray()
        {
            return _Value;
        }


        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public static bool operator ==( Signature left, Signature right )
        {
            // Equals boxes both values and then goes through the override, so the operators use
            // the same content comparison.
            return Equals( left, right );
        }

        /// <summary>
        /// Determines whether the specified objects are not equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>true if the specified objects are not equal; otherwise, false.</returns>
        public static bool operator !=( Signature left, Signature right )
        {
            return !Equals( left, right );
        }
    }
}
