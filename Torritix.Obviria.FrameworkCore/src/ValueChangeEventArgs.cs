using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Provides data for a change in Value.
    /// </summary>
    /// <typeparam name="T">Type of a value.</typeparam>
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChangeEventArgs{T}"/> class.
        /// </summary>
        /// <param name="varPrev">The old value.</param>
        /// <param name="varNext">The new value.</param>
        public ValueChangeEventArgs(T varPrev, T varNext)
        {
            // Both values are stored as given, with no check that they differ.
            this.Prev = varPrev;
            this.Next = varNext;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the old value.
        /// </summary>
        /// <value>
        /// The old value.
        /// </value>
        public T Prev { get; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        /// <value>
        /// The new value.
        /// </value>
        public T Next { get; }

        #endregion
    }
}
