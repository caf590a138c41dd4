using System.Collections;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Items kept in buckets by the time they are due; a monitor hands out the due ones.</summary>
public interface IScheduledQueue<T> : IEnumerable<KeyValuePair<DateTimeOffset, List<T>>>
{
    /// <summary>Raised by the monitor for each due item, after it left the queue.</summary>
    event Func<DateTimeOffset, T, Task> QueueItemAvailable;

    bool IsStarted { get; }

    void Enqueue(DateTimeOffset actionTime, T item);

    int Count();

    int CountBucket(DateTimeOffset actionTime);

    void RemoveWhere(Func<T, bool> predicate);

    bool TryPopWhere(Func<T, bool> predicate, out (DateTimeOffset, T) item);

    /// <summary>Every <paramref name="interval"/> (and at once when <paramref name="checkNow"/>), while
    /// <paramref name="canDispatch"/> holds, hands out the items due by <paramref name="timeManager"/>'s clock.</summary>
    void StartMonitor(TimeSpan interval, Func<Task<bool>> canDispatch, ITimeManager timeManager, bool checkNow);

    void Stop(CancellationToken ct);
}

/// <inheritdoc />
public class ScheduledQueue<T> : IScheduledQueue<T>
{
    private readonly SortedDictionary<DateTimeOffset, List<T>> _buckets = new();
    private CancellationTokenSource _monitor;

    public event Func<DateTimeOffset, T, Task> QueueItemAvailable;

    public bool IsStarted => _monitor != null;

    public void Enqueue(DateTimeOffset actionTime, T item)
    {
        lock (_buckets)
        {
            if (!_buckets.TryGetValue(actionTime, out var bucket))
            {
                _buckets[actionTime] = bucket = new List<T>();
            }
            bucket.Add(item);
        }
    }

    public int Count()
    {
        lock (_buckets) { return _buckets.Values.Sum(b => b.Count); }
    }

    public int CountBucket(DateTimeOffset actionTime)
    {
        lock (_buckets) { return _buckets.TryGetValue(actionTime, out var bucket) ? bucket.Count : 0; }
    }

    public void RemoveWhere(Func<T, bool> predicate)
    {
        lock (_buckets)
        {
            foreach (var (time, bucket) in _buckets.ToList())
            {
                bucket.RemoveAll(i => predicate(i));
                if (bucket.Count == 0) { _buckets.Remove(time); }
            }
        }
    }

    public bool TryPopWhere(Func<T, bool> predicate, out (DateTimeOffset, T) item)
    {
        lock (_buckets)
        {
            foreach (var (time, bucket) in _buckets)
            {
                var index = bucket.FindIndex(i => predicate(i));
                if (index < 0) { continue; }
                item = (time, bucket[index]);
                bucket.RemoveAt(index);
                if (bucket.Count == 0) { _buckets.Remove(time); }
                return true;
            }
        }
        item = default;
        return false;
    }

    public void StartMonitor(TimeSpan interval, Func<Task<bool>> canDispatch, ITimeManager timeManager, bool checkNow)
    {
        var cts = new CancellationTokenSource();
        _monitor = cts;
        _ = Task.Run(async () =>
        {
            if (!checkNow) { await Task.Delay(interval, cts.Token).ConfigureAwait(false); }
            while (!cts.IsCancellationRequested)
            {
                if (await canDispatch().ConfigureAwait(false))
                {
                    var now = timeManager.GetCurrentUtcTime();
                    while (TryPopWhere(_ => true, out var due) && (due.Item1 <= now || ReturnItem(due)))
                    {
                        await (QueueItemAvailable?.Invoke(due.Item1, due.Item2) ?? Task.CompletedTask).ConfigureAwait(false);
                    }
                }
                await Task.Delay(interval, cts.Token).ConfigureAwait(false);
            }
        }, cts.Token);
    }

    // Puts back an item popped before it was due; ends the dispatch pass (items are popped in time order).
    private bool ReturnItem((DateTimeOffset, T) item)
    {
        Enqueue(item.Item1, item.Item2);
        return false;
    }

    public void Stop(CancellationToken ct)
    {
        _monitor?.Cancel();
        _monitor = null;
    }

    public IEnumerator<KeyValuePair<DateTimeOffset, List<T>>> GetEnumerator()
    {
        lock (_buckets) { return _buckets.ToList().GetEnumerator(); }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
