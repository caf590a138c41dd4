using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents simple implementation of <see cref="IProgress{T}"/> interface.
    /// </summary>
    public class SimpleProgress<T> : IProgress<T>
    {
        /// <summary>
        /// Null when the parameterless constructor is used; reports then reach only ProgressChanged
        /// subscribers.
        /// </summary>
        private readonly Action<T> _Handler;

        /// <summary>
        /// Occurs when progress has been changed.
        /// </summary>
        public event EventHandler<T> ProgressChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleProgress{T}"/> class.
        /// </summary>
        public SimpleProgress()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleProgress{T}"/> class.
        /// </summary>
        /// <param name="fnHandler">Handler method for progress.</param>
        public SimpleProgress(Action<T> fnHandler)
        {
            _Handler = fnHandler ?? throw new ArgumentNullException(nameof(fnHandler));
        }

        /// <summary>
        /// Proceeding reporting the progress.
        /// </summary>
        /// <param name="varValue">Progress value.</param>
        protected virtual void OnReport(T varValue)
        {
            // The handler runs first, then the event, both synchronously on the thread that calls
            // Report.
            _Handler?.Invoke(varValue);
            ProgressChanged?.Invoke(this, varValue);
        }

        /// <summary>
        /// Explicit implementation, so Report can only be called through an IProgress&lt;T&gt;
        /// reference. Derived classes hook OnReport instead.
        /// </summary>
        void IProgress<T>.Report(T varValue)
        {
            OnReport(varValue);
        }
    }
}
