using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>The collection manager (102): collects datatypes for client apps now or periodically, and keeps their metadata and states.</summary>
public interface ICollectionManager : IAgentPlugin, IInitializationNotificationSupport, IDatatypeRestrictions
{
    event EventHandler<DatatypeStateChangedEventArgs> DatatypeStateChanged;

    Task<List<ICollectionDatatypeItem>> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct);

    Task<List<ICollectionDatatypeItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    Task<CollectionRequestId> RegisterCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct);

    Task SubmitCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct);

    Task CancelClientRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    Task CancelAllClientRequestsAsync(ClientAppId clientAppId, CancellationToken ct);

    Task RemoveProfileRequestsAsync(IEnumerable<DatatypeId> datatypeIds, ProfileId profileId, CancellationToken ct);

    Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct);

    ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct);

    ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetAllDatatypeMetadataAsync(CancellationToken ct);

    ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetDatatypeMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);
}
