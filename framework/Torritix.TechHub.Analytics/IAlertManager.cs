using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Analytics.Interfaces;

/// <summary>The alert manager: clients' custom alert requests, alert subscriptions and alert datatype states.</summary>
public interface IAlertManager
{
    /// <summary>Registers a client's custom realtime alert request and returns its id.</summary>
    Task<CustomAlertRequestId> RegisterCustomRealtimeAlertRequestAsync(CustomAlertRequestData customAlertRequest, CancellationToken ct);

    /// <summary>Cancels every custom alert request of the client.</summary>
    Task CancelAllClientRequestsAsync(ClientAppId clientAppId, CancellationToken ct);

    /// <summary>Cancels the client's custom alert request for the datatype and item.</summary>
    Task CancelCustomAlertRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    /// <summary>Subscribes the observer to the datatype's alerts raised with the client's parameters.</summary>
    Task SubscribeForCustomAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, IObserver<IAlertDatatypeItem> observer, CancellationToken ct);

    /// <summary>Subscribes the observer to the datatype's alerts raised with its default parameters.</summary>
    Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<IAlertDatatypeItem> observer, CancellationToken ct);

    Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    /// <summary>Removes every subscription of the client.</summary>
    Task UnsubscribeClientAsync(ClientAppId clientAppId, CancellationToken ct);

    Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct);

    Task<DatatypeState> GetDatatypeStateAsync(DatatypeId datatypeId, CancellationToken ct);
}
