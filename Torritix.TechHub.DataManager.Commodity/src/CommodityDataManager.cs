/*
 * Exposes Commodity data management as a published plugin built on BaseDataManager, and reports
 * its own readiness only after the base has initialized. The constructor sets up a notification
 * helper whose single condition is the base-initialized flag. It also starts a background task
 * that either catches the base's Initialized event or finds the base already initialized. Either
 * path runs OnBaseInitialized, which registers the known client applications with the base and
 * then signals readiness to subscribers of InitializationStateNotification. Stopping the plugin
 * cancels and releases the shared cancellation token source.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Commodity;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.DataManager;

[DtpPlugin("{a9071903-ac2d-4051-9a8f-9e213a3dce96}", "Commodity Data Manager Plugin", "Provides access to Commodity data")]
[DtpPublisher]
[PluginRequires(Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}", Version = "3.1.3.8174", AllowDynamicResolving = false)]
[PublishedInterface(typeof(IDataManager))]
public sealed class CommodityDataManager : BaseDataManager, IDataManager
{
    private const string Name = "Commodity Data Manager Plugin";
    private const string LogId = "CdtDataManager";
    private const string Description = "Provides access to Commodity data";

    private bool _baseInitialized;
    private readonly InitializationNotificationSupport _notificationSupport;

    protected override string SubAgentKey => @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\DTP.Commodity.SubAgent";

    /// <summary>
    /// The shared known applications plus one extra client entry, registered with the base during
    /// OnBaseInitialized.
    /// </summary>
    private readonly List<ClientApplication> _knownApplications = ApplicationContracts.KnownApplications.Append(new ClientApplication(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"),
                                                                                                                  "SampleSubAgent")).ToList();

    public CommodityDataManager(IAgent agent) : base(LogId, SupportFlags.TableCleanup, "Commodity")
    {
        // Readiness is reported only once this lambda sees _baseInitialized as true, so
        // OnBaseInitialized sets the flag before it checks InitializationConditionsMet.
        _notificationSupport = new InitializationNotificationSupport(this, _log, [new InitializationNotificationCondition("BaseDataManager initialized", () => _baseInitialized)]);
        // Forwards the helper's state changes through this class's own event, so callers subscribe
        // to a single source.
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        // Subscribing first and then reading the current state means the base's transition is
        // caught whether it happens later or has already happened.
        Task.Run(async () =>
        {
            base.InitializationStateNotification += (_, e) => OnBaseInitialized(e.CurrentState);

            var state = await base.GetCurrentInitializationStateAsync();

            if (state == InitializationState.Initialized)
            {
                OnBaseInitialized(InitializationState.Initialized);
            }
        });
    }

    public AgentPluginInfo GetAgentPluginInfo() =>
        new()
        {
            PluginName = Name,
            PluginGuid = Common.PluginInformation.Commodity.DataManager.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };

    public void OnStartPlugin()
    {
        _log.Trace(@"OnStartPlugin: Starting...");
        // Disposing at the end of the scope writes the Started trace after everything above it.
        using var disposable = new Disposable(() => _log.Trace(@"OnStartPlugin: Started"), _log);
    }

    public void OnStopPlugin()
    {
        _log.Trace(@"OnStopPlugin: Stopping...");
        using var disposable = new Disposable(() => _log.Trace(@"OnStopPlugin: Stopped"), _log);

        // Cancelling ends a pending wait in OnBaseInitialized, which uses the token from this same
        // source.
        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;
    }

    private void OnBaseInitialized(InitializationState state)
    {
        if (state != InitializationState.Initialized)
        {
            return;
        }

        // Past the guard above, state is always Initialized, so this sets the flag to true.
        _baseInitialized = state == InitializationState.Initialized;

        try
        {
            // Blocks the background thread until registration ends. A cancellation throws here and
            // lands in the catch below, so readiness is not signalled.
            AddKnownAppsAsync(_knownApplications, _tokenSource.Token).Wait(_tokenSource.Token);

            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception ex)
        {
            _log.Error($"An exception occurred while initializing {nameof(CommodityDataManager)}")
                .Debug(ex);
        }
    }

    #region IInitializationNotificationSupport

    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>
        await _notificationSupport.GetCurrentInitializationStateAsync();

    #endregion

    #region IDataManagement

    /// <summary>
    /// There is nothing to clean up, so this only traces entry and exit.
    /// </summary>
    protected override async Task PeriodicCleanupAsync(CancellationToken ct)
    {
        using var _ = DebugEx.TraceEntryAndExit();
        await Task.Yield();
    }

    /// <summary>
    /// Always reports a zero retention duration.
    /// </summary>
    public async ValueTask<TimeSpan> GetRetentionDurationAsync()
    {
        return await ValueTask.FromResult(TimeSpan.Zero);
    }

    #endregion
}
