using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>In-service streaming of saved collection items, with the client apps that asked for each (the collection manager observes it).</summary>
public interface IPrivateDataStreamingSupport
{
    ValueTask<DatatypeSubscriptionId> SubscribeToDatatypeAsync(DatatypeId datatypeId, IObserver<(DatatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>>)> observer, CancellationToken cancellationToken);

    Task UnsubscribeFromDatatypeAsync(DatatypeSubscriptionId subscriptionId, CancellationToken ct);
}
