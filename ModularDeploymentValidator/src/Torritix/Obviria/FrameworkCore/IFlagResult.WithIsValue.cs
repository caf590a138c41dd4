namespace Torritix.Obviria.FrameworkCore
{
    using System;

    /// <summary>
    ///     Defines methods and properties to represent a execution result as either success or exception.
    /// </summary>
    /// <typeparam name="T">
    ///     Type of possible return value if the execution succeeded.
    /// </typeparam>
    public interface IFlagResult<out T> : IFlagResult
    {
        /// <summary>
        ///     Represents execution return value.
        /// </summary>
        T Value { get; }

        /// <summary>
        ///     Represents whether the <see cref="Value" /> is valid.
        /// </summary>
        /// <returns>
        ///     <b>true</b> if <see cref="Value" /> is valid; <b>false</b> otherwise.
        /// </returns>
        bool IsValue { get; }

        /// <summary>
        ///     Casts <see cref="Value" /> to target type.
        /// </summary>
        /// <typeparam name="U">Target type.</typeparam>
        /// <returns>
        ///     Target instance if <see cref="Value" /> can be casted to <typeparamref name="U" />;
        ///     <b>null</b> otherwise.
        /// </returns>
        U As<U>() where U : class;

        /// <summary>
        ///     If <see cref="Value" /> can be casted to <typeparamref name="U" />, returns this instance encapsulating
        ///     casted value;
        ///     otherwise, throw an exception.
        /// </summary>
        /// <typeparam name="U">Target typed value.</typeparam>
        /// <returns>this instance encapsulating casted value.</returns>
        FlagResult<U> Cast<U>();
    }

    /// <summary>
    ///     Defines methods and properties to represent an execution result as either success or exception.
    /// </summary>
    public interface IFlagResult
    {
        /// <summary>
        ///     Represents execution exception.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        ///     Represents whether the execution succeeded.
        /// </summary>
        /// <returns>
        ///     <b>true</b> if the execution succeeded; <b>false</b> otherwise.
        /// </returns>
        bool IsSucceeded { get; }

        /// <summary>
        ///     Represents whether the execution generates an exception.
        /// </summary>
        /// <returns>
        ///     <b>true</b> if <see cref="Exception" /> is valid; <b>false</b> otherwise.
        /// </returns>
        bool IsException { get; }

        /// <summary>
        ///     Throws <see cref="Exception" /> if <see cref="Exception" /> is valid.
        /// </summary>
        void ThrowIfException();

        /// <summary>
        ///     Gets <see cref="Exception" />.
        /// </summary>
        /// <returns>
        ///     <see cref="Exception" /> if <see cref="Exception" /> is valid;
        ///     <b>null</b> otherwise.
        /// </returns>
        Exception Throw();

        /// <summary>
        ///     Checks whether <see cref="Exception" /> is valid and matches specified rule defined by input delegate.
        /// </summary>
        /// <typeparam name="U">Type of exception to check.</typeparam>
        /// <param name="fnWhen">Delegate to check whether specified exception matches specified rule.</param>
        /// <returns>
        ///     <b>true</b> if <see cref="Exception" /> is valid and matches specified rule defined by input delegate;
        ///     <b>false</b> otherwise.
        /// </returns>
        bool Is<U>(Func<U, bool> fnWhen) where U : Exception;

        /// <summary>
        ///     Represents whether <see cref="Exception" /> is valid and can be casted to <typeparamref name="U" />.
        /// </summary>
        /// <typeparam name="U">Target type of <see cref="Exception" /> to check. </typeparam>
        /// <returns>
        ///     <b>true</b> if <see cref="Exception" /> is valid and can be casted to <typeparamref name="U" />; <b>false</b>
        ///     otherwise.
        /// </returns>
        bool Is<U>() where U : Exception;

        /// <summary>
        ///     Casts <see cref="Exception" /> to target type.
        /// </summary>
        /// <typeparam name="U">Target type of <see cref="Exception" />.</typeparam>
        /// <returns>
        ///     Target instance if <see cref="Exception" /> can be casted to <typeparamref name="U" />;
        ///     <b>null</b> otherwise.
        /// </returns>
        U As<U>() where U : Exception;
    }
}
