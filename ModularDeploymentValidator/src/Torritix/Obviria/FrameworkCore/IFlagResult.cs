using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Succeeded / Failed result with additional information.
    /// </summary>
    public interface IFlagResult
    {
        /// <summary>
        /// Exception info (may be null).
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// True if operation succeeded.<br/>
        /// False on error.
        /// </summary>
        bool IsSucceeded { get; }

        /// <summary>
        /// True if exceptions associated with result.
        /// </summary>
        bool IsException { get; }

        /// <summary>
        /// Throws an exception if present.
        /// </summary>
        void ThrowIfException();

        /// <summary>
        /// Rethrow an error exception if present.
        /// </summary>
        /// <returns>Returns exception if no error</returns>
        Exception Throw();

        /// <summary>
        /// Does value or exception exist that satisfies <paramref name="fnWhen"/> predicate.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <param name="fnWhen">Predicate test</param>
        /// <returns>True if satisfied</returns>
        bool Is<U>(Func<U, bool> fnWhen) where U : Exception;

        /// <summary>
        /// True if exception exist and it is an instance of <typeparamref name="U"/>
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>True if exception exist and it is an instance of <typeparamref name="U"/></returns>
        bool Is<U>() where U : Exception;

        /// <summary>
        /// Returns exception if exception exist and it is an instance of <typeparamref name="U"/>.<br/>
        /// Returns <see langword="null"/> otherwise.
        /// </summary>
        /// <typeparam name="U">Exception type</typeparam>
        /// <returns>Returns exception if exception exist and it is an instance of <typeparamref name="U"/></returns>
        U As<U>() where U : Exception;
    }

    /// <summary>
    /// Succeeded / Failed result with additional information.
    /// </summary>
    public interface IFlagResult<out T> : IFlagResult
    {
        /// <summary>
        /// If success contains value.<br/>
        /// Otherwise null.
        /// </summary>
        /// <seealso cref="IFlagResult.IsSucceeded"/>
        T Value { get; }

        /// <summary>
        /// Returns <see cref="Value"/> as <typeparamref name="U"/> type if possible.<br/>
        /// Returns <see langword="null"/> otherwise.
        /// </summary>
        /// <typeparam name="U">Type to cast to</typeparam>
        /// <returns>Returns <see cref="Value"/> as <typeparamref name="U"/> type if possible</returns>
        U As<U>() where U : class;

        /// <summary>
        /// Returns <see cref="Value"/> casted to <typeparamref name="U"/>.
        /// </summary>
        /// <typeparam name="U">Type to cast to</typeparam>
        /// <returns>Returns <see cref="Value"/> as <typeparamref name="U"/> type</returns>
        FlagResult<U> Cast<U>();
    }
}
