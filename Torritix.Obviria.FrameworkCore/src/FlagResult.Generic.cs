using System;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents simple structure containing <typeparamref name="T"/> value with <c>optional</c> <see cref="System.Exception"/> information
    /// </summary>
    public readonly struct FlagResult<T> : IFlagResult<T>, IEquatable<FlagResult<T>>
    {
        /// <summary>
        /// One slot holds either the value (boxed when T is a value type) or the exception, told
        /// apart only by whether it is an Exception. A null or default value therefore counts as a
        /// value, and a T deriving from Exception reads as an exception even on success. Value
        /// yields default(T) whenever the slot holds an exception.
        /// </summary>
        private readonly object _Value;

        private readonly bool _IsSucceeded;

        /// <summary>
        /// Gets the result <c>value</c> of the operation
        /// </summary>
        public T Value => _Value is T objValue ? objValue : default;

        /// <summary>
        /// Gets returned <c>optional</c> <see cref="System.Exception"/> information
        /// </summary>
        public Exception Exception => _Value as Exception;

        /// <summary>
        /// Gets accepted boolean flag
        /// </summary>
        public bool IsSucceeded => _IsSucceeded;

        /// <summary>
        /// Gets value indicating whether the contained result contains a <typeparamref name="T"/> value.
        /// </summary>
        public bool IsValue => !(_Value is Exception);

        /// <summary>
        /// Gets value indicating whether specified <see cref="System.Exception"/> information is stored
        /// </summary>
        public bool IsException => !IsValue;

        /// <summary>
        /// Create instance of <see cref="FlagResult{T}"/> structure
        /// </summary>
        /// <param name="bIsSucceeded">Status value</param>
        /// <param name="objValue">Initial <typeparamref name="T"/> value</param>
        public FlagResult(bool bIsSucceeded, T objValue = default)
        {
            _IsSucceeded = bIsSucceeded;
            // A null or default value still leaves IsException false.
            _Value = objValue;
        }

        /// <summary>
        /// Create instance of <see cref="FlagResult{T}"/> structure
        /// </summary>
        /// <param name="objException"><see cref="System.Exception"/> information</param>
        public FlagResult(Exception objException)
        {
            _IsSucceeded = false;
            // Exception results are always failures.
            _Value = objException;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current instance</returns>
        public override int GetHashCode()
        {
            return ObjectEx.CombineHashCode(_Value, _IsSucceeded);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to <see cref="FlagResult{T}"/> instance
        /// </summary>
        /// <param name="obj">The object to compare with this instance</param>
        /// <returns><c>true</c> if are equal; otherwise, <c>false</c></returns>
        public override bool Equals(object obj)
        {
            if (obj is FlagResult<T> objValue)
                return Equals(objValue);

            return false;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current object
        /// </summary>
        /// <returns>A string that represents the current object</returns>
        public override string ToString()
        {
            string strValue;

            // When an exception is stored, its ToString is used here.
            if (_Value != null)
                strValue = _Value.ToString();
            else
                strValue = "<null>";

            return $"({_IsSucceeded}) {strValue}";
        }

        /// <summary>
        /// Determines whether the specified <see cref="FlagResult{T}"/> is equal to <see cref="FlagResult{T}"/> instance
        /// </summary>
        /// <param name="other">The <see cref="FlagResult{T}"/> to compare with this instance</param>
        /// <returns><c>true</c> if are equal; otherwise, <c>false</c></returns>
        public bool Equals(FlagResult<T> other)
        {
            return object.Equals(other._Value, _Value) && other._IsSucceeded == _IsSucceeded;
        }

        /// <summary>
        /// Throws the exception provided.
        /// </summary>
        public void ThrowIfException()
        {
            // Rethrows only when the slot holds an exception.
            if (_Value is Exception objValue)
                throw objValue.ReThrow();
        }

        /// <summary>
        /// Throws the exception provided.
        /// </summary>
        /// <returns>Never returns a value.</returns>
        public Exception Throw()
        {
            // Never returns normally. The Exception return type lets callers write "throw
            // result.Throw();".
            throw ((Exception)_Value).ReThrow();
        }

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified and the exception predicate returns true for the specified value.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <param name="fnWhen">The predicate which should return true for value.</param>
        /// <returns>True if the result contains exception and the type matches and the predicate returns true; otherwise false.</returns>
        public bool Is<U>(Func<U, bool> fnWhen) where U : Exception
        {
            return _Value is U objValue && fnWhen(objValue);
        }

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <returns>True if the result contains exception and the type matches; otherwise false.</returns>
        public bool Is<U>() where U : Exception => _Value is U;

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <returns>True if the result contains exception and the type matches; otherwise false.</returns>
        public U As<U>() where U : class => _Value as U;

        #region Explicit Implementations

        /// <summary>
        /// Forwards the interface's As to the public one.
        /// </summary>
        U IFlagResult.As<U>() => As<U>();

        #endregion

        #region Conversion

        /// <summary>
        /// Returns a flag result containing converted value or exception depending on whether actual value is result value or filter value.
        /// </summary>
        /// <typeparam name="U">Type of the result converted to.</typeparam>
        /// <returns>A flag result containing either converted value of the current instance or exception if current flag result contains error value.</returns>
        public FlagResult<U> Cast<U>()
        {
            // An exception result keeps the same exception across the cast and stays failed.
            if (_Value is Exception objValue)
                return new FlagResult<U>(objValue);

            // Otherwise the stored value is cast to U, which throws when it cannot be cast.
            // IsSucceeded is copied unchanged.
            return new FlagResult<U>(_IsSucceeded, (U)_Value);
        }

        #endregion
    }
}
