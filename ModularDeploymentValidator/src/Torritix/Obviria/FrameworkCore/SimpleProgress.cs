/*
 * Implements IProgress<T> by calling an optional handler and then the ProgressChanged event, both
 * synchronously on the reporting thread.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Simplified implementation of <see cref="IProgress{T}"/> interface.
    /// </summary>
    /// <typeparam name="T">Progress type</typeparam>
    public class SimpleProgress<T> : IProgress<T>
    {
        readonly Action<T> _Handler;

        /// <summary>
        /// Simplified event.
        /// </summary>
        public event EventHandler<T> ProgressChanged;

        public SimpleProgress()
        {
        }

        public SimpleProgress(Action<T> fnHandler)
        {
            // A null handler is refused here; the parameterless constructor gives event-only
            // reporting.
            _Handler = fnHandler ?? throw new ArgumentNullException(nameof(fnHandler));
        }

        protected virtual void OnReport(T varValue)
        {
            _Handler?.Invoke(varValue);

            ProgressChanged?.Invoke(this, varValue);
        }

        /// <summary>
        /// An explicit implementation, so Report is reachable only through an IProgress&lt;T&gt;
        /// reference; subclasses hook in through OnReport.
        /// </summary>
        void IProgress<T>.Report(T varValue)
        {
            OnReport(varValue);
        }
    }
}
