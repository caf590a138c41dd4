/*
 * Hands back the semaphore slot taken by MessageSynchronizationContext.Lock. The Interlocked
 * exchange lets only the first Dispose call release it, and the finalizer path releases nothing.
 */
using System;
using System.Threading;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class MessageSynchronizationReleaser : IDisposable
{
    private readonly Semaphore _Semaphore;
    private int _Disposed;

    public MessageSynchronizationReleaser(Semaphore semaphore)
    {
        _Semaphore = semaphore;
    }

    ~MessageSynchronizationReleaser()
    {
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    private void Dispose(bool disposing)
    {
        if (disposing && Interlocked.Exchange(ref _Disposed, 1) == 0)
        {
            _Semaphore.Release();
        }
    }
}
