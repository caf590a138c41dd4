using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using StreamJsonRpc;

namespace Torritix.TechHub.Sdk.BaseClientSdk;

/// <summary>
/// An abstract client sdk class providing generic functionality to consuming clients.
/// </summary>
/// <typeparam name="TRequestHandler">The type of request handler</typeparam>
public abstract class BaseClientSdk<TRequestHandler> : IAgentPlugin, IBaseClientSdk<TRequestHandler>
    where TRequestHandler : IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
{
    /// <summary>
    /// Keyed by datatype and item, so a client holds at most one subscription per pair; a second
    /// subscribe to the same pair throws DuplicateSubscriptionException. ItemId.All shares this map
    /// and acts as a catch-all in GetSpecificOrAllItemsSubscriptionAsync.
    /// </summary>
    private readonly Dictionary<(DatatypeId datatypeId, ItemId itemId), Subscription> _subscriptions = new();

    protected readonly IAgent _agent;
    protected IDtpLog Log;
    protected DebugEx DebugEx { get; }
    protected ClientAppId ClientAppId;
    protected TRequestHandler RequestHandler;

    private readonly AgentPluginInfo _agentPluginInfo;
    /// <summary>
    /// Serializes setting the application identifier, so two concurrent initializations cannot both
    /// pass the "already set" check and set different ids.
    /// </summary>
    private readonly AsyncSpinLock _clientAppAccess;
    /// <summary>
    /// Set only after the app name lookup succeeds; EnsureReadinessAsync checks this flag rather
    /// than ClientAppId, so every data and file call is refused until registration of the id has
    /// fully completed.
    /// </summary>
    private bool _isClientAppIdSet;
    private string _clientAppName;

    /// <summary>
    /// Guards _subscriptions on the subscribe, cancel and lookup paths. The clears in
    /// RequestHandlerConditionChangeHandler, OnStopPlugin and UnregisterAsync run without it.
    /// </summary>
    private readonly AsyncSpinLock _subscriptionsAccess;
    private DtpStatus _lastDtpStatus;

    /// <summary>
    /// Default wait used by the obsolete SetAppIdAsync/RegisterAsync overloads and by
    /// EnsureReadinessAsync without a timeout. It applies both to waiting for the request handler
    /// and to taking the client app lock.
    /// </summary>
    protected TimeSpan WaitInterval { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Constructor common between all SDKs.
    /// </summary>
    /// <param name="agent">The agent instance to attach to</param>
    /// <param name="logId">The log identification key</param>
    public BaseClientSdk(IAgent agent, string logId)
    {
        // The agent is published to AgentInstance.Current before any validation, so the
        // parameterless-agent constructor of a later instance sees this agent even if this
        // constructor then throws.
        IAgent tmp = agent;

        AgentInstance.Current = tmp;
        _agent = tmp;
        if (string.IsNullOrEmpty(logId))
        {
            throw new ArgumentException("Empty log Id");
        }

        // The concrete subclass must carry a PluginAttribute with a parseable Version and a
        // non-empty Description; otherwise construction fails before logging or locks exist.
        var attribute = GetType().GetCustomAttributes(false)
                                 .FirstOrDefault(attr => attr is PluginAttribute) as PluginAttribute;
        PluginAttribute pluginAttribute = attribute ?? throw new DtpException("PluginAttribute is not applied to class");
        if (string.IsNullOrEmpty(pluginAttribute.Version) || !Version.TryParse(pluginAttribute.Version, out var ver) ||
            ver.Major < 0 || ver.Minor < 0 || ver.Build < 0 || ver.Revision < 0)
        {
            throw new DtpException("PluginAttribute applied must have parameter Version");
        }

        if (string.IsNullOrEmpty(pluginAttribute.Description))
        {
            throw new DtpException("PluginAttribute applied must have parameter Description");
        }

        // The log and locks are created only after validation, so an exception above leaves Log
        // null; OnStartPlugin and OnStopPlugin use Log?. for that reason.
        Log = DtpLog.Create(logId);
        DebugEx = new DebugEx(Log);
        _subscriptionsAccess = new AsyncSpinLock(Log);
        _clientAppAccess = new AsyncSpinLock(Log);
        // new Guid throws if pluginAttribute.Id is not a valid GUID string, which surfaces as a
        // constructor failure.
        _agentPluginInfo = new AgentPluginInfo()
        {
            PluginName = pluginAttribute.Name,
            PluginGuid = pluginAttribute.Id,
            PluginVersion = pluginAttribute.Version,
            PluginDescription = pluginAttribute.Description,
            PluginEnabled = true,
            PluginApiVersion = "1.0.0.0"
        };

        // The request handler is never passed in; it is only picked up here when the plugin
        // manager reports started plugins. Until then RequestHandler stays null and every wait
        // below spins on that.
        _agent.PluginManager.PluginsStarted += OnPluginsStarted;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logId">The log identification key</param>
    public BaseClientSdk(string logId) : this(AgentInstance.Current, logId) { }

    #region AppId / Client Registration

    /// <summary>
    /// Initializes the base SDK for use by the plugin client/consumer.
    /// </summary>
    /// <param name="appId">The application identifier it wants to identify itself with to Torritix Technologies Platform.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <exception cref="UnsupportedAppException">If DTP does not support using this base SDK.</exception>
    public async Task InitializeAsync(ClientAppId appId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(appId);
        await InitializeAsync(appId: appId, timeout: Timeout.InfiniteTimeSpan, ct: ct);
    }

    /// <summary>
    /// Sets the application identifier it wants to identify itself with to Torritix Technologies Platform.
    /// </summary>
    /// <param name="appId">The application identifier it wants to identify itself with to Torritix Technologies Platform.</param>
    /// <exception cref="UnsupportedAppException">If DTP does not support using this base SDK.</exception>
    [Obsolete("This method might be removed in the next release. Please use InitializeAsync.")]
    public Task SetAppIdAsync(ClientAppId appId)
    {
        ArgumentNullException.ThrowIfNull(appId);
        return InternalSetAppIdAsync(appId: appId, timeout: WaitInterval, cancellationToken: default);
    }

    /// <summary>
    /// Sets the application identifier it wants to identify itself with to Torritix Technologies Platform.
    /// </summary>
    /// <param name="appId">The application identifier it wants to identify itself with to Torritix Technologies Platform.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <exception cref="UnsupportedAppException">If DTP does not support using this base SDK.</exception>
    [Obsolete("This method might be removed in the next release. Please use InitializeAsync.")]
    public Task SetAppIdAsync(ClientAppId appId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(appId);
        return InternalSetAppIdAsync(appId: appId, timeout: WaitInterval, cancellationToken: ct);
    }

    /// <summary>
    /// Initializes the base SDK for use by the plugin client/consumer.
    /// This method must be called before subscribing to any events.
    /// </summary>
    /// <param name="appId">The application identifier it wants to identify itself with to Torritix Technologies Platform.</param>
    /// <param name="timeout">A <see cref="TimeSpan" /> representing the amount of time to wait for plugin initialization.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <exception cref="UnsupportedAppException">If DTP does not support using this base SDK.</exception>
    /// <exception cref="ClientAlreadyRegisteredException">If the client is already registered in the dtp.json</exception>
    public async Task InitializeAsync(
        ClientAppId appId,
        TimeSpan timeout,
        CancellationToken ct)
    {
        // Initialization proceeds in a fixed order: wait for the handler to report Successful, set
        // the app id, register, then raise Registered. The app name lookup and registration both
        // call into the handler, so they must not run before it has started.
        ArgumentNullException.ThrowIfNull(appId);

        // Before we set appId (which could take asynchronous calls to the request handler (client dependencies)) we need to wait for all plugins to finish starting
        await AsyncSpinWait.SpinWaitAsync(
            waitCheck: async () =>
            {
                try
                {
                    bool isPluginStarted = RequestHandler != null && await RequestHandler.GetCurrentInitializationStateAsync() == InitializationState.Initialized;
                    return isPluginStarted;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
                catch (Exception e)
                {
                    Log.Trace($"Unexpected failure while waiting for DTP: {e}");
                    return false;
                }
            },
            timeout: timeout,
            ct: ct);

        await InternalSetAppIdAsync(appId: appId, timeout: timeout, cancellationToken: ct);

        bool registered = true;
        try
        {
            registered = await InternalRegisterAsync(timeout, ct);
        }
        catch (ClientAlreadyRegisteredException)
        {
            // Client is already registered, just catch the exception and go ahead and proceed.
        }

        // Raised only after a successful or already-existing registration. A RegisterAsync result
        // of false does not raise it.
        if (registered && ClientRegistrationChange != null)
        {
            await ClientRegistrationChange.SafeInvoke<Task>(ClientRegistrationState.Registered);
        }
    }

    /// <summary>
    /// Sets the application identifier it wants to identify itself with to Torritix Technologies Platform.
    /// </summary>
    /// <param name="appId">The application identifier it wants to identify itself with to Torritix Technologies Platform.</param>
    /// <param name="timeout">A <see cref="TimeSpan" /> representing the amount of time to wait for plugin initialization.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="UnsupportedAppException">If DTP does not support using this base SDK.</exception>
    private async Task InternalSetAppIdAsync(
        ClientAppId appId,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        // The dependency wait happens before the lock so a slow handler connection does not hold
        // _clientAppAccess. The same timeout then bounds the lock acquisition.
        await WaitForDependenciesAsync(timeout, cancellationToken);
        using var _ = await _clientAppAccess.SpinAsync(timeout, cancellationToken);
        // The id is write-once: repeating the same id is a no-op, and a different id throws.
        if (ClientAppId != null)
        {
            if (ClientAppId == appId)
            {
                return;
            }

            throw new DtpException("The application identifier can only be set once.");
        }

        // All three fields are set only after GetAppNameAsync succeeds, so a rejected id leaves
        // the SDK uninitialized and a later retry is possible.
        try
        {
            string appName = await RequestHandler.GetAppNameAsync(appId, cancellationToken);
            _clientAppName = appName;
            ClientAppId = appId;
            _isClientAppIdSet = true;
        }
        catch (ArgumentException)
        {
            // Framework refused or doesn't support our client's appId
            var name = _agent.AgentConfig != null ? _agent.AgentConfig.ProductName : "(unnamed)";
            string msg = name + " is not supported as an SDK consumer.";

            Log.Error(msg);
            throw new UnsupportedAppException(msg);
        }
    }

    private void OnPluginsStarted(object sender, PluginsStartedEventArgs e)
    {
        // Only the first started plugin implementing TRequestHandler is taken. A later
        // PluginsStarted event that contains one replaces the current handler without unhooking
        // the old handler's events.
        TRequestHandler plugin =
            (TRequestHandler)e.ChangedPlugins.FirstOrDefault(o => o is TRequestHandler);

        if (plugin == null)
        {
            if (RequestHandler == null)
            {
                Log.Warning("Connection to DTP is not yet established.");
            }

            return;
        }

        RequestHandler = plugin;

        Log.Info("Successfully connected to DTP (Request Handler).");
        IFrameworkPluginConditionNotification conditionNotification = RequestHandler as IFrameworkPluginConditionNotification;

        // If the handler lacks condition notifications, neither event is hooked and
        // GetDtpStatusAsync always reports Unknown.
        if (conditionNotification == null)
        {
            Log.Warning("Client SDK cannot receive plugin condition notification");
            return;
        }

        conditionNotification.PluginConditionChangeHandler += RequestHandlerConditionChangeHandler;
        RequestHandler.InitializationStateNotification += RequestHandlerConditionChangeHandler;
        // Invoked once immediately so availability is computed and published for the state the
        // handler is already in, not only on the next change.
        RequestHandlerConditionChangeHandler(RequestHandler, EventArgs.Empty);
    }

    #endregion AppId / Client Registration

    // Extracts the id and parser from the specified TMessage type.
    protected (DatatypeId Id, MessageParser<T> parser) GetIdAndParser<T>()
        where T : class, IMessage<T>, IMetadataProvider<IDatatypeMetadata>, new ()
    {
        // A throwaway instance is created only to read its metadata id; the parser creates fresh
        // instances per message.
        DatatypeId id = new T().Metadata.DatatypeId;
        MessageParser<T> parser = new(() => new T());
        return (id, parser);
    }

    /// <summary>
    /// Gets the datatype Id and content parser defined by the specified datatype type.
    /// </summary>
    /// <param name="datatypeType">The datatype type.</param>
    /// <returns>The datatype id and content parser defined by the type.</returns>
    protected (DatatypeId Id, MessageParser parser) GetIdAndParser(Type datatypeType)
    {
        try
        {
            // Requires a public parameterless constructor and a type implementing both interfaces.
            // A failed cast yields null and a NullReferenceException, which is reported as
            // DtpException like any other failure here.
            var datatypeObject = Activator.CreateInstance(datatypeType);
            var id = (datatypeObject as IMetadataProvider<IDatatypeMetadata>).Metadata.DatatypeId;
            var parser = (datatypeObject as IMessage).Descriptor.Parser;

            return (id, parser);
        }
        catch (Exception exception)
        {
            var message = $"Cannot retrieve id and parser for {datatypeType}.";

            Log
               .Error(message)
               .Debug(exception.Message);

            throw new DtpException(message, exception);
        }
    }

    /// <summary>
    /// Creates a <see cref="Subscription" />.
    /// </summary>
    /// <param name="observer">The observer.</param>
    /// <param name="cancelSubscription">The delegate to call to cancel the subscription.</param>
    /// <returns>A new <see cref="Subscription" />.</returns>
    protected Subscription CreateSubscription(IObserver<DatatypeStreamingArg> observer, CancelSubscription cancelSubscription)
    {
        return new Subscription(observer, cancelSubscription);
    }

    /// <summary>
    /// Creates a <see cref="Subscription" />.
    /// </summary>
    /// <param name="cancelSubscription">The delegate to call to cancel the subscription.</param>
    /// <returns>A new <see cref="Subscription" />.</returns>
    protected Subscription CreateSubscription(CancelSubscription cancelSubscription)
    {
        return new Subscription(cancelSubscription);
    }

    /// <summary>
    /// Raised when the availability to Request Handler changes.
    /// </summary>
    public event EventHandler<DtpAvailabilityEventArgs> DtpAvailabilityChanged;

    /// <summary>
    /// Event handler that reacts to condition changes of the client request handler.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    protected virtual async void RequestHandlerConditionChangeHandler(object sender, EventArgs e)
    {
        // async void: exceptions cannot reach the event raiser, so everything is caught and logged
        // at Debug level.
        try
        {
            // Status is recomputed from the handler on every notification; the event args
            // themselves are ignored.
            _lastDtpStatus = await GetDtpStatusAsync();
            DtpAvailabilityEventArgs dtpAvailability = new (status: _lastDtpStatus);

            Log.Debug($"Received availability changed event with status: {_lastDtpStatus} from server side");

            if (DtpAvailabilityChanged != null)
            {
                await DtpAvailabilityChanged.SafeInvokeAsync(this, dtpAvailability, this.Log);
            }

            // Entries are dropped without calling CancelAsync or disposing the handler-side
            // subscriptions, since the handler is assumed gone.
            if (dtpAvailability.Status == DtpStatus.Unavailable)
            {
                // Clean up subscriptions since the client requested handler is no longer available.
                _subscriptions.Clear();
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex);
        }
    }

    /// <summary>
    /// Gets the status of DtpService.
    /// </summary>
    /// <returns>Returns the status is unknown if cannot get the result; Unavailable if error; Otherwise value based on initialization state.</returns>
    public async Task<DtpStatus> GetDtpStatusAsync()
    {
        TRequestHandler requestHandler = RequestHandler;
        // A local copy is type-tested, but the state query below reads the field again.
        if (requestHandler is not IFrameworkPluginConditionNotification conditionNotification)
        {
            return DtpStatus.Unknown;
        }

        try
        {
            InitializationState initializationState = await RequestHandler.GetCurrentInitializationStateAsync();
            PluginCondition condition = await conditionNotification.CurrentConditionAsync();
            // Available requires both a running condition and a Successful initialization. For
            // example, running with initialization still pending yields Unavailable. Any other
            // condition type yields Unknown.
            return condition switch
            {
                PluginErrorCondition => DtpStatus.Unavailable,
                PluginRunningCondition => initializationState == InitializationState.Initialized ? DtpStatus.Available : DtpStatus.Unavailable,
                _ => DtpStatus.Unknown,
            };
        }
        catch (InvalidOperationException e)
        {
            Log.Info($"{nameof(RequestHandler)} is currently unavailable: {e}");
            return DtpStatus.Unavailable;
        }
        catch (Exception e)
        {
            Log.Info($"An exception occurred: {e}");
            return DtpStatus.Unknown;
        }

    }

    #region IAgentPlugin methods

    /// <summary>
    /// This gets the agent plugin info
    /// </summary>
    /// <returns>Returns the agent plugin info</returns>
    public AgentPluginInfo GetAgentPluginInfo() => this._agentPluginInfo;

    /// <summary>
    /// Called by the framework to start the plugin
    /// </summary>
    public virtual void OnStartPlugin()
    {
        Log?.Trace("Started BaseClientSdk");
    }

    /// <summary>
    /// Called by the framework to stop the plugin
    /// </summary>
    public virtual void OnStopPlugin()
    {
        using Disposable d = new (() => Log?.Trace("Stopped BaseClientSdk"), Log);

        Log?.Trace("Stopping BaseClientSdk...");

        // Entries are dropped without cancellation. Handler events are unhooked afterwards, so a
        // late notification after this point is no longer delivered.
        _subscriptions.Clear();

        // Cleanup request handler subscription.
        if (RequestHandler == null)
        {
            return;
        }

        RequestHandler.InitializationStateNotification -= RequestHandlerConditionChangeHandler;
        if (RequestHandler is IFrameworkPluginConditionNotification conditionNotification)
        {
            conditionNotification.PluginConditionChangeHandler -= RequestHandlerConditionChangeHandler;

        }
    }

    private Task WaitForDependenciesAsync(CancellationToken cancellationToken)
    {
        return WaitForDependenciesAsync(this.WaitInterval, cancellationToken);
    }

    private async Task WaitForDependenciesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (RequestHandler != null)
        {
            // Avoid unnecessary overhead if dependency is available.
            return;
        }

        Log.Trace("Waiting to obtain connection to client request handler");
        TimeSpan timeoutTs = timeout;
        // SpinWait.SpinUntil blocks the calling thread synchronously for up to the timeout.
        // Cancellation is observed only through the throw inside the predicate. Once the handler
        // appears, its state must also be Successful, or the same unavailability exception is
        // thrown.
        if(!SpinWait.SpinUntil(
            () =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return RequestHandler != null;
            },
            timeoutTs)
           || await RequestHandler.GetCurrentInitializationStateAsync() != InitializationState.Initialized)
        {
            throw new UnavailablePluginDependencyException("Timing out while waiting to establish connection with DTP (Client Request Handler).");
        }
    }

    protected async Task EnsureReadinessAsync(CancellationToken cancellationToken)
    {
        // The app id must be set first; only after that is the handler connection checked.
        if (!_isClientAppIdSet)
        {
            throw new DtpException("The application identifier must be specified.");
        }

        await WaitForDependenciesAsync(cancellationToken);
    }

    protected async Task EnsureReadinessAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (!_isClientAppIdSet)
        {
            throw new DtpException("The application identifier must be specified.");
        }

        await WaitForDependenciesAsync(timeout, cancellationToken);
    }

    #endregion IAgentPlugin methods

    /// <summary>
    /// Registers the client application and sets it active.
    /// </summary>
    /// <param name="timeout">A <see cref="TimeSpan" /> representing the amount of time to wait for plugin initialization.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A value indicating success or failure.</returns>
    /// <exception cref="ClientAlreadyRegisteredException">If the client is already registered in the dtp.json</exception>
    private async Task<bool> InternalRegisterAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        await EnsureReadinessAsync(timeout, cancellationToken);

        try
        {
            // A false return is logged and passed back; only exceptions escape, with
            // ClientAlreadyRegisteredException rethrown so InitializeAsync can tolerate it.
            if (await RequestHandler.RegisterAsync(ClientAppId, cancellationToken))
            {
                return true;
            }

            Log.Warning("RegisterAsync failed registering " + _clientAppName + " with DTP");
            return false;
        }
        catch (ClientAlreadyRegisteredException e)
        {
            Log.Info("Client is already registered by " + e.Message);
            throw;
        }
        catch (Exception e)
        {
            Log.Debug(e, nameof(this.RegisterAsync));
            throw;
        }

    }

    /// <summary>
    /// Registers the client application and sets it active.
    /// </summary>
    /// <returns>A value indicating success or failure.</returns>
    [Obsolete("This method might be removed in the next release. Please use InitializeAsync.")]
    public Task<bool> RegisterAsync(CancellationToken cancellationToken)
    {
        return InternalRegisterAsync(this.WaitInterval, cancellationToken);
    }

    /// <summary>
    /// Unregisters the client application.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A value indicating success or failure.</returns>
    /// <exception cref="ClientNotRegisteredException">If the client is not registered in the dtp.json</exception>
    public async Task<bool> UnregisterAsync(CancellationToken cancellationToken)
    {
        await EnsureReadinessAsync(cancellationToken);

        try
        {
            // cleanup subscriptions
            await _subscriptions.ForEachAsync(
                async subscription => await subscription.Value
                                                         .CancelAsync()
                                          ,cancellationToken
                                          );
            _subscriptions.Clear();

            // Unregistered is raised only on a true result. ClientNotRegisteredException
            // propagates to the caller; every other exception becomes false.
            if (await RequestHandler.UnregisterAsync(ClientAppId, cancellationToken))
            {
                if (ClientRegistrationChange != null)
                {
                    await ClientRegistrationChange.SafeInvoke<Task>(ClientRegistrationState.Unregistered);
                }

                return true;
            }

            Log.Warning("UnregisterAsync failed un-registering " + _clientAppName + " with DTP");

            return false;
        }
        catch (ClientNotRegisteredException e)
        {
            Log.Info("Client is not yet registered")
                .Debug(e);
            throw;
        }
        catch (Exception e)
        {
            Log.Debug(e, nameof(this.UnregisterAsync));
            return false;
        }
    }

    /// <summary>
    /// Asynchronously subscribes to the specified datatype and item.
    /// </summary>
    /// <typeparam name="T">The datatype type.</typeparam>
    /// <typeparam name="TStamped">The set of stamped items inherited from <see cref="IStampedDatatypeItem" />.</typeparam>
    /// <typeparam name="TDatatype">The datatype item, inherited from <see cref="IDatatypeItem" />, associated with the specified <typeparamref name="TStamped" />.</typeparam>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="consumerCallback">The consumer callback containing the <see cref="StampedDatatypeItem" /> instances being received.</param>
    /// <param name="stampedItemCreation">The callback method that converts TDatatype passed from <see cref="IObserver{T}" />.OnNext to TStamped.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A type of <see cref="Subscription" />.</returns>
    protected async Task<Subscription> SubscribeAsync<T, TStamped, TDatatype>(
        ItemId itemId,
        SubscriptionCallback<T, TStamped> consumerCallback,
        CreateStampedDelegate<TStamped, TDatatype, T> stampedItemCreation,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IDatatypeMetadata>, new()
        where TStamped : StampedDatatypeItem<T>
        where TDatatype : IDatatypeItem
    {
        ArgumentNullException.ThrowIfNull(itemId);
        ArgumentNullException.ThrowIfNull(consumerCallback);

        await this.EnsureReadinessAsync(ct);

        var (datatypeId, parser) = GetIdAndParser<T>();

        Log.Trace($"Client {ClientAppId} requested subscribing to datatype {datatypeId} ({GetItemIdText(itemId)})");

        SubscriptionObserver<TStamped, TDatatype, T> observer = CreateObserver<TStamped, TDatatype, T>(datatypeId, itemId, consumerCallback, stampedItemCreation);
        // The observer's Subscription is assigned only after the subscribe call returns. OnNext
        // drops data that arrives before then, so early updates are lost rather than delivered
        // without a handle.
        observer.Subscription = await SubscribeToDatatypeAsync(datatypeId, itemId, observer, ct);
        return observer.Subscription;
    }

    /// <summary>
    /// Asynchronously subscribes to the specified datatype and item.
    /// </summary>
    /// <typeparam name="TStamped">The set of stamped items inherited from <see cref="StampedDatatypeItem" />.</typeparam>
    /// <typeparam name="TDatatype">The datatype item, inherited from <see cref="IDatatypeItem" />, associated with the specified <typeparamref name="TStamped" />.</typeparam>
    /// <param name="datatypeType">The type of datatype.</param>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="consumerCallback">The consumer callback containing the <see cref="StampedDatatypeItem" /> instances being received.</param>
    /// <param name="stampedItemCreation">The callback method that converts TDatatype passed from <see cref="IObserver{T}" />.OnNext to TStamped.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns><see cref="Subscription" />.</returns>
    protected async Task<Subscription> SubscribeAsync<TStamped, TDatatype>(
        Type datatypeType,
        ItemId itemId,
        SubscriptionCallback<TStamped> consumerCallback,
        CreateStampedDelegate<TStamped, TDatatype> stampedItemCreation,
        CancellationToken ct)
        where TStamped : StampedDatatypeItem
        where TDatatype : IDatatypeItem
    {
        ArgumentNullException.ThrowIfNull(itemId);
        ArgumentNullException.ThrowIfNull(consumerCallback);

        await this.EnsureReadinessAsync(ct);

        var (datatypeId, _) = GetIdAndParser(datatypeType);

        Log.Trace($"Client {ClientAppId} requested subscribing to datatype {datatypeId} ({GetItemIdText(itemId)})");

        SubscriptionObserver<TStamped, TDatatype> observer = CreateObserver<TStamped, TDatatype>(datatypeId, itemId, consumerCallback, stampedItemCreation);
        observer.Subscription = await SubscribeToDatatypeAsync(datatypeId, itemId, observer, ct);
        return observer.Subscription;
    }

    private SubscriptionObserver<TStamped, TDatatype, T> CreateObserver<TStamped, TDatatype, T>(
        DatatypeId datatypeId,
        ItemId itemId,
        SubscriptionCallback<T, TStamped> consumerCallback,
        CreateStampedDelegate<TStamped, TDatatype, T> createStampedDelegate)
        where TStamped : StampedDatatypeItem<T>
        where TDatatype : IDatatypeItem
        where T : class, IMessage<T>, IMetadataProvider<IDatatypeMetadata>, new()
    {
        return new (ClientAppId, consumerCallback, createStampedDelegate, Log);
    }

    private SubscriptionObserver<TStamped, TDatatype> CreateObserver<TStamped, TDatatype>(
        DatatypeId datatypeId,
        ItemId itemId,
        SubscriptionCallback<TStamped> consumerCallback,
        CreateStampedDelegate<TStamped, TDatatype> createStampedDelegate)
        where TStamped : StampedDatatypeItem
        where TDatatype : IDatatypeItem
    {
        return new(ClientAppId, consumerCallback, createStampedDelegate, Log);
    }

    protected static string GetItemIdText(ItemId itemId)
    {
        // For example, a specific item gives: item "<id>". ItemId.All gives: all items.
        return $"{(itemId.IsSpecific ? "item \"" + itemId + "\"" : "all items")}";
    }

    protected static string GetItemIdText(ItemId itemId, DateTimeOffset from, DateTimeOffset to)
    {
        return $"{GetItemIdText(itemId)} from {from} to {to}";
    }

    /// <summary>
    /// The cancellation token applies only to creating the subscription; a later cancel takes the
    /// lock without it.
    /// </summary>
    private CancelSubscription GenerateCancelMethod(DatatypeId datatypeId, ItemId itemId, IDisposable subscription, CancellationToken ct)
    {
        return new CancelSubscription(
            async () =>
            {
                using var _ = await LockSubscriptionAccessAsync(CancellationToken.None);
                // Cancelling twice, or after the map was cleared, throws rather than returning
                // false.
                if (!this._subscriptions.ContainsKey((datatypeId, itemId)))
                {
                    throw new DtpException(message: "No known subscription for datatype and itemId.");
                }

                // Remove subscription
                subscription.Dispose();
                if (!this._subscriptions.Remove((datatypeId, itemId)))
                {
                    throw new DtpException(message: "An error occurred removing the subscription.");
                }

                return true;
            });
    }

    private async Task<Subscription> SubscribeToDatatypeAsync(
        DatatypeId datatypeId,
        ItemId itemId,
        IObserver<DatatypeStreamingArg> observer,
        CancellationToken ct)
    {
        await this.EnsureReadinessAsync(ct);

        using IDisposable _ = await this.LockSubscriptionAccessAsync(ct);
        try
        {
            // The handler call runs while the subscriptions lock is held. A duplicate check fails
            // only after the remote subscription has been created, and that subscription is not
            // disposed on this path.
            IMarshalableDisposable subscription = await this.RequestHandler.SubscribeToDatatypeAsync(ClientAppId, datatypeId, itemId, observer, ct);
            var newSubscription = new Subscription(observer, GenerateCancelMethod(datatypeId, itemId, subscription, ct));
            if (!this._subscriptions.TryAdd((datatypeId, itemId), newSubscription))
            {
                throw new DuplicateSubscriptionException($"Subscription already exists for {datatypeId} ({GetItemIdText(itemId)})");
            }

            return newSubscription;
        }
        catch (RemoteMethodNotFoundException)
        {
            // Older framework versions use the subscribe method, but result
            // in update events delivered as notifications sent to the SDK.
            // Under such a framework version, we'll call subscribe, enroll
            // to the notification, and handle dispatching appropriately.
            return await SubscribeWithNotificationsAsync(datatypeId, itemId, observer, ct);
        }
    }

    private async Task<Subscription> SubscribeWithNotificationsAsync(
        DatatypeId datatypeId,
        ItemId itemId,
        IObserver<DatatypeStreamingArg> observer,
        CancellationToken ct)
    {
        Subscription activeSubscription = null;
        EventHandler<DatatypeStreamingArg> eventHandler = async (_, dsa) =>
        {
            if (dsa.DatatypeId != datatypeId)
            {// Single datatype subscription, skip if not the same.
                return;
            }

            // An ItemId.All entry takes precedence. The event is forwarded only if the matched
            // entry is this very subscription, so one shared event can fan out to several handlers
            // without duplicating delivery.
            if (await GetSpecificOrAllItemsSubscriptionAsync(dsa.DatatypeId, dsa.ItemId, ct) is not Subscription matchedSubscription ||
                activeSubscription != matchedSubscription)
            {
                // Skip the event if no subscription matches.
                return;
            }

            activeSubscription.Observer.OnNext(dsa);
        };

        IDataStreaming dataStreaming = RequestHandler;

        // The local event handler is removed before the map entry, and the remote unsubscribe
        // happens last; a failed removal therefore skips the remote unsubscribe.
        var cancelSubscription = new CancelSubscription(async () =>
        {
            using var _ = await LockSubscriptionAccessAsync(ct);
            if (!this._subscriptions.ContainsKey((datatypeId, itemId)))
            {
                throw new DtpException(message: "No known subscription for datatype and itemId.");
            }

            // Remove subscription
            dataStreaming.DatatypeStreamingEvent -= eventHandler;

            if (!this._subscriptions.Remove((datatypeId, itemId)))
            {
                throw new DtpException(message: "An error occurred removing the subscription.");
            }

            await dataStreaming.UnsubscribeFromDatatypeAsync(ClientAppId, datatypeId, itemId, ct);

            return true;
        });

        activeSubscription = new Subscription(observer, cancelSubscription);

        // The entry is reserved before the remote subscribe and removed again if that call fails,
        // so failed subscribes leave no stale key.
        if (!this._subscriptions.TryAdd((datatypeId, itemId), activeSubscription))
        {
            throw new DuplicateSubscriptionException($"Subscription already exists for {datatypeId} ({GetItemIdText(itemId)})");
        }

        try
        {
            await dataStreaming.SubscribeToDatatypeAsync(ClientAppId, datatypeId, itemId, ct);
            // The event handler is attached after the remote subscribe returns, so any update sent
            // in between is not seen.
            dataStreaming.DatatypeStreamingEvent += eventHandler;
        }
        catch
        {
            this._subscriptions.Remove((datatypeId, itemId));
            throw;
        }

        return activeSubscription;
    }

    private async Task<Subscription> GetSpecificOrAllItemsSubscriptionAsync(DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        using var _ = await LockSubscriptionAccessAsync(ct);
        // ItemId.All is checked first, so an all-items subscription receives events for every item
        // of the datatype.
        return this._subscriptions.TryGetValue((datatypeId, ItemId.All), out var subscription)
            || this._subscriptions.TryGetValue((datatypeId, itemId), out subscription)
                ? subscription
                : null;
    }

    private async Task<IDisposable> LockSubscriptionAccessAsync(CancellationToken ct)
    {
        try
        {
            // The timeout is fixed at 30 seconds and independent of WaitInterval. A timeout is
            // logged and rethrown to the caller.
            return await this._subscriptionsAccess.SpinAsync(
                timeout: TimeSpan.FromSeconds(30),
                cancellationToken: ct);
        }
        catch (AsyncSpinLockTimeoutException ex)
        {
            Log.Error($"{nameof(this.LockSubscriptionAccessAsync)} - {ex}").Debug(ex);
            throw;
        }
    }

    private delegate bool SubscriptionRelevancyPredicate(Subscription subscription);

    /// <summary>
    /// Delegate converting a received datatype item into a stamped item.
    /// </summary>
    /// <param name="item">The datatype item to convert.</param>
    /// <typeparam name="T">The datatype type.</typeparam>
    /// <typeparam name="TStamped">The type of datatype <typeparamref name="T" /> with the metadata appended.</typeparam>
    protected delegate TStamped CreateStampedDelegate<TStamped, TDatatype, T>(TDatatype item)
        where TStamped : StampedDatatypeItem<T>
        where TDatatype : IDatatypeItem
        where T : class, IMessage<T>, IMetadataProvider<IDatatypeMetadata>, new();

    /// <summary>
    /// Delegate converting a received datatype item into a stamped item.
    /// </summary>
    /// <param name="item">The datatype item to convert.</param>
    /// <typeparam name="TStamped">The type of the stamped item.</typeparam>
    protected delegate TStamped CreateStampedDelegate<TStamped, TDatatype>(TDatatype item)
        where TStamped : StampedDatatypeItem
        where TDatatype : IDatatypeItem;

    private sealed class SubscriptionObserver<TStamped, TDatatype>: IObserver<DatatypeStreamingArg> where TStamped : StampedDatatypeItem where TDatatype : IDatatypeItem
    {
        private readonly IDtpLog _log;
        private readonly ClientAppId _clientAppId;
        private readonly SubscriptionCallback<TStamped> _subscriptionCallback;
        private readonly CreateStampedDelegate<TStamped, TDatatype> _create;

        public Subscription Subscription { get; set; }

        public SubscriptionObserver(ClientAppId clientAppId, SubscriptionCallback<TStamped> subscriptionCallback, CreateStampedDelegate<TStamped, TDatatype> createStampedDelegate, IDtpLog log)
        {
            _clientAppId = clientAppId;
            _create = createStampedDelegate;
            _subscriptionCallback = subscriptionCallback;
            _log = log;
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(DatatypeStreamingArg value)
        {
            // Drops data that arrives before SubscribeAsync assigns the Subscription handle.
            if (this.Subscription == null)
            {
                return;
            }

            try
            {
                // Exceptions from the consumer callback or from item conversion are logged and
                // swallowed, so one bad update does not break the stream.
                _subscriptionCallback.Invoke(subscription: this.Subscription, data: GetStampedItems(value.Data));
            }
            catch (Exception ex)
            {
                _log.Warning(ex, $"Client: {_clientAppId} threw an exception while calling {nameof(OnNext)}");
            }
        }

        private IEnumerable<TStamped> GetStampedItems(IEnumerable<IDatatypeItem> data)
        {
            try
            {
                // Select is lazy, so this catch only sees errors from creating the query. Cast or
                // conversion failures happen when the consumer enumerates, and are caught in
                // OnNext only if enumeration happens inside the callback.
                return data.Select(item => _create((TDatatype)item));
            }
            catch (Exception ex)
            {
                _log.Warning(ex, $"Client: {_clientAppId} threw an exception while calling {nameof(OnNext)}");
                throw;
            }
        }
    }

    private sealed class SubscriptionObserver<TStamped, TDatatype, T>: IObserver<DatatypeStreamingArg> where TStamped : StampedDatatypeItem<T> where TDatatype : IDatatypeItem where T : class, IMessage<T>, IMetadataProvider<IDatatypeMetadata>, new()
    {
        private readonly IDtpLog _log;
        private readonly ClientAppId _clientAppId;
        private readonly SubscriptionCallback<T, TStamped> _subscriptionCallback;
        private readonly CreateStampedDelegate<TStamped, TDatatype, T> _create;

        public Subscription Subscription { get; set; }

        public SubscriptionObserver(ClientAppId clientAppId, SubscriptionCallback<T, TStamped> callback, CreateStampedDelegate<TStamped, TDatatype, T> createStampedDelegate, IDtpLog log)
        {
            _clientAppId = clientAppId;
            _create = createStampedDelegate;
            _subscriptionCallback = callback;
            _log = log;
        }

        public void OnCompleted()
        {
        }


        public void OnError(Exception error)
        {
        }

        public void OnNext(DatatypeStreamingArg value)
        {
            if (this.Subscription == null)
            {
                return;
            }

            try
            {
                _subscriptionCallback.Invoke(subscription: this.Subscription, data: GetStampedItems(value.Data));
            }
            catch (Exception ex)
            {
                _log.Warning(ex, $"Client: {_clientAppId} threw an exception while calling {nameof(OnNext)}");
            }
        }

        private IEnumerable<TStamped> GetStampedItems(IEnumerable<IDatatypeItem> data)
        {
            try
            {
                // The same lazy Select applies here; conversion errors surface during the
                // consumer's enumeration, not in this catch.
                return data.Select(item => _create((TDatatype)item));
            }
            catch (Exception ex)
            {
                _log.Warning(ex, $"Client: {_clientAppId} threw an exception while calling {nameof(OnNext)}");
                throw;
            }
        }
    }

    #region SecureFileStore

    /// <summary>
    /// Retrieves an exiting file in the store
    /// </summary>
    /// <param name="fileId">The identifier of the file being retrieved</param>
    /// <param name="ct">The cancellation token</param>
    /// <returns>The file name and its value.</returns>
    protected async Task<(string filename, string value)> RetrieveFileAsync(SecureFileId fileId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(fileId);
        // File store calls require a set app id and a ready handler, and they are scoped by
        // ClientAppId.
        await this.EnsureReadinessAsync(cancellationToken: ct);

        return await RequestHandler.RetrieveFileAsync(ClientAppId, fileId, ct);
    }

    /// <summary>
    /// Deletes an existing file in the store
    /// </summary>
    /// <param name="fileId">The identifier of the file being deleted</param>
    /// <param name="ct">The cancellation token</param>
    protected async Task RemoveFileAsync (SecureFileId fileId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(fileId);
        await this.EnsureReadinessAsync(cancellationToken: ct);

        await RequestHandler.RemoveFileAsync(ClientAppId, fileId, ct);
    }

    /// <summary>
    /// Checks whether a file exists in the store
    /// </summary>
    /// <param name="fileId">The file id</param>
    /// <param name="ct">The cancellation token</param>
    /// <returns>True if the file exists; otherwise false.</returns>
    protected async Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(fileId);
        await this.EnsureReadinessAsync(cancellationToken: ct);

        return await RequestHandler.FileExistsAsync(ClientAppId, fileId, ct);
    }

    #endregion SecureFileStore

    /// <summary>
    /// Delegate for client plugins/consumers to implement to listen for Dtp client registration/unregistration events.
    /// </summary>
    /// <param name="state">The state</param>
    protected delegate Task ClientRegistrationChangeCallback(ClientRegistrationState state);

    /// <summary>
    /// Event for the consumer/plugin to register for Client registration/unregistration events.
    /// </summary>
    protected event ClientRegistrationChangeCallback ClientRegistrationChange;

    /// <summary>
    /// The client registration state.
    /// </summary>
    protected enum ClientRegistrationState
    {
        /// <summary>
        /// Client is successfully registered.
        /// </summary>
        Registered = 1,
        /// <summary>
        /// Client is successfully unregistered.
        /// </summary>
        Unregistered = 2
    }
}
