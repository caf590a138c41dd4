using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.DataManager.Interfaces;
using Newtonsoft.Json;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public sealed partial class CollectionManager :
    BaseMetadataAggregator<ICollector, ICollectionDatatypeMetadata>,
    IInitializationNotificationSupport,
    IDatatypeRestrictions,
    IDatatypeStateManagement
{
    #region "Events and functions to expose the Metadata and IDatatypeRestrictions interface"

    public async Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        return new DatatypeRestrictions(_datatypeCollectionRestrictions.ThrottledDatatypes,
            _datatypeCollectionRestrictions.BlockedDatatypes);
    }
    #endregion

    #region Handle changes to the datatype enabled states

    private async Task NotifyPluginOfStateChangeAsync(ICollectionDatatypeMetadata metadata, DatatypeState newState,
        DatatypeState previousState, CancellationToken ct)
    {
        // There is exactly one active instance of a plugin supporting this datatype.
        var plugin = StartedPlugins.FirstOrDefault(p => p.GetDatatypeMetadata().Any(m => m.DatatypeId == metadata.DatatypeId));
        // A datatype with metadata but no started plugin claiming its id fails here;
        // LoadDatatypeStatesAsync catches this per datatype and goes on with the rest.
        if (plugin is null)
        {
            throw new ArgumentException(
                $"Cannot find a plugin supporting a {metadata.Name} ({metadata.DatatypeId})");
        }

        // Leaving Active for Idle (Dormant), Suppressed or Disabled stops running collection; any
        // other move into them only tells the plugin to deactivate. The guarded arm must stay above the
        // unguarded one or it would never be reached.
        Task task = newState switch
        {
            DatatypeState.Active or DatatypeState.Enabled or DatatypeState.Monitored => plugin.OnActivateAsync(metadata.DatatypeId, ct),
            DatatypeState.Idle or DatatypeState.Dormant or DatatypeState.Suppressed or DatatypeState.Disabled when previousState == DatatypeState.Active
                => StopCollectionAsync(),
            DatatypeState.Idle or DatatypeState.Dormant or DatatypeState.Suppressed or DatatypeState.Disabled => plugin.OnDeactivateAsync(metadata.DatatypeId, ct),
            _ => throw new ArgumentException($"Unknown datatype state {newState}")
        };
        await task;

        // Leaving Active: the datatype's scheduled requests stop, then the plugin is told to deactivate.
        async Task StopCollectionAsync()
        {
            await _scheduler.RemoveRequestsAsync(metadata.DatatypeId, ItemId.All, ct);
            await plugin.OnDeactivateAsync(metadata.DatatypeId, ct);
        }
    }

    /// <summary>
    /// This function retrieves the value of ICollectionDatatypeMetadata.DefaultCollectionInterval for the specified datatype.
    /// </summary>
    /// <param name="datatypeId">The datatype id</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A timespan representing the interval</returns>
    private async Task<TimeSpan> GetDefaultCollectionCacheAgeAsync(DatatypeId datatypeId, CancellationToken ct)
    {
        var datatypeMetadata = await GetDatatypeMetadataAsync(datatypeId, ct);

        return datatypeMetadata.DefaultCollectionInterval;
    }

    /// <summary>
    /// This function retrieves the value of ICollectionDatatypeMetadata.ShortestCollectionInterval for the specified datatype.
    /// </summary>
    /// <param name="datatypeId">The datatype id</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A timespan representing the interval</returns>
    internal async Task<TimeSpan> GetShortestCollectionIntervalAsync(DatatypeId datatypeId, CancellationToken ct)
    {
        var datatypeMetadata = await GetDatatypeMetadataAsync(datatypeId, ct);

        return datatypeMetadata.ShortestCollectionInterval;
    }

    /// <summary>
    /// This function retrieves the value of ICollectionDatatypeMetadata.Trigger for the specified datatype.
    /// </summary>
    /// <param name="datatypeId">The datatype id</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A CollectionTrigger value</returns>
    private async Task<CollectionTrigger> GetCollectionTriggerAsync(DatatypeId datatypeId, CancellationToken ct)
    {
        var datatypeMetadata = await GetDatatypeMetadataAsync(datatypeId, ct);

        return datatypeMetadata.Trigger;
    }

    /// <summary>
    /// This function retrieves the _collectionDateTimeMap time allocated for the collection request. If the collection request
    /// isn't in _collectionDateTimeMap, the function adds it and returns false. 
    /// </summary>
    /// <param name="clientAppId">The Client Application ID of the UA instance requesting the collection.</param>
    /// <param name="datatypeId">The datatype ID of the collector to use for collection.</param>
    /// <param name="itemId">The item ID to use for collection.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>Returns true if the collection request is too frequent, otherwise false.</returns>
    private async Task<bool> IsCollectionTooFrequentAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        var currentTime = DateTimeOffset.UtcNow;
        var arguments = new CollectionRequestArguments(clientAppId, datatypeId, itemId);
        // Check for the arguments in the dictionary. 
        if (_collectionDateTimeMap.TryGetValue(arguments, out var prevTime))
        {
            var shortestCollectionInterval = await GetShortestCollectionIntervalAsync(datatypeId, ct);

            var actualCollectionInterval = currentTime.Subtract(prevTime);

            // A request exactly one shortest interval after the last one is allowed, since only a
            // strictly smaller interval is refused.
            if (actualCollectionInterval < shortestCollectionInterval)
            {
                var reason = $"Collection is Too Frequent. ShortestInterval Allowed: {shortestCollectionInterval}. Attempted Interval: {actualCollectionInterval}";
                _log.Error(reason).Debug($"{reason} {clientAppId} {datatypeId} {itemId}");

                return true; // The collection request is too frequent.
            }
        }

        // The collection request wasn't in the list or the time wasn't exceeded.
        _collectionDateTimeMap[arguments] = currentTime;
        return false; // The collection request could be added.
    }

    private async Task LoadDatatypeStatesAsync(CancellationToken cancellationToken)
    {
        ValidateDataManagerDependency();

        const string method = nameof(LoadDatatypeStatesAsync);
        // Plugins must be registered before states can be loaded, because the loop walks the
        // registered metadata.
        if (AvailableDatatypeMetadata == null || !AvailableDatatypeMetadata.Any())
        {
            throw new PluginNotReadyException("The collectors have not been initialized yet");
        }

        var restrictedDatatypes = _datatypeCollectionRestrictions.GetRestrictedDatatypes();

        foreach (var metadata in AvailableDatatypeMetadata)
        {
            try
            {
                var storedState = await _instrumentationDm.LoadDatatypeStateAsync(metadata.DatatypeId, cancellationToken);
                // A missing (the data manager reports Idle) or unrecognised stored state falls back
                // to the metadata default, which is also saved so later loads find it.
                if (!EnumValidator.IsValid(storedState) || storedState == DatatypeState.Idle)
                {
                    await _instrumentationDm.SaveIfNotFoundDatatypeStateAsync(metadata.DatatypeId, metadata.Name, metadata.Version, metadata.DefaultState, cancellationToken);
                    storedState = metadata.DefaultState;
                }

                try
                {
                    await _scheduler.SetDatatypeStateAsync(metadata.DatatypeId, storedState, cancellationToken);
                }
                catch (Exception e)
                {
                    _log
                        .Error("Failed to store an initial datatype state")
                        .Debug(metadata.DatatypeId, e);
                    // If the scheduler refused the state, this datatype gets no event, no plugin
                    // notification and no default request.
                    continue;
                }

                var currentState = _scheduler.GetDatatypeState(metadata.DatatypeId);
                _log.Trace(metadata.DatatypeId, $"{method}: added with state {currentState}!");

                // Restricted datatypes keep their scheduler state but their plugin is never
                // notified and no on-start request is submitted.
                if (restrictedDatatypes.Contains(metadata.DatatypeId))
                {
                    _log.Verbose(metadata.DatatypeId, "Throttled or blocked - a default request will not be submitted");
                    continue;
                }

                if (DatatypeStateChanged != null)
                {
                    await DatatypeStateChanged.SafeInvokeAsync(this, new DatatypeStateChangedEventArgs(
                        metadata.DatatypeId, DatatypeState.Disabled, currentState));
                }

                // The previous state is passed as Disabled so a loaded Idle or Suppressed state
                // goes to OnDeactivateAsync rather than StopCollectionAsync; only a transition
                // away from Active stops collection.
                await NotifyPluginOfStateChangeAsync(metadata, currentState, DatatypeState.Disabled, cancellationToken);

                // On-start requests should be submitted once.
                if (metadata.Trigger != CollectionTrigger.Startup)
                {
                    continue;
                }

                // The default request uses ItemId.All, the datatype's default interval and no
                // expiry, and is submitted only for datatypes whose trigger is Start and whose
                // state is Active.
                if (currentState == DatatypeState.Active)
                {
                    // Submit a background collection request
                    var defaultRequest = new CollectionRequestData(_defaultAppId, metadata.DatatypeId, ItemId.All,
                        metadata.DefaultCollectionInterval, Timeout.InfiniteTimeSpan);
                    await _scheduler
                        .SubmitAsync(new CollectionRequest(this, defaultRequest), cancellationToken);
                    _defaultsSubmitted[metadata.DatatypeId] = true;
                }
            }
            catch (Exception ex)
            {
                const string msg = "Failed to load the datatype state.";
                _log.Error(metadata.DatatypeId, msg).Debug(metadata.DatatypeId, ex, msg);
            }
        }
    }

    /// <summary>
    /// Apply any configuration profiles for how datatypes should be setup.
    /// You can have only one "default" configuration profile that applies to everyone,
    /// and you can have specific application configuration profiles that will overload the
    /// default values.
    /// </summary>
    private async Task ApplyConfigurationProfiles(CancellationToken ct)
    {
        try
        {
            // The lock together with the _profilesApplied flag makes profiles apply at most once
            // even with concurrent callers; the flag is set only after the whole loop, so a
            // failure while gathering profile information leaves it unset and a later call
            // retries.
            using (await _profilesSync.SpinAsync(TimeSpan.FromMinutes(5d), ct))
            {
                if (_profilesApplied)
                {
                    return;
                }

                var datatypeToStateCollection = await GatherDefaultProfileInformationAsync(ct).ConfigureAwait(false);
                // Application profiles are gathered into the same dictionary after the defaults,
                // keyed by datatype, so an application entry overrides the default entry for that
                // datatype.
                await ApplyConfigurationProfiles(datatypeToStateCollection, ct).ConfigureAwait(false);

                foreach (var (datatypeId, (state, clientAppId, metadata)) in datatypeToStateCollection)
                {
                    var prefix = $"{(IsDefaultClientAppId(clientAppId) ? "Default" : clientAppId.ToString())} Configuration Profile:";
                    var datatypeName = metadata?.Name ?? datatypeId.ToString();
                    try
                    {
                        // A restricted datatype is skipped with a warning, whichever profile names
                        // it.
                        if (_datatypeCollectionRestrictions.IsRestricted(datatypeId))
                        {
                            _log.Warning($"{prefix} the {datatypeName} datatype is restricted and cannot be set to {state}");
                            continue;
                        }

                        // Entries still tagged with the default app id came from the default
                        // profile and are set as Public; the others go through the per-application
                        // path.
                        if (IsDefaultClientAppId(clientAppId))
                        {
                            // This is the default configuration profile.
                            await SetDatatypeStateInternalAsync(datatypeId, state, UserRole.User, ct)
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            await InitializeDatatypeCollectionAsync(datatypeId, state, clientAppId, metadata, ct)
                                .ConfigureAwait(false);
                        }

                        _log.Info($"{prefix} the {datatypeName} datatype was set to {state}");
                    }
                    catch (Exception e)
                    {
                        // A failure on one datatype is logged and the remaining entries are still
                        // applied.
                        _log.Error(e, $"{prefix} setting the {datatypeName} datatype state to {state}");
                    }
                }

                _profilesApplied = true;
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "Applying Configuration Profiles");
        }
    }

    private bool IsDefaultClientAppId(ClientAppId appId)
    {
        return appId == _defaultAppId;
    }

    private async Task<Dictionary<DatatypeId, StateAndInfo>> GatherDefaultProfileInformationAsync(CancellationToken ct)
    {
        try
        {
            var datatypeToStateCollection = new Dictionary<DatatypeId, StateAndInfo>();
            var defaultProfile = new DefaultConfigurationProfile(_log);
            // Each callback overwrites by datatype id, so a datatype listed twice keeps its last
            // state.
            Func<IDatatypeMetadata, DatatypeState, CancellationToken, Task> collectState = (metadata, state, _) =>
            {
                datatypeToStateCollection[metadata.DatatypeId] =
                    new StateAndInfo(state, _defaultAppId, (ICollectionDatatypeMetadata)metadata);
                return Task.CompletedTask;
            };

            await defaultProfile.EnumerateDatatypesStateAsync(AvailableDatatypeMetadata, "Instrumentation", collectState,
                _tokenSource.Token).ConfigureAwait(false);
            return datatypeToStateCollection;
        }
        catch (Exception e)
        {
            _log.Error(e, "Gathering information from the {DefaultConfigurationProfile.Text}");
            // On failure an empty map is returned, so only application profiles, if any, are
            // applied.
            return new Dictionary<DatatypeId, StateAndInfo>();
        }
    }

    #endregion Handle changes to the datatype enabled states

    #region Datatype Initialization

    private async Task OnInstrumentationDataManagerInitializedAsync()
    {
        // The retention duration is read before any plugin is started.
        _retentionDuration = await _instrumentationDm.GetRetentionDurationAsync();

        // Start the plugins
        InitializePluginState(StartPlugins());
        // Restrictions must exist before the scheduler is initialised, because loading states
        // reads the restricted set.
        await InitializeDatatypeCollectionRestrictionsAsync().ConfigureAwait(false);
        await InitializeSchedulerAsync().ConfigureAwait(false);

        if (_notificationSupport.InitializationConditionsMet())
        {
            _notificationSupport.SignalInitialization();
        }

        // The scheduler is started even when initialisation is not signalled here.
        if (!_scheduler.IsStarted())
        {
            await StartSchedulerAsync().ConfigureAwait(false);
        }

        // Early events should be handled after scheduler is started (which will set its own state).
        if (_earlyDatatypeValueChangedEvents.IsValueCreated)
        {
            HandleEarlyEvents();
        }
    }

    private void InitializePluginState(List<ICollector> plugins)
    {
        RegisterPluginsAndMetadata(plugins);

        // Handlers attach only after registration so events can be matched to known metadata.
        StartedPlugins.ForEach(p =>
            p.DatatypeValueChanged += OnDatatypeValueChanged
        );
    }

    private List<ICollector> StartPlugins()
    {
        AgentPluginSourceHelper collectorsOnly =
            new(_log, @"Torritix.TechHub.Plugins.*Collector.dll");
        // To accommodate situations where we don't have a .NET device profile (DP) folder within our bin directory, where the collectors are expected to be,
        // we include ways to include another directory filled with collector plugins for us to start.
        AgentPluginSourceHelper externalCollectors = new(_log, @"Torritix.TechHub.Plugins.*Plugin.dll");
        
        // Load the collector plugins
        var loadedPlugins = ((IPluginManagerExposer)AgentInstance.Current).PluginManager
            .LoadPluginsFromSources<IAgentPlugin>(collectorsOnly, externalCollectors);

        // Log the loaded plugins
        foreach (var plugin in loadedPlugins.Cast<IAgentPlugin>())
        {
            _log.Verbose("Loaded plugin: " + plugin.GetAgentPluginInfo().PluginName);
        }

        // Initialize the plugins
        var startedPlugins = ((IPluginManagerExposer)AgentInstance.Current).PluginManager.StartPlugins(loadedPlugins);
        // Log the started plugins
        foreach (var plugin in startedPlugins.Cast<IAgentPlugin>())
        {
            _log.Verbose("Started plugin: " + plugin.GetAgentPluginInfo().PluginName);
        }

        _log.Info($"StartPlugins: Started {startedPlugins.Count} plugins from {loadedPlugins.Count} loaded plugins.");

        // Convert to ICollector
        return GetCollectors(startedPlugins);
    }

    private async Task InitializeDatatypeCollectionRestrictionsAsync()
    {
        using var _ = DebugEx.TraceEntryAndExit();
        _datatypeCollectionRestrictions = await DatatypeCollectionRestrictions.CreateAsync(_cps, _instrumentationDm, _log, _tokenSource.Token).ConfigureAwait(false);
    }

    private async Task InitializeSchedulerAsync()
    {
        await LoadDatatypeStatesAsync(_tokenSource.Token).ConfigureAwait(false);

        // When every request for a datatype has expired it drops to Idle with Admin rights.
        _scheduler.AllDatatypeRequestsExpired += async (d) =>
        {
            await SetDatatypeStateInternalAsync(d, DatatypeState.Idle, UserRole.Admin, _tokenSource.Token);
        };
        _schedulerInitialized = true;
    }

    private async Task StartSchedulerAsync()
    {
        // Profiles are applied and saved requests loaded before the scheduler starts, so the first
        // run already sees them.
        await ApplyConfigurationProfiles(_tokenSource.Token).ConfigureAwait(false);
        await LoadCollectionRequestsAsync(_tokenSource.Token).ConfigureAwait(false);

        _log.Info("Starting scheduler...");
        _scheduler.Start();
    }

    private void HandleEarlyEvents()
    {
        // The queue is drained under its own lock, so no new early event is added while the replay
        // is running.
        lock (_earlyDatatypeValueChangedEvents)
        {
            foreach (var (sender, eventArgs) in _earlyDatatypeValueChangedEvents.Value)
            {
                OnDatatypeValueChanged(sender, eventArgs);
            }

            _earlyDatatypeValueChangedEvents.Value.Clear();
        }
    }

    private void OnBaseInitializationStateChanged(object sender, InitializationStateEventArgs e)
    {
        OnBaseInitialized(e.CurrentState);
    }

    #endregion Datatype Initialization
}
