using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>The instrumentation client request handler (021): a client app's instrumentation calls, as its SDK (023) makes them.</summary>
public interface IClientRequestHandler : IAgentPlugin, IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient, IDatatypeRestrictions
{
    IAsyncEnumerable<ICollectionDatatypeItem> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct);

    IAsyncEnumerable<ICollectionDatatypeItem> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    IAsyncEnumerable<ICollectionDatatypeItem> RetrieveCollectionDatatypeAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken);

    IAsyncEnumerable<ICollectionDatatypeItem> RetrieveClientDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<ICollectionDatatypeItem> RetrieveDailyClientDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset date, CancellationToken ct);

    Task<CollectionRequestId> StartPeriodicCollectionRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken cancellationToken);

    IAsyncEnumerable<CollectionRequestData> RetrievePeriodicCollectionRequestsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    Task CancelPeriodicCollectionRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken);

    ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct);

    ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetAllDatatypeMetadataAsync(CancellationToken ct);

    IAsyncEnumerable<ICollectionDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);
}
