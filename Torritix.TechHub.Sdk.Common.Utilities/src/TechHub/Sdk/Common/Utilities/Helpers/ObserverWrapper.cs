namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// A distinct observer that forwards to the one it wraps.
/// </summary>
internal sealed class ObserverWrapper<T>(IObserver<T> inner) : IObserver<T>
{
    public void OnCompleted() => inner.OnCompleted();

    public void OnError(Exception error) => inner.OnError(error);

    public void OnNext(T value) => inner.OnNext(value);
}
