using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Analytics;

/// <summary>The analytics data manager as the analytics managers and the analytics request handler reach it: analysis and alert
/// results, custom alert requests, datatype states, configuration profiles, client registrations.</summary>
public interface IDataManager : IAgentPlugin, IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport
{
    Task SaveCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken cancellationToken);

    Task RemoveCustomAlertRequestAsync(CustomAlertRequestId requestId, CancellationToken cancellationToken);

    Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken);

    Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState, CancellationToken cancellationToken);

    Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken cancellationToken);

    Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct);

    Task SaveAnalysisDatatypeAsync(DatatypeId datatypeId, IEnumerable<ItemAndAppIds<IAnalysisDatatypeItem>> itemAndAppIdCollection, CancellationToken cancellationToken);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataForClientAsync(ClientAppId? clientAppId, DatatypeId? datatypeId, ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken cancellationToken);

    Task SaveAlertDatatypeAsync(DatatypeId datatypeId, IEnumerable<(ItemAndAppIds<IAlertDatatypeItem>, IAlertParameters)> items, CancellationToken cancellationToken);

    IAsyncEnumerable<(IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataForClientAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken cancellationToken);

    IAsyncEnumerable<(long DdfId, IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataWithIdsAsync(DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken);

    IAsyncEnumerable<CustomAlertRequestData> RetrieveCustomAlertRequestsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken);
}
