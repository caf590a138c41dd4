/*
 * Serializes access with a one-slot semaphore: Lock blocks until the slot is free, then returns a
 * releaser whose Dispose frees it. Dispose also waits for the slot before disposing the semaphore,
 * so it blocks while any releaser from Lock is still undisposed.
 */
using System;
using System.Threading;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class MessageSynchronizationContext : IDisposable
{
    private readonly Semaphore _Semaphore;
    private int _Disposed;

    public MessageSynchronizationContext()
    {
        _Semaphore = new Semaphore(1, 1);
    }

    ~MessageSynchronizationContext()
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
            _Semaphore.WaitOne();
            _Semaphore.Dispose();
        }
    }

    public MessageSynchronizationReleaser Lock()
    {
        _Semaphore.WaitOne();
        return new MessageSynchronizationReleaser(_Semaphore);
    }
}
