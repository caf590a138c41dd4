/*
 * Receives event notifications from the service for one subscribed event and passes each value,
 * with the commodity proxy as sender, to the stored handler. The proxy builds that handler so the
 * sender is dropped and the args are converted to the event's declared type before the caller's
 * delegate runs.
 */
namespace Torritix.TechHub.Commodity;

#region

using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

#endregion

/// <summary>Call back observer.</summary>
/// <remarks>Determines the sender and handler to cause.</remarks>
internal class CommodityObserver(ICommodity sender, string eventName, EventHandler<EventArgs> handler) : IObserver<EventArgs>
{
    internal ICommodity Sender     {get; init;} = sender;
    internal EventHandler<EventArgs> Handler    { get; init; } = handler;

    internal string EventName { get; init; } = eventName;

    void IObserver<EventArgs>.OnCompleted()
    {
        throw new NotImplementedException();
    }

    void IObserver<EventArgs>.OnError(Exception error)
    {
        throw new NotImplementedException();
    }

    void IObserver<EventArgs>.OnNext(EventArgs value)
    {
        Handler.SafeInvoke<object>(Sender, value);
    }
}
