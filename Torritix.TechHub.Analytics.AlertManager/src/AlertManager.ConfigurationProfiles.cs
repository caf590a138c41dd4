/*
 * Works out a state for each alert datatype, first from the default configuration profile and then
 * from running legacy profiles, and applies one datatype's setting according to its alert type.
 * ApplyConfigurationProfilesExtension builds a dictionary keyed by datatype id. The dictionary
 * overload of ApplyConfigurationProfiles updates that dictionary in place with legacy profile
 * entries. The other overload turns one datatype's entry into either a scheduler enablement or a
 * realtime alert request. The private records serve as value-equality keys and payloads for
 * subscriptions, caches and running alerts.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Exceptions;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using Newtonsoft.Json;
using System.Runtime.Versioning;


namespace Torritix.TechHub.Analytics.AlertManager;

public partial class AlertManager : BaseAnalyticsManager<IAlerter, IAlertDatatypeMetadata>, IAlertManager
{
    /*
* Storage structures The subscriptions
*/
    private record SubscriptionKey
    {
        public SubscriptionKey(DatatypeId datatypeId, ItemId itemId)
        {
            DatatypeId = datatypeId;
            // The constructor always assigns ItemId, so the ItemId.All initializer only takes
            // effect through other initialization paths.
            ItemId = itemId;
        }

        public DatatypeId DatatypeId { get; init; }
        public ItemId ItemId { get; init; } = ItemId.All;

        public override string ToString()
        {
            // A null ItemId gives the datatype id followed by a bare "|".
            return DatatypeId.ToString() + "|" + ItemId?.ToString();
        }
    }
    private record ObserverAndParameters(IObserver<IAlertDatatypeItem> Observer, IAlertParameters Params);
    private record CacheKey(DatatypeId DatatypeId, DateOnly Date, IAlertParameters Parameters);
    private record RunningAlertKey(DatatypeId DatatypeId, ItemId ItemId, DateOnly Date, IAlertParameters Parameters);
    private partial record StateAndInfo(DatatypeState State, ClientAppId AppId = default, IAlertDatatypeMetadata Metadata = null!);

    /// <summary>
    /// Collect per datatype State (be it coming from the configuration profiles or received as a notification
    /// </summary>
    private async Task<Dictionary<DatatypeId, StateAndInfo>> ApplyConfigurationProfilesExtension(CancellationToken ct)
    {
        try
        {
            Dictionary<DatatypeId, StateAndInfo> datatypeToStateCollection = new();
            DefaultConfigurationProfile defaultProfile = new(_log);
            // Later callbacks for the same datatype overwrite earlier ones, so the last reported
            // state wins; every entry gets the default app id.
            Func<IDatatypeMetadata, DatatypeState, CancellationToken, Task> storeState = async (metadata, state, _) =>
                {
                    datatypeToStateCollection[metadata.DatatypeId] = new StateAndInfo(state, _defaultAppId, (IAlertDatatypeMetadata) metadata);
                    await Task.CompletedTask;
                };
            // Only the "Alert" category is enumerated; the manager's own token source is passed
            // rather than ct.
            await defaultProfile.EnumerateDatatypesStateAsync(AvailableDatatypeMetadata, "Alert",
                    storeState, _tokenSource.Token)
                .ConfigureAwait(false);

            return datatypeToStateCollection;
        }
        catch (Exception e)
        {
            _log.Error(e, "Gathering information from the {DefaultConfigurationProfile.Text}");
            // Any failure discards whatever was already collected and returns an empty map, so the
            // caller still gets a usable dictionary.
            return new Dictionary<DatatypeId, StateAndInfo>();
        }
    }

    private async Task ApplyConfigurationProfiles(Dictionary<DatatypeId, StateAndInfo> datatypeToStateCollection, CancellationToken ct)
    {
        try
        {
            ValidateDataManagerDependency();

            var legacyProfiles = (await _analyticsDm.LoadConfigurationProfilesAsync(ct: ct).ConfigureAwait(false))
                .Where(p => (p.State == ProfileState.Running));

            foreach (IConfigurationProfile profile in legacyProfiles)
            {
                try
                {
                    // The profile id becomes the app id that owns the datatypes this profile
                    // enables.
                    ClientAppId appId = new(profile.ProfileId.ToString());

                    // Entries already Running are kept; missing, Enabled or other states are
                    // replaced. For example, if two running profiles both list datatype B and B is
                    // not Running, the second profile's app id ends up on B's entry.
                    foreach (DatatypeId datatypeId in profile.DatatypeIds.Where(id => !datatypeToStateCollection.TryGetValue(id, out StateAndInfo? state) || state.State != DatatypeState.Running))
                    {
                        IAlertDatatypeMetadata? metadata = AvailableDatatypeMetadata.FirstOrDefault(m => m.DatatypeId == datatypeId);
                        // Metadata is null when no available datatype matches the id.
                        datatypeToStateCollection[datatypeId] = new StateAndInfo(DatatypeState.Enabled, appId, metadata!);
                    }
                }
                catch (Exception e)
                {
                    // A failing profile is logged and skipped, so the remaining profiles are still
                    // applied.
                    _log.Error(e, $"Processing the {profile.ProfileId} Legacy Profile");
                }
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "Processing the Legacy Profiles");
        }
    }

    private async Task ApplyConfigurationProfiles(DatatypeId datatypeId, DatatypeState state, ClientAppId appId, IAlertDatatypeMetadata metadata, CancellationToken ct)
    {
        switch (metadata.AlertType)
        {
            case AlertType.Scheduler:
                // Scheduler alerts are enabled with the User role.
                await SetDatatypeStateInternalAsync(metadata.DatatypeId, DatatypeState.Enabled, UserRole.User, ct);
                _log.Info($"Enabled datatype {datatypeId} for profile {appId}");
                break;
            case AlertType.Realtime:
                // Realtime alerts are requested for all items with the datatype's default
                // parameters and no timeout.
                CustomAlertRequestData request = new(appId, datatypeId, ItemId.All, metadata.DefaultAlertParameters, Timeout.InfiniteTimeSpan);
                // DoNotStore keeps this request out of the database.
                await RegisterCustomRealtimeAlertRequestInternalAsync(request, DatabaseBehavior.DoNotStore, ct);
                _log.Info($"Requested datatype {datatypeId} for profile {appId}");
                break;
        }
    }
}
