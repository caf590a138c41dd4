using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>The instrumentation data manager (123): stored collection data, collection requests and configuration profiles.</summary>
public interface IDataManager : IAgentPlugin, IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport, IConfigurationProfilePersistence
{
    IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken);

    IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataForClientAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken);

    IAsyncEnumerable<CollectionRequestData> RetrieveCollectionRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken);

    IAsyncEnumerable<CollectionRequestData> LoadCollectionRequestsAsync(CancellationToken cancellationToken);

    Task SaveCollectionRequestAsync(CollectionRequestData request, CancellationToken cancellationToken);

    Task RemoveCollectionRequestsAsync(DatatypeId datatypeId, ClientAppId clientAppId, ItemId itemId, CancellationToken cancellationToken);

    Task SaveCollectionDatatypeAsync(DatatypeId datatypeId, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> itemAndAppIdCollection, CollectionReason reason, CancellationToken cancellationToken);

    Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken cancellationToken);

    Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken);

    Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState, CancellationToken cancellationToken);

    ValueTask<TimeSpan> GetRetentionDurationAsync();

    ValueTask<SmiAction> GetSmiActionAsync(string modelName, string biosVersion, CancellationToken cancellationToken);
}
