using System;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Base of a class that frees its resources once: managed ones on Dispose, unmanaged ones on Dispose or
    /// finalisation.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private bool _Disposed;

        ~Disposable()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }

        private void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }

            if (disposing)
            {
                DisposeManagedResources();
            }

            DisposeUnmanagedResources();
            _Disposed = true;
        }
    }
}
