/*
 * Counts, per handler, how often each delegate from a host event's invocation list is reported,
 * and raises ThresholdReached once a handler's count reaches Maximum. Handlers are fixed at
 * construction, each starting at zero, and all counter access is locked.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Names the handler whose count reached the threshold.
/// </summary>
public class TrackedEventHappenedEventArgs<TEventArgs>(EventHandler<TEventArgs>? handlerOfInterest) : 
    EventArgs
{
    public EventHandler<TEventArgs>? HandlerOfInterest { get; } = handlerOfInterest;
}

public sealed class ThresholdTracker<TEventArgs> where TEventArgs : EventArgs
{
    public int Maximum { get; init; }
    private readonly Dictionary<EventHandler<TEventArgs>, int> _counters = new();
    private readonly object _counterLock = new();

    public ThresholdTracker(EventHandler<TEventArgs>? hostHandler, int maxCount)
    {
        if (maxCount < 1) throw new ArgumentException("Expected a positive threshold");

        Maximum = maxCount;
        hostHandler!.GetInvocationList()
            .ForEach(h => _counters.Add((EventHandler<TEventArgs>)h!, 0));
    }

    public event EventHandler<TrackedEventHappenedEventArgs<TEventArgs>>? ThresholdReached;

    public bool TrackRemove(EventHandler<TEventArgs> handler)
    {
        if (handler is null) throw new ArgumentNullException(nameof(handler));

        lock (_counterLock)
        {
            // A handler that was never tracked, or was untracked earlier, throws rather than
            // starting a new count.
            if (!_counters.TryGetValue(handler, out var currentCount))
                throw new InvalidOperationException();

            // The count stops at Maximum, so each later call for that handler again equals it,
            // raises the event and returns true; with Maximum 3, the first two calls return false
            // and the third and later return true.
            if (currentCount < Maximum) _counters[handler]++;
            if (_counters[handler] != Maximum) return false;
            ThresholdReached.SafeInvoke(this, new TrackedEventHappenedEventArgs<TEventArgs>(handler));
            return true;
        }
    }

    public bool TryUntrack(EventHandler<TEventArgs> handler)
    {
        if (handler is null) throw new ArgumentNullException(nameof(handler));

        lock (_counterLock)
        {
            if (!_counters.ContainsKey(handler)) return false;
            _counters.Remove(handler);
            return true;
        }
    }

    /// <summary>
    /// Reads the dictionary under the lock.
    /// </summary>
    public List<EventHandler<TEventArgs>> ProblematicHandlers
    {
        get
        {
            lock (_counterLock)
            {
                // Returns a new list of handlers at the threshold, built under the lock so callers
                // can iterate it freely.
                return _counters.Where(k => _counters[k.Key] >= Maximum)?.Select(k => k.Key).ToList()
                    ?? new List<EventHandler<TEventArgs>>();
            }
        }
    }
}
