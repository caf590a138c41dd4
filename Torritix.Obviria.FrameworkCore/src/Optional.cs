using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents an optionally defined value
    /// </summary>
    /// <typeparam name="T">Type of the value represented by this <see cref="Optional{T}"/> wrapper</typeparam>
    [Serializable]
    [DataContract(Name = "Optional")]
    public struct Optional<T>
    {
        /// <summary>
        /// The contract names are fixed, so renaming the fields leaves the serialized form
        /// unchanged. Value and the implicit conversion to T both give default(T) when undefined,
        /// so only HasValue tells an unset instance from a set default.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly T _Value;

        [DataMember(Name = "HasValue")]
        private readonly bool _HasValue;

        /// <summary>
        /// Gets value of the <see cref="Optional{T}"/> wrapper. If the instance is left undefined, then default value for type <see cref="T"/> is returned
        /// </summary>
        public T Value => _Value;

        /// <summary>
        /// If the instance is left <c>undefined</c>, then <see cref="Value"/> contains a default value for the type <see cref="T"/> and <see cref="HasValue"/> is set to <c>false</c>
        /// </summary>
        public bool HasValue => _HasValue;

        /// <summary>
        /// Constructs a new instance of the <see cref="Optional{T}"/> structure
        /// </summary>
        /// <param name="varValue">A value for the current <see cref="Optional{T}"/> instance</param>
        public Optional(T varValue)
        {
            // HasValue is set even when the value is null; only default(Optional<T>) is undefined.
            _Value = varValue;
            _HasValue = true;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this <see cref="Optional{T}"/> instance
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this <see cref="Optional{T}"/> instance</returns>
        public override string ToString() => !_HasValue ? "Undefined" : _Value?.ToString() ?? string.Empty;

        /// <summary>
        /// Implicit conversion of the <see cref="Optional{T}"/> instance to it's underlying value
        /// </summary>
        /// <param name="sOptional">Instance to convert</param>
        /// <returns>Underlying <see cref="Value"/></returns>
        public static implicit operator T(Optional<T> sOptional) => sOptional._Value;

        /// <summary>
        /// Implicit conversion of the underlying value to an <see cref="Optional{T}"/> instance
        /// </summary>
        /// <param name="varValue">Value to convert to an <see cref="Optional{T}"/> instance</param>
        public static implicit operator Optional<T>(T varValue) => new Optional<T>(varValue);
    }
}
