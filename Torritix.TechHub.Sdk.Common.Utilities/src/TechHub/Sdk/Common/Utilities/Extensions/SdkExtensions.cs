using Google.Protobuf;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>
/// Waits on a semaphore and releases it when the returned scope is disposed.
/// </summary>
public static class SemaphoreSlimExtensions
{
    public static IDisposable DisposableWait(this SemaphoreSlim semaphore, CancellationToken ct = default)
    {
        semaphore.Wait(ct);
        return new Disposable(() => semaphore.Release());
    }

    /// <summary>Waits at most <paramref name="timeout"/>; a wait that times out throws <see cref="TimeoutException"/>.</summary>
    public static Disposable DisposableWait(this SemaphoreSlim semaphore, TimeSpan timeout, CancellationToken ct)
    {
        if (!semaphore.Wait(timeout, ct))
        {
            throw new TimeoutException($"The semaphore was not granted within {timeout}.");
        }
        return new Disposable(() => semaphore.Release());
    }

    public static async Task<IDisposable> DisposableWaitAsync(this SemaphoreSlim semaphore, CancellationToken ct = default)
    {
        await semaphore.WaitAsync(ct).ConfigureAwait(false);
        return new Disposable(() => semaphore.Release());
    }
}

/// <summary>
/// Raises events so that one failing handler neither stops the others nor reaches the raiser
/// (except with <see cref="SafeInvokeAndThrow{T}"/>, which rethrows after all handlers ran).
/// </summary>
public static class EventHandlerExtensions
{
    public static void SafeInvoke<T>(this EventHandler<T>? handler, object? sender, T args, IDtpLog? log = null)
    {
        foreach (EventHandler<T> h in handler?.GetInvocationList() ?? [])
        {
            try
            {
                h(sender, args);
            }
            catch (Exception e)
            {
                log?.Error(e, $"Event handler {h.Method.Name} failed");
            }
        }
    }

    public static void SafeInvokeAndThrow<T>(this EventHandler<T>? handler, object? sender, T args, IDtpLog? log = null)
    {
        List<Exception> errors = [];
        foreach (EventHandler<T> h in handler?.GetInvocationList() ?? [])
        {
            try
            {
                h(sender, args);
            }
            catch (Exception e)
            {
                log?.Error(e, $"Event handler {h.Method.Name} failed");
                errors.Add(e);
            }
        }

        if (errors.Count > 0)
        {
            throw new AggregateException(errors);
        }
    }

    public static Task SafeInvokeAsync<T>(this EventHandler<T>? handler, object? sender, T args, IDtpLog? log = null)
        => Task.Run(() => handler.SafeInvoke(sender, args, log));

    /// <summary>
    /// Calls every handler of a delegate with the given arguments and awaits those that return a task.
    /// </summary>
    public static async Task SafeInvoke<TResult>(this Delegate? handler, params object?[] args)
    {
        foreach (var h in handler?.GetInvocationList() ?? [])
        {
            try
            {
                if (h.DynamicInvoke(args) is TResult result and Task task)
                {
                    await task.ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // A failing handler does not stop the others.
            }
        }
    }
}

/// <summary>
/// Enumeration helpers.
/// </summary>
public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> action, CancellationToken ct = default)
    {
        foreach (var item in source.ToList())
        {
            ct.ThrowIfCancellationRequested();
            await action(item).ConfigureAwait(false);
        }
    }
}

/// <summary>
/// Protobuf helpers.
/// </summary>
public static class ProtobufExtensions
{
    /// <summary>Parses a message of type T from its serialized bytes.</summary>
    public static T Deserialize<T>(this byte[] blob) where T : class, IMessage<T>, new()
    {
        var message = new T();
        message.MergeFrom(blob);
        return message;
    }
}
