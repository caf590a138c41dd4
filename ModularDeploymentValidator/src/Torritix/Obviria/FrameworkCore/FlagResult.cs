using System;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Succeeded / Failed result with additional information.
    /// </summary>
    public readonly struct FlagResult : IFlagResult, IEquatable<FlagResult>
    {
        /// <summary>
        /// default(FlagResult) is a failure with no exception.
        /// </summary>
        private readonly Exception _Exception;
        private readonly bool _IsSucceeded;

        /// <summary>
        /// Exception info (may be null)
        /// </summary>
        public Exception Exception => _Exception;

        /// <summary>
        /// True if operation succeeded.<br/>
        /// False on error.
        /// </summary>
        public bool IsSucceeded => _IsSucceeded;

        /// <summary>
        /// True if exceptions associated with result.
        /// </summary>
        public bool IsException => (_Exception != null);

        /// <summary>
        /// Representing success.
        /// </summary>
        /// <param name="bIsSucceeded">true for success</param>
        public FlagResult(bool bIsSucceeded)
        {
            _IsSucceeded = bIsSucceeded;
            _Exception = default;
        }

        /// <summary>
        /// Representing failure.
        /// </summary>
        /// <param name="objException">Non-nullable exception</param>
        public FlagResult(Exception objException)
        {
            // Nothing rejects a null exception here; the result is then a failure with IsException
            // false.
            _IsSucceeded = false;
            _Exception = objException;
        }

        /// <summary>
        /// Hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Nulls are skipped and the rest are XOR-ed, so equal results give equal hash codes.
            return ObjectEx.CombineHashCode(_Exception, _IsSucceeded);
        }

        /// <summary>
        /// Equality / inequality
        /// </summary>
        /// <param name="obj">object to test</param>
        /// <returns>True if equal</returns>
        public override bool Equals(object obj)
        {
            return (obj is FlagResult fr)
                ? Equals(fr)
                : false;
        }

        /// <summary>
        /// State description.
        /// </summary>
        /// <returns>State description.</returns>
        public override string ToString()
        {
            // Without an exception only the flag is shown, for example "True"; otherwise "(False)
            // " followed by the exception text.
            return (_Exception == default)
                ? _IsSucceeded.ToString()
                : $"({_IsSucceeded}) {_Exception}";
        }

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="other">Instance to compare with</param>
        /// <returns>True if equal</returns>
        public bool Equals(FlagResult other)
        {
            // Exceptions are compared by reference, so two separate exception instances with the
            // same message are unequal.
            return ((other._Exception == _Exception) && (other._IsSucceeded == _IsSucceeded));
        }

        /// <summary>
        /// Throws an exception if present
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void ThrowIfException()
        {
            if (_Exception != default)
                throw _Exception.ReThrow();
        }

        /// <summary>
        /// Rethrow an error exception if present.
        /// </summary>
        /// <returns>Returns exception if no error</returns>
        public Exception Throw()
        {
            // This method never returns normally; its Exception return type lets callers write it
            // inside a throw expression.
            throw _Exception.ReThrow();
        }

        /// <summary>
        /// Does value or exception exist that satisfies <paramref name="fnWhen"/> predicate.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <param name="fnWhen">Predicate test</param>
        /// <returns>True if satisfied</returns>
        public bool Is<U>(Func<U, bool> fnWhen) where U : Exception
        {
            // The predicate is called only when the exception is a U.
            return (_Exception is U ue) && fnWhen(ue);
        }

        /// <summary>
        /// True if exception exist and it is an instance of <typeparamref name="U"/>
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>True if exception exist and it is an instance of <typeparamref name="U"/></returns>
        public bool Is<U>() where U : Exception
        {
            return (_Exception is U);
        }

        /// <summary>
        /// Returns exception if exception exist and it is an instance of <typeparamref name="U"/>.<br/>
        /// Returns <see langword="null"/> otherwise.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>Returns exception if exception exist and it is an instance of <typeparamref name="U"/></returns>
        public U As<U>() where U : Exception
        {
            return _Exception as U;
        }
    }

    /// <summary>
    /// Succeeded / Failed result with additional information.
    /// </summary>
    public readonly struct FlagResult<T> : IFlagResult<T>, IEquatable<FlagResult<T>>
    {
        /// <summary>
        /// A single slot holds either the value or the exception. If T itself derives from
        /// Exception, a stored value is reported as an exception.
        /// </summary>
        private readonly object _Value;
        private readonly bool _IsSucceeded;

        /// <summary>
        /// If success contains value.<br/>
        /// Otherwise null.
        /// </summary>
        /// <seealso cref="IsSucceeded"/>
        public T Value => _Value is T value
            ? value
            : default;

        /// <summary>
        /// Exception info (may be null)
        /// </summary>
        public Exception Exception => _Value as Exception;

        /// <summary>
        /// True if operation succeeded.<br/>
        /// False on error.
        /// </summary>
        public bool IsSucceeded => _IsSucceeded;

        /// <summary>
        /// True if <see cref="Value"/> is assigned.
        /// </summary>
        public bool IsValue => !(_Value is Exception);

        /// <summary>
        /// True if exception associated with result.
        /// </summary>
        public bool IsException => !IsValue;

        /// <summary>
        /// Representing success.
        /// </summary>
        /// <param name="bIsSucceeded">true for success</param>
        /// <param name="objValue">Value to store</param>
        public FlagResult(bool bIsSucceeded, T objValue = default)
        {
            _IsSucceeded = bIsSucceeded;
            // IsValue is true even when no value is passed, because only an Exception in the slot
            // counts as an exception.
            _Value = objValue;
        }

        /// <summary>
        /// Representing failure.
        /// </summary>
        /// <param name="objException">Non-nullable exception</param>
        public FlagResult(Exception objException)
        {
            _IsSucceeded = false;
            // A failure built from an exception has a default Value, because Value returns default
            // unless the slot holds a T.
            _Value = objException;
        }

        /// <summary>
        /// Hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            return ObjectEx.CombineHashCode(_Value, _IsSucceeded);
        }

        /// <summary>
        /// Equality / inequality
        /// </summary>
        /// <param name="obj">object to test</param>
        /// <returns>True if equal</returns>
        public override bool Equals(object obj)
        {
            return (obj is FlagResult<T> fr)
                ? Equals(fr)
                : false;
        }

        /// <summary>
        /// State description.
        /// </summary>
        /// <returns>State description.</returns>
        public override string ToString()
        {
            // A null slot prints as "<null>", so a success holding 42 prints "(True) 42".
            string strValue = (_Value != default)
                ? _Value.ToString()
                : "<null>";
            return $"({_IsSucceeded}) {strValue}";
        }

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="other">Instance to compare with</param>
        /// <returns>True if equal</returns>
        public bool Equals(FlagResult<T> other)
        {
            // object.Equals compares boxed values by value and exceptions by their own Equals,
            // which is reference equality unless overridden.
            return (object.Equals(other._Value, _Value) && (other._IsSucceeded == _IsSucceeded));
        }

        /// <summary>
        /// Throws an exception if present
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void ThrowIfException()
        {
            if (_Value is Exception ex)
                throw ex.ReThrow();
        }

        /// <summary>
        /// Rethrow an error exception if present.
        /// </summary>
        /// <returns>Returns exception if no error</returns>
        public Exception Throw()
        {
            throw ((Exception)_Value).ReThrow();
        }

        /// <summary>
        /// Does value or exception exist that satisfies <paramref name="fnWhen"/> predicate.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <param name="fnWhen">Predicate test</param>
        /// <returns>True if satisfied</returns>
        public bool Is<U>(Func<U, bool> fnWhen) where U : Exception
        {
            return (_Value is U ue) && fnWhen(ue);
        }

        /// <summary>
        /// True if exception exist and it is an instance of <typeparamref name="U"/>
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>True if exception exist and it is an instance of <typeparamref name="U"/></returns>
        public bool Is<U>() where U : Exception
        {
            return (_Value is U);
        }

        /// <summary>
        /// Returns exception if exception exist and it is an instance of <typeparamref name="U"/>.<br/>
        /// Returns <see langword="null"/> otherwise.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>Returns exception if exception exist and it is an instance of <typeparamref name="U"/></returns>
        public U As<U>() where U : class
        {
            // Returns the stored value or exception as U. The interface's exception-only As<U>
            // also routes here.
            return _Value as U;
        }

        /// <summary>
        /// Returns <see cref="Value"/> as <typeparamref name="U"/> type if possible.<br/>
        /// Returns <see langword="null"/> otherwise.
        /// </summary>
        /// <typeparam name="U">Type to cast to</typeparam>
        /// <returns>Returns <see cref="Value"/> as <typeparamref name="U"/> type if possible</returns>
        U IFlagResult.As<U>() => As<U>();

        /// <summary>
        /// Returns <see cref="Value"/> casted to <typeparamref name="U"/>.
        /// </summary>
        /// <typeparam name="U">Type to cast to</typeparam>
        /// <returns>Returns <see cref="Value"/> as <typeparamref name="U"/> type</returns>
        public FlagResult<U> Cast<U>()
        {
            // An exception is carried over unchanged. A value is cast from object, so unboxing
            // needs the exact type: a boxed int cast to long throws InvalidCastException.
            return (_Value is Exception ex)
                ? new FlagResult<U>(ex)
                : new FlagResult<U>(_IsSucceeded, (U)_Value);
        }
    }
}
