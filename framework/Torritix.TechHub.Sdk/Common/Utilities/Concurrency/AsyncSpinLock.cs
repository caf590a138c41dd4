using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Concurrency;

/// <summary>
/// The lock could not be taken in the given time.
/// </summary>
public class AsyncSpinLockTimeoutException : TimeoutException
{
    public AsyncSpinLockTimeoutException(string message) : base(message) { }
}

/// <summary>
/// A non-reentrant lock taken with a timeout, synchronously or asynchronously; disposing the returned
/// scope releases it.
/// </summary>
public sealed class AsyncSpinLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly IDtpLog? _log;

    public AsyncSpinLock()
    {
    }

    public AsyncSpinLock(IDtpLog? log) => _log = log;

    public async Task<IDisposable> SpinAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (!await _semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
        {
            throw Timeout(timeout);
        }

        return new Releaser(_semaphore);
    }

    public IDisposable Spin(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (!_semaphore.Wait(timeout, cancellationToken))
        {
            throw Timeout(timeout);
        }

        return new Releaser(_semaphore);
    }

    private AsyncSpinLockTimeoutException Timeout(TimeSpan timeout)
    {
        var message = $"The lock could not be acquired within {timeout}.";
        _log?.Warning(message);
        return new AsyncSpinLockTimeoutException(message);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        private SemaphoreSlim? _semaphore = semaphore;

        public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
    }
}
