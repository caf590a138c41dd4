using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Runs work after a random delay, spreading the work of many devices over a time window.
/// </summary>
public static class DelayedTask
{
    /// <summary>Waits a random time from minDelay up to maxDelay, then runs the work; cancelling ends the wait.</summary>
    public static async Task RunWithRandomDelay(string name, Func<Task> work, TimeSpan minDelay, TimeSpan maxDelay, IDtpLog? log, CancellationToken ct)
    {
        var delay = minDelay + TimeSpan.FromTicks((long)(Random.Shared.NextDouble() * (maxDelay - minDelay).Ticks));
        log?.Trace($"{name} runs in {delay}");
        await Task.Delay(delay, ct).ConfigureAwait(false);
        await work().ConfigureAwait(false);
    }
}
