/*
 * Routes Platinum transmission requests from clients (event logs, one-time pings, heartbeats and
 * text log uploads) to an IPlatinum instance, and observer, subscription and status calls to the
 * transmission manager plugin. Startup has two independent paths: a dependency helper reports when
 * the transmission manager and client request handler plugins are resolved, and the base class
 * raises its own initialization notification. Each path, on reaching Initialized, checks the same
 * three conditions (base initialized, both dependencies present), so whichever finishes last
 * signals initialization and switches the plugin condition to running. Every method that forwards
 * a request first awaits WaitForStartAsync, so no call reaches _platinum or TransmissionManager
 * before that signal. The plugin condition is read and written under a lock, and each change
 * raises PluginConditionChangeHandler through AsyncFireAndForget.
 */
using System.Collections;
using System.Collections.Frozen;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Transmission;
using IFrameworkPlugin = Torritix.Client.Framework.Common.IFrameworkPlugin;


namespace Torritix.RENLABEX.Platinum.ClientRequestHandler;

/// <summary>
/// This class defines a Plugin that can manage TechHub Transmission(TM) via Platinum.
/// </summary>
[DtpPlugin(Id, Name, Description)]
[PluginRequires(Id = "{f92f513c-78cd-46ca-88a3-8dca12e24ae0}",
                Version = "3.1.3.8174",
                AllowDynamicResolving = false)]
[PluginRequires(Id = "{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}",
                Version = "3.1.3.8174",
                AllowDynamicResolving = false)]
[PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}",
                Version = "3.1.3.8174",
                AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(ITransmissionManager), typeof(IClientRequestHandler), typeof(ISecureFileStorePlugin))]
[PublishedInterface(typeof(IPlatinumClientRequestHandler))]
public class PlatinumRequestHandler
    : BaseClientRequestHandler<IDataManager>, IAgentPlugin, IPlatinumClientRequestHandler,
      IFrameworkPluginConditionNotification

{
    private const string Name = "Platinum Transmission Client Request Handler Plugin";
    private const string Description = "Routes Platinum transmission requests from clients";
    /// <summary>
    /// Passed to the base constructor as the log identifier.
    /// </summary>
    private const string LogId = "PlatinumTxCRH";
    /// <summary>
    /// GetAgentPluginInfo parses this with new Guid(Id), so it must stay a valid GUID string; the
    /// braced form is accepted by Guid's parser.
    /// </summary>
    private const string Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}";
    /// <summary>
    /// Tracks the two dependency plugins; its GetPlugin calls back the ClientRequestHandler and
    /// TransmissionManager properties.
    /// </summary>
    private readonly PluginDependencyHelper _pluginHelper;
    private readonly InitializationNotificationSupport _notificationSupport;
    /// <summary>
    /// Set only by OnBaseInitialized and read by the first initialization condition in the
    /// constructor.
    /// </summary>
    private bool _baseInitialized;
    /// <summary>
    /// Null until the dependency callback sees Initialized, which is why request methods wait for
    /// start before using it.
    /// </summary>
    private IPlatinum _platinum;
    /// <inheritdoc />
    public virtual PluginCondition PluginCondition
    {
        get
        {
            // Taking the same lock as the setter means a reader never sees a value whose change
            // notification is still being set up.
            lock (_pluginConditionLock)
            {
                return _pluginCondition;
            }
        }

        set
        {
            lock (_pluginConditionLock)
            {
                // The trace and the event dispatch happen inside the lock, so two concurrent
                // changes are logged and dispatched in the order they were stored.
                _pluginCondition = value;
                _log?.Trace($"{nameof(PluginCondition)} changed to {value}");

                if (PluginConditionChangeHandler != null)
                {
                    // The handler is dispatched through AsyncFireAndForget with the token of
                    // _pluginConditionCancellation, so cancelling that source can stop pending
                    // notifications.
                    PluginConditionChangeHandler.AsyncFireAndForget(this, EventArgs.Empty, cancellationToken: _pluginConditionCancellation.Token);
                }
            }
        }
    }

    /// <inheritdoc/>
    public event EventHandler PluginConditionChangeHandler;
    /// <summary>
    /// Field initializers run before the constructor body, so this field, the token source and the
    /// lock object already exist when the constructor's first PluginCondition assignment runs the
    /// setter.
    /// </summary>
    private PluginCondition _pluginCondition = new PluginErrorCondition();
    private readonly CancellationTokenSource _pluginConditionCancellation = new CancellationTokenSource();
    private readonly object _pluginConditionLock = new object();

    /// <inheritdoc />
    /// <param name="agent"></param>
    public PlatinumRequestHandler(IAgent agent)
        : base(LogId)
    {
        // Starts the plugin in an error condition; it moves to running only once both
        // initialization paths have completed.
        PluginCondition = new PluginErrorCondition();
        // The three conditions are: the base class reported Initialized, TransmissionManager
        // resolves to non-null, and ClientRequestHandler resolves to non-null. Both completion
        // paths test all three, so initialization is signalled by whichever path completes last.
        _notificationSupport = new InitializationNotificationSupport(this,
                                                                     _log,
                                                                     new[]
                                                                     {
                                                                         new Func<bool>(() => _baseInitialized),
                                                                         () => TransmissionManager != null,
                                                                         () => ClientRequestHandler != null
                                                                     });
        // Watches the two dependency types and invokes the callback on their initialization state
        // changes.
        _pluginHelper = new PluginDependencyHelper(agent,
                                                   _log,
                                                   [
                                                       typeof(ITransmissionManager), typeof(IClientRequestHandler)
                                                   ],
                                                   (e) =>
                                                   {
                                                       // States other than Initialized are ignored, leaving
                                                       // the plugin in its current condition.
                                                       if (e.CurrentState != InitializationState.Initialized) return;

                                                       // _platinum is built before the condition check, so
                                                       // it exists before SignalInitialization releases
                                                       // callers blocked in WaitForStartAsync. A repeated
                                                       // Initialized notification builds a new instance.
                                                       _platinum = CreatePlatinum();
                                                       // If the base class has not finished yet, nothing is
                                                       // signalled here; OnBaseInitialized signals later
                                                       // when it sees the dependencies are present.
                                                       if (_notificationSupport.InitializationConditionsMet())
                                                       {
                                                           _notificationSupport.SignalInitialization();
                                                           PluginCondition = new PluginRunningCondition();
                                                       }
                                                   });

        // Subscribes the second initialization path; see OnBaseInitialized.
        base.InitializationStateNotification += OnBaseInitialized;
    }

    /// <inheritdoc/>
    public AgentPluginInfo GetAgentPluginInfo() =>
            new()
            {
                PluginName = Name,
                PluginGuid = new Guid(Id),
                PluginVersion = "3.1.3.8174",
                PluginDescription = Description,
                PluginApiVersion = "3.1.3.8174",
                PluginEnabled = true
            };

    /// <inheritdoc/>
    public void OnStartPlugin()
    {
    }

    /// <inheritdoc/>
    public void OnStopPlugin()
    {
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
                                                    string eventTag,
                                                    DataClassificationId dataClassificationId,
                                                    CancellationToken ct = default)
    {
        // Blocks until initialization is signalled or ct is cancelled; without it _platinum could
        // still be null.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.LogEventAsync(platinumConfiguration, eventTag, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
                                                    string eventTag,
                                                    bool eventState,
                                                    DataClassificationId dataClassificationId,
                                                    CancellationToken ct = default)
    {
        // Same wait-then-forward pattern as the other LogEventAsync overloads; only the type of
        // the event value differs.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.LogEventAsync(platinumConfiguration, eventTag, eventState, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
                                                    string eventTag,
                                                    double eventValue,
                                                    DataClassificationId dataClassificationId,
                                                    CancellationToken ct = default)
    {
        // Forwards a numeric event value after the start gate.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.LogEventAsync(platinumConfiguration, eventTag, eventValue, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
                                                    string eventTag,
                                                    string eventValue,
                                                    DataClassificationId dataClassificationId,
                                                    CancellationToken ct = default)
    {
        // Forwards a string event value after the start gate.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.LogEventAsync(platinumConfiguration, eventTag, eventValue, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration,
                                                    string eventTag,
                                                    IEnumerable<KeyValuePair<string, string>> eventValue,
                                                    DataClassificationId dataClassificationId,
                                                    CancellationToken ct = default)
    {
        // Forwards key/value pairs as the event value after the start gate.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.LogEventAsync(platinumConfiguration, eventTag, eventValue, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration,
                                                       DataClassificationId dataClassificationId,
                                                       CancellationToken ct = default)
    {
        // The ping goes through _platinum, so it also needs the start gate.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.OneTimePingAsync(platinumConfiguration, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration,
                                                     DataClassificationId dataClassificationId,
                                                     CancellationToken ct = default)
    {
        // Same gate as the ping; the heartbeat is delegated to _platinum unchanged.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.HeartbeatAsync(platinumConfiguration, dataClassificationId, ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration platinumConfiguration,
                                                             string logFilePath,
                                                             IEnumerable<KeyValuePair<string, string>> customMetadata,
                                                             DataClassificationId dataClassificationId,
                                                             CancellationToken ct = default)
    {
        // The file path and metadata are passed through without checks here; any validation
        // happens in _platinum.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await _platinum.UploadTextLogFileAsync(platinumConfiguration,
                                                      logFilePath,
                                                      customMetadata,
                                                      dataClassificationId,
                                                      ct)
                              .ConfigureAwait(false);
    }

    /// <inheritdoc/> 
    public async Task RegisterObserverAsync(ClientAppId clientAppId,
                                            IObserver<TransmissionStatus> observer,
                                            CancellationToken ct)
    {
        // An already-cancelled token throws at once, before waiting for start or logging.
        ct.ThrowIfCancellationRequested();
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

        // Traced after the start gate, so only calls that actually reach the transmission manager
        // are logged.
        _log.Trace($"{nameof(RegisterObserverAsync)} invoked by {clientAppId}.");

        // TransmissionManager is looked up through the dependency helper on every access rather
        // than cached.
        await TransmissionManager.RegisterObserverAsync(clientAppId, observer, ct)
                                 .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId,
                                                          TransmissionId transmissionId,
                                                          CancellationToken ct = default)
    {
        // Same fail-fast cancellation check as RegisterObserverAsync.
        ct.ThrowIfCancellationRequested();
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        // Logs both the client and the transmission being subscribed to.
        _log.Trace($"{nameof(SubscribeToTransmissionUpdatesAsync)} invoked by {clientAppId} for transmissionId {transmissionId}.");
        // Forwards to the transmission manager once the plugin has started.
        await TransmissionManager.SubscribeToTransmissionUpdatesAsync(clientAppId, transmissionId, ct)
                                 .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId,
                                                              TransmissionId transmissionId,
                                                              CancellationToken ct = default)
    {
        // Fail-fast cancellation check before waiting for start.
        ct.ThrowIfCancellationRequested();
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        _log.Trace($"{nameof(UnsubscribeFromTransmissionUpdatesAsync)} invoked by {clientAppId} for transmissionId {transmissionId}..");

        // Forwards the unsubscribe to the transmission manager.
        await TransmissionManager.UnsubscribeFromTransmissionUpdatesAsync(clientAppId, transmissionId, ct)
                                 .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default)
    {
        // Fail-fast cancellation check, matching the other observer methods.
        ct.ThrowIfCancellationRequested();
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        _log.Trace($"{nameof(UnregisterObserverAsync)} invoked by {clientAppId}.");

        // Removes the client's observer from the transmission manager.
        await TransmissionManager.UnregisterObserverAsync(clientAppId, ct)
                                 .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(
                    ClientAppId clientAppId,
                    CancellationToken ct = default)
    {
        // Unlike the observer methods there is no up-front cancellation check; cancellation is
        // handled only by the wait and the manager call.
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        return await TransmissionManager.GetCurrentTransmissionStatusAsync(clientAppId, ct)
                                        .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId,
                                                                              TransmissionId transmissionId,
                                                                              CancellationToken ct = default)
    {
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        // The query is answered by the transmission manager for the given client and transmission.
        return await TransmissionManager.QueryCurrentTransmissionStatusAsync(clientAppId, transmissionId, ct)
                                        .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task<string> GetApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
        // Name resolution comes from the base class helper; the start gate is still applied first.
        return await base.GetAppNameAsync(clientAppId, ct)
                         .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<PluginCondition> CurrentConditionAsync()
        => Task.FromResult(PluginCondition);

    /// <summary>
    /// Virtual so a subclass can supply another IPlatinum. It reads both dependency properties at
    /// call time, so it is only called from the dependency callback after Initialized.
    /// </summary>
    internal virtual IPlatinum CreatePlatinum() => new Platinum(TransmissionManager, ClientRequestHandler, _log);

    /// <summary>
    /// Resolved through the helper on each access; it can be null before the dependency is
    /// available, which the initialization conditions test.
    /// </summary>
    private IClientRequestHandler ClientRequestHandler
        => _pluginHelper.GetPlugin<IClientRequestHandler>();

    /// <summary>
    /// Also resolved per access; the request methods rely on the start gate for it to be non-null.
    /// </summary>
    private ITransmissionManager TransmissionManager
        => _pluginHelper.GetPlugin<ITransmissionManager>();

    private void OnBaseInitialized(object sender, InitializationStateEventArgs e)
    {
        // Only the Initialized state counts; other base states leave the flag unset.
        if (e.CurrentState != InitializationState.Initialized) return;

        // The flag is set before the check so the first initialization condition sees true during
        // this same call.
        _baseInitialized = true;
        // If the dependencies are not yet resolved, the dependency callback signals later instead;
        // _platinum is created only on that path.
        if (_notificationSupport.InitializationConditionsMet())
        {
            _notificationSupport.SignalInitialization();
            PluginCondition = new PluginRunningCondition();
        }
    }
}
