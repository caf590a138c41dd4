/*
 * Value type holding the raw bytes of a signature. It gives equality, hash code and hex text based
 * on those bytes, and SignableMessage stores and verifies it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Arrays = Torritix.Obviria.FrameworkCore.Collections.ArrayEx;

namespace Torritix.Obviria.FrameworkCore.Security
{
    /// <summary>
    ///   Represents an asymmetric cipher signature.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Signature")]
    [SuppressMessage("Microsoft.Maintainability", "CA1067: Override Object.Equals(object) when implementing IEquatable<T>", Justification = "Cannot be modified, may cause BC break")]
    public struct Signature
    {
        /// <summary>
        /// SignableMessage hashes its DataContract form, which includes this member, so renaming it
        /// changes every computed hash.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly byte[] _Value;

        internal Signature(byte[] value)
        {
            _Value = value;
        }

        public override int GetHashCode()
        {
            return (int)Arrays.GetHashCode(_Value, 0u);
        }

        public override bool Equals(object obj)
        {
            // Only another Signature can be equal, and the contents are compared through ArrayEx
            // rather than by array reference.
            if (obj is Signature)
            {
                Signature value = (Signature)obj;
                return Arrays.Equals(_Value, value._Value);
            }

            return false;
        }

        public override string ToString()
        {
            // default(Signature) has a null array, which prints as <empty> instead of reaching the
            // hex encoder.
            if (_Value == null)
            {
                return "<empty>";
            }

            return ConvertEx.HexStringEncode(_Value);
        }

        internal byte[] AsByteArray()
        {
            return _Value;
        }

        public static bool operator ==(Signature left, Signature right)
        {
            // Object.Equals boxes both values and calls the Equals override, so == compares
            // contents.
            return Object.Equals(left, right);
        }

        public static bool operator !=(Signature left, Signature right)
        {
            return !Object.Equals(left, right);
        }
    }
}
