/*
 * Serves client requests for app registration, datatype streaming and secure file access by
 * passing them on to a data manager plugin and a secure file store plugin, both looked up through
 * a plugin helper. Each public request links the caller's token to a handler-wide cancellation
 * source and then waits until initialization has been signalled before it calls either plugin. The
 * plugin helper's callback signals initialization only once both plugin properties resolve
 * non-null, and the notification support re-raises its state changes on this class's own event.
 * Register and unregister run one at a time under a semaphore and raise protected events on
 * success. Subscriptions give the data manager a proxy observer and return a disposable that ends
 * the remote subscription and drops the local mapping.
 */
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using Torritix.TechHub.Sdk.Metadata;
using Newtonsoft.Json;
using StreamJsonRpc;

namespace Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;

/// <summary>
/// The base implementation of the <see cref="IClientRequestHandler"/> interface that will handle
/// client requests.
/// </summary>
/// <typeparam name="TDataManager"></typeparam>
[DependencyKnownTypes(typeof(ISecureFileStorePlugin))]
public abstract class BaseClientRequestHandler<TDataManager> : DebugExProperty, IAppRegistration, Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
    where TDataManager : class, Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.IRegistrationSupport, // Must support registration notifications
    Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.IStreamingSupport, // Must support datatype streaming
    IInitializationNotificationSupport // Must support initialization notification 
{
    #region Private Member Fields

    /// <summary>
    /// Created in the constructor from the given log id and handed to the notification support, the
    /// plugin helper and the observer map, so all of them log under the same id.
    /// </summary>
    protected IDtpLog _log;
    /// <summary>
    /// Captured once, when the instance is created, and passed to the plugin helper, which uses it
    /// to look up the required plugins.
    /// </summary>
    protected readonly IAgent _agent = AgentInstance.Current;

    /// <summary>
    /// Provides support for initialization notification.
    /// </summary>
    private readonly InitializationNotificationSupport _notificationSupport;

    /// <summary>
    /// Provides support for plugin dependencies.
    /// </summary>
    private readonly PluginDependencyHelper _pluginHelper;

    /// <summary>
    /// Provides a mapping between local observers and remote observers.
    /// </summary>
    private readonly ObserverToObserver<DatatypeStreamingArg> _localObservers;

    /// <summary>
    /// Single-slot semaphore, so only one register or unregister step runs at a time. It is taken
    /// only after the known-application list has been fetched, so that fetch is not serialized.
    /// </summary>
    private readonly SemaphoreSlim _registerUnregisterSem = new(1, 1);
    /// <summary>
    /// Cancelling this source cancels every request in flight, because each public method links its
    /// token to this one through LinkToken.
    /// </summary>
    protected CancellationTokenSource _tokenSource = new();

    #endregion

    #region Contructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseClientRequestHandler{TDataManager}"/> class.
    /// </summary>
    /// <param name="logId">The identifier to use for logging.</param>
    protected BaseClientRequestHandler(string logId)
    {
        // The log must exist first, because both helpers created below receive it.
        _log = DtpLog.Create(logId);

        // The helper's callback reads _notificationSupport, which is assigned on the next line,
        // and the notification conditions read the plugin properties, which go through
        // _pluginHelper, so these two assignments rely on each other being in place.
        _pluginHelper = CreatePluginHelper();
        _notificationSupport = CreateInitializationNotificationSupport();
        _localObservers = new(_log);

        // Ends the constructor; the local functions below run only when they are called above.
        return;

        InitializationNotificationSupport CreateInitializationNotificationSupport()
        {
            // Initialization counts as complete only when both conditions hold, that is, when the
            // plugin helper currently yields both a data manager and a secure file store plugin.
            InitializationNotificationSupport notificationSupport = new(this, _log, [
                // Conditions for signalling initialization completion
                new("DataManager", () => DataManager != null),
                new("SecureFileStorePlugin", () => SecureFileStorePlugin != null),
                ]);

            // Re-raises each internal state change on this class's public event with the same
            // sender and arguments, so subscribers of the handler see it.
            notificationSupport.InitializationStateNotification += (s, e) =>
            {
                _log.Debug($"Broadcast initialization: {e.CurrentState}");
                InitializationStateNotification.SafeInvoke(s,e);
            };

            return notificationSupport;
        }

        // The helper is given the two required plugin types. Its callback signals initialization
        // only when both conditions are met, so with only one plugin present, requests waiting in
        // WaitForStartAsync keep waiting.
        PluginDependencyHelper CreatePluginHelper() => new(_agent, _log, [
                // List of required plugins
                typeof(TDataManager), 
                typeof(ISecureFileStorePlugin)
            ],
            e =>
            {
                // Only trigger the initialization if the conditions are right.
                if (_notificationSupport.InitializationConditionsMet())
                {
                    _notificationSupport.SignalInitialization();
                }
            });
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// The returned source cancels when either the handler-wide source or the caller's token
    /// cancels. Callers dispose it with using when the request ends.
    /// </summary>
    protected CancellationTokenSource LinkToken(CancellationToken ct) => CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, ct);
    
    #endregion

    #region Properties and Methods

    #region IDataStreaming

    /// <summary>
    /// Every public request awaits this before touching a plugin, so a request that arrives early
    /// waits for the start signal or for ct to cancel.
    /// </summary>
    private async Task WaitForStartAsync(CancellationToken ct) => await _notificationSupport.WaitForStartAsync(ct);

    #endregion
    #endregion

    #region IAppRegistrationServer
    /// <summary>
    /// Raised after a registration is saved, with the id and name of the matching known
    /// application. It is skipped when there are no subscribers.
    /// </summary>
    protected event EventHandler<AppRegistrationStateEventArgs>? AppRegistered;
    protected event EventHandler<AppRegistrationStateEventArgs>? AppUnregistered;
    #endregion

    #region IAppRegistration Members

    /// <inheritdoc />
    public async ValueTask<string?> GetAppNameAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        await WaitForStartAsync(linkedTokenSource.Token);

        return await DataManager.GetClientApplicationNameAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <inheritdoc />
    public async Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        // Reassigning ct lets every later call, including the semaphore wait, also see
        // handler-wide cancellation.
        ct = linkedTokenSource.Token;

        await WaitForStartAsync(ct);

        try
        {
            var knownApplications = await DataManager.GetKnownApplicationsAsync(ct);
            _log.Trace($"Known applications: {JsonConvert.SerializeObject(knownApplications, Formatting.Indented)}");
            using var registrationGuard = await _registerUnregisterSem.DisposableWaitAsync(ct);

            // Finds the known application by Id. The check below throws only when the result has
            // both Id and Name null; any other result goes on to the save.
            var application = knownApplications.FirstOrDefault(x => x.Id == clientAppId);

            if ((application is { Id: null, Name: null }))
            {
                throw new DtpException($"Could not register unknown client app {clientAppId}");
            }

            // If the data manager reports false, the method returns false without raising
            // AppRegistered or logging success.
            var registrationResult = await DataManager.SaveClientRegistrationAsync(clientAppId, ct);
            if (!registrationResult)
                return false;

            if(AppRegistered != null)
            {
                await AppRegistered.SafeInvokeAsync(this, new AppRegistrationStateEventArgs(application.Id, application.Name));
            }

            _log.Info($"Registered client app {clientAppId}");
            return true;
        }
        catch (ClientAlreadyRegisteredException e)
        {
            _log
               .Info($"Client is already registered by {e.Message}");

            throw;
        }
        catch (Exception e)
        {
            const string message = "Failed to register client";
            _log
                .Error(message)
                .Debug(e, message);
            throw;
        }
    }
    /// <summary>
    /// Follows the same steps as RegisterAsync but removes the registration and raises
    /// AppUnregistered instead.
    /// </summary>
    public async Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        ct = linkedTokenSource.Token;

        await WaitForStartAsync(ct);

        // The null check runs after WaitForStartAsync, so a call with a null id still waits for
        // initialization before it fails.
        if (clientAppId == null)
            throw new ArgumentException("Invalid Client AppId", nameof(clientAppId));

        try
        {
            var knownApplications = await DataManager.GetKnownApplicationsAsync(ct);

            using var registrationGuard = await _registerUnregisterSem.DisposableWaitAsync(ct);

            var application = knownApplications.FirstOrDefault(x => x.Id == clientAppId);

            if ((application is { Id: null, Name: null }))
            {
                throw new DtpException($"Could not register unknown client app {clientAppId}");
            }

            var registrationResult = await DataManager.RemoveClientRegistrationAsync(clientAppId, ct);
            if (!registrationResult)
                return false;

            // The await statement below is the body of this if, despite the blank line between
            // them.
            if(AppUnregistered != null)
            
                await AppUnregistered.SafeInvokeAsync(this, new AppRegistrationStateEventArgs(application.Id, application.Name));

            _log.Info($"Unregistered client app {clientAppId}");
            return true;
        }
        catch (ClientNotRegisteredException e)
        {
            // An unregistered client is logged at Info, with details at Debug, and the exception
            // is rethrown.
            _log
                .Info("Client is not yet registered")
                .Debug(e);
            throw;
        }
        catch (Exception e)
        {
            const string message = "Failed to unregister client";
            _log
                .Error(message)
                .Debug(e, message);
            throw;
        }
    }
    #endregion

    #region IStreamingSupport Members

    /// <inheritdoc />
    public async Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);
        
        await WaitForStartAsync(linkedTokenSource.Token);

        // Registration is checked before the proxy is created, so a client that is not registered
        // gets ClientNotRegisteredException and nothing is added to _localObservers.
        await ValidateClientRegisteredAsync(clientAppId, ct);
        
        // The data manager sees only this proxy. The map entry stays keyed by the caller's
        // observer, which is what the disposal below removes.
        var proxyObserver = _localObservers.Create(observer);
        var remoteDisposable = await DataManager.SubscribeToDatatypeAsync(clientAppId, datatypeId, itemId, proxyObserver, linkedTokenSource.Token);
        // The finally block removes the local mapping even if disposing the remote subscription
        // throws. A null remote disposable is skipped.
        var disposable = new MarshalableDisposable(() =>
        {
            try
            {
                remoteDisposable?.Dispose();
            }
            finally
            {
                _localObservers.Remove(observer);
            }
        });

        return disposable;
    }
    #endregion

    #region IStreamingClient
    /// <summary>
    /// Throws ClientNotRegisteredException whenever the data manager reports the client as not
    /// registered.
    /// </summary>
    protected async Task ValidateClientRegisteredAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        if (!await DataManager.IsClientRegisteredAsync(clientAppId, ct))
        {
            throw new ClientNotRegisteredException("The client is not registered.");
        }
    }
    #endregion

    #region IInitializationNotificationSupport
    /// <inheritdoc />
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    /// <inheritdoc />
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() => await _notificationSupport.GetCurrentInitializationStateAsync();
    #endregion

    #region ISecureFileStoreClient

    public const string SecureFileStorePluginId = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}";

    /// <summary>
    /// Resolved through the plugin helper on every access, so it stays null until the helper holds
    /// the plugin.
    /// </summary>
    private ISecureFileStorePlugin? SecureFileStorePlugin => _pluginHelper.GetPlugin<ISecureFileStorePlugin>();
    
    /// <summary>
    /// Also resolved on each access. Public methods read it only after WaitForStartAsync, whose
    /// start signal depends on it being non-null.
    /// </summary>
    protected TDataManager? DataManager => _pluginHelper.GetPlugin<TDataManager>();

    /// <inheritdoc/>
    public async Task<(string, string)> RetrieveFileAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        ct = linkedTokenSource.Token;
            
        await WaitForStartAsync(ct);

        // The plugin takes the file id first and the app id second, the reverse of this method's
        // parameter order.
        return await SecureFileStorePlugin.RetrieveFileAsync(fileId, appId, ct);
    }

    /// <inheritdoc/>
    public async Task RemoveFileAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        ct = linkedTokenSource.Token;

        await WaitForStartAsync(ct);

        // Only the file id is forwarded; appId is not passed to the plugin.
        await SecureFileStorePlugin.RemoveFileAsync(fileId, ct);
    }

    /// <inheritdoc/>
    public async Task<bool> FileExistsAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct)
    {
        using var linkedTokenSource = LinkToken(ct);

        ct = linkedTokenSource.Token;

        await WaitForStartAsync(ct);

        // Like RemoveFileAsync, this checks existence by file id alone after initialization.
        return await SecureFileStorePlugin.FileExistsAsync(fileId, ct);
    }

    #endregion
}
