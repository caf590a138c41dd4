using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Optional value - may be undefined
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    [Serializable]
    [DataContract(Name = "Optional")]
    public struct Optional<T>
    {
        /// <summary>
        /// Optional value.
        /// </summary>
        [DataMember(Name = "Value")]
        readonly T _Value;

        /// <summary>
        /// True if value is defined.
        /// </summary>
        [DataMember(Name = "HasValue")]
        readonly bool _HasValue;

        /// <summary>
        /// Optional value.
        /// </summary>
        public T Value => _Value;

        /// <summary>
        /// True if value is defined.
        /// </summary>
        public bool HasValue => _HasValue;

        /// <summary>
        /// Any value, null included, counts as defined; only default(Optional&lt;T&gt;) is
        /// undefined.
        /// </summary>
        public Optional(T varValue)
        {
            _Value = varValue;
            _HasValue = true;
        }

        public override string ToString()
        {
            return _HasValue
                ? _Value?.ToString() ?? string.Empty
                : $"Undefined";
        }

        public static implicit operator T(Optional<T> sOptional)
        {
            // An undefined optional converts to default(T) without any error.
            return sOptional._Value;
        }

        public static implicit operator Optional<T>(T varValue)
        {
            return new Optional<T>(varValue);
        }
    }
}
