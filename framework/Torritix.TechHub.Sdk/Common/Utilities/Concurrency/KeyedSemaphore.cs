using System.Collections.Concurrent;
using DotNext.Threading;

namespace Torritix.TechHub.Sdk.Common.Utilities.Concurrency;

/// <summary>
/// One asynchronous reader/writer lock per key: exclusive (writer) access, shared (reader) access, and an
/// upgradeable reader that may become the writer. Each acquisition returns a scope that releases it.
/// </summary>
public sealed class KeyedSemaphore<TKey> : IDisposable where TKey : notnull
{
    private readonly ConcurrentDictionary<TKey, KeyLock> _locks = new();

    public KeyedSemaphore()
    {
    }

    public KeyedSemaphore(IEnumerable<TKey> keys)
    {
        foreach (var key in keys)
        {
            _locks.TryAdd(key, new KeyLock());
        }
    }

    public Task<IDisposable> AcquireAsync(TKey key, CancellationToken ct) => AcquireWriterAsync(key, ct);

    public async Task<IDisposable> AcquireWriterAsync(TKey key, CancellationToken ct)
    {
        var keyLock = Get(key);
        await keyLock.Lock.EnterWriteLockAsync(ct).ConfigureAwait(false);
        return new Releaser(keyLock.Lock.Release);
    }

    public async Task<IDisposable> AcquireReaderAsync(TKey key, CancellationToken ct)
    {
        var keyLock = Get(key);
        await keyLock.Lock.EnterReadLockAsync(ct).ConfigureAwait(false);
        return new Releaser(keyLock.Lock.Release);
    }

    /// <summary>
    /// A reader lock that one holder at a time may upgrade to the writer lock.
    /// </summary>
    public async Task<UpgradeableReaderLock> AcquireUpgradeableReaderAsync(TKey key, CancellationToken ct)
    {
        var keyLock = Get(key);
        await keyLock.Upgrade.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            await keyLock.Lock.EnterReadLockAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            keyLock.Upgrade.Release();
            throw;
        }

        return new UpgradeableReaderLock(keyLock);
    }

    public void Dispose()
    {
        foreach (var keyLock in _locks.Values)
        {
            keyLock.Lock.Dispose();
            keyLock.Upgrade.Dispose();
        }

        _locks.Clear();
    }

    private KeyLock Get(TKey key) => _locks.GetOrAdd(key, _ => new KeyLock());

    private sealed class KeyLock
    {
        public readonly AsyncReaderWriterLock Lock = new();
        public readonly SemaphoreSlim Upgrade = new(1, 1);
    }

    /// <summary>A held upgradeable reader lock.</summary>
    public sealed class UpgradeableReaderLock : IDisposable
    {
        private KeyLock? _keyLock;

        internal UpgradeableReaderLock(object keyLock) => _keyLock = (KeyLock)keyLock;

        /// <summary>Turns the held reader lock into the writer lock.</summary>
        public Task UpgradeAsync(CancellationToken ct) => _keyLock!.Lock.UpgradeToWriteLockAsync(ct).AsTask();

        public void Dispose()
        {
            var keyLock = Interlocked.Exchange(ref _keyLock, null);
            if (keyLock != null)
            {
                keyLock.Lock.Release();
                keyLock.Upgrade.Release();
            }
        }
    }

    private sealed class Releaser(Action release) : IDisposable
    {
        private Action? _release = release;

        public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
    }
}
