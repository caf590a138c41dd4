namespace Torritix.TechHub.Sdk.Common.Utilities;

/// <summary>
/// Waits asynchronously until a check passes.
/// </summary>
public static class AsyncSpinWait
{
    private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Re-runs <paramref name="waitCheck"/> until it returns true; throws <see cref="TimeoutException"/> when
    /// <paramref name="timeout"/> (infinite allowed) passes first.
    /// </summary>
    public static async Task SpinWaitAsync(Func<Task<bool>> waitCheck, TimeSpan timeout, CancellationToken ct)
    {
        var started = DateTime.UtcNow;
        while (!await waitCheck().ConfigureAwait(false))
        {
            if (timeout != Timeout.InfiniteTimeSpan && DateTime.UtcNow - started >= timeout)
            {
                throw new TimeoutException($"The condition was not met within {timeout}.");
            }

            await Task.Delay(Interval, ct).ConfigureAwait(false);
        }
    }
}
