using System;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents simple structure containing <see cref="bool"/> status value with <c>optional</c> <see cref="System.Exception"/> information.
    /// </summary>
    public readonly struct FlagResult : IFlagResult, IEquatable<FlagResult>
    {
        /// <summary>
        /// The default value of this struct carries no exception and has IsSucceeded false, so it
        /// reads as a plain failure.
        /// </summary>
        private readonly Exception _Exception;
        private readonly bool _IsSucceeded;

        /// <summary>
        /// Gets returned <c>optional</c> <see cref="System.Exception"/> information
        /// </summary>
        public Exception Exception => _Exception;

        /// <summary>
        /// Gets accepted boolean flag
        /// </summary>
        public bool IsSucceeded => _IsSucceeded;

        /// <summary>
        /// Gets value indicating whether specified <see cref="System.Exception"/> information is stored
        /// </summary>
        public bool IsException => _Exception != null;

        /// <summary>
        /// Create instance of <see cref="FlagResult"/>
        /// </summary>
        /// <param name="bIsSucceeded">Status value</param>
        public FlagResult(bool bIsSucceeded)
        {
            _IsSucceeded = bIsSucceeded;
            _Exception = null;
        }

        /// <summary>
        /// Create instance of <see cref="FlagResult"/>
        /// </summary>
        /// <param name="objException"><see cref="System.Exception"/> information</param>
        public FlagResult(Exception objException)
        {
            // An exception result is always a failure; no constructor builds a success that
            // carries an exception.
            _IsSucceeded = false;
            _Exception = objException;
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>A hash code for the current instance</returns>
        public override int GetHashCode()
        {
            // CombineHashCode skips the null exception, so FlagResult(false) hashes to 0 and
            // FlagResult(true) hashes to 1.
            return ObjectEx.CombineHashCode(_Exception, _IsSucceeded);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to <see cref="FlagResult"/> instance
        /// </summary>
        /// <param name="obj">The object to compare with this instance</param>
        /// <returns><c>true</c> if are equal; otherwise, <c>false</c></returns>
        public override bool Equals(object obj)
        {
            if (obj is FlagResult objValue)
                return Equals(objValue);

            return false;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current object
        /// </summary>
        /// <returns>A string that represents the current object</returns>
        public override string ToString()
        {
            if (_Exception == null)
                return _IsSucceeded.ToString();

            return $"({_IsSucceeded}) {_Exception}";
        }

        /// <summary>
        /// Determines whether the specified <see cref="FlagResult"/> is equal to <see cref="FlagResult"/> instance
        /// </summary>
        /// <param name="other">The <see cref="FlagResult"/> to compare with this instance</param>
        /// <returns><c>true</c> if are equal; otherwise, <c>false</c></returns>
        public bool Equals(FlagResult other)
        {
            // The exception is compared by reference, so two results are equal only when they
            // carry the same exception instance.
            return other._Exception == _Exception && other._IsSucceeded == _IsSucceeded;
        }

        /// <summary>
        /// Throws the exception provided.
        /// </summary>
        public void ThrowIfException()
        {
            // Does nothing when no exception is stored, whatever IsSucceeded says.
            if (_Exception != null)
                throw _Exception.ReThrow();
        }

        /// <summary>
        /// Throws the exception provided.
        /// </summary>
        /// <returns>Never returns a value.</returns>
        public Exception Throw()
        {
            // Never returns normally. The Exception return type lets a caller write "throw
            // result.Throw();" so the compiler sees the path end.
            throw _Exception.ReThrow();
        }

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified and the exception predicate returns true for the specified value.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <param name="fnWhen">The predicate which should return true for value.</param>
        /// <returns>True if the result contains exception and the type matches and the predicate returns true; otherwise false.</returns>
        public bool Is<U>(Func<U, bool> fnWhen) where U : Exception
        {
            // The predicate runs only when the stored exception is a U. With no exception the
            // result is false and the predicate is not called.
            return _Exception is U objValue && fnWhen(objValue);
        }

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <returns>True if the result contains exception and the type matches; otherwise false.</returns>
        public bool Is<U>() where U : Exception => _Exception is U;

        /// <summary>
        /// Returns a value indicating whether the contained exception is of type specified.
        /// </summary>
        /// <typeparam name="U">Type of the exception.</typeparam>
        /// <returns>True if the result contains exception and the type matches; otherwise false.</returns>
        public U As<U>() where U : Exception => _Exception as U;
    }
}
