/*
 * IProgress<T> passed by reference across application domains, so a report made in another domain
 * runs the handler and ProgressChanged in the domain that created the object. Each report calls
 * the constructor's handler, if one was given, and then raises the event.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public class MarshalProgress<T> : MarshalByRefObject, IProgress<T>
    {
        private readonly Action<T> _Handler;

        public event EventHandler<T> ProgressChanged;

        public MarshalProgress()
        {
        }

        public MarshalProgress(Action<T> fnHandler)
        {
            _Handler = fnHandler ?? throw new ArgumentNullException(nameof(fnHandler));
        }

        protected virtual void OnReport(T varValue)
        {
            _Handler?.Invoke(varValue);
            ProgressChanged?.Invoke(this, varValue);
        }

        void IProgress<T>.Report(T varValue)
        {
            OnReport(varValue);
        }
    }
}
