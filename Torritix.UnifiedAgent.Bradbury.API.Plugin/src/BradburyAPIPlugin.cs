/*
 * Exposes update-client operations by forwarding each call to the static BradburyOperations class,
 * and relays that class's static proxy events to this plugin's own subscribers with the plugin as
 * sender. The constructor wires those proxy events and starts a background search for the platinum
 * client request handler. Each check of that handler either initializes the platinum client SDK
 * and opens a shared async gate when the handler is running, or closes the gate when it is in
 * error. Telemetry events run on background tasks that wait on that gate before logging the event
 * through the SDK, and OnStopPlugin unwires the proxy and SDK subscriptions.
 */
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DCF.UA.Bradbury.API.Plugin.Proxy;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.DCF.UA.Bradbury.API.Plugin
{
    [Publisher(Name = "Torritix", Website = "https://www.torritix.example/", Support = "Torritix support")]
    [Plugin(BradburyAPIPlugin.PLUGIN_ID, BradburyAPIPlugin.PLUGIN_NAME, Description = BradburyAPIPlugin.PLUGIN_DESCRIPTION)]
    [PluginRequires(Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}")] // ID for PlatinumClientRequestHandler1
    [PublishedInterface(typeof(IBradburyAPIs))]
    public class BradburyAPIPlugin : IBradburyAPIs
    {
        #region Plugin Interface inputs

        /// <summary>
        /// Holds the instance of framework logger. arguments type => (TypeName where we are using the logger instance)
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BradburyAPIPlugin));

        private const string PLUGIN_NAME = "BradburyAPIPlugin";
        /// <summary>
        /// Reported as both PluginVersion and PluginApiVersion in GetAgentPluginInfo.
        /// </summary>
        private const string PLUGIN_VERSION = "1.0.0";
        private const string PLUGIN_ID = "{CCF985CD-2AAA-4048-94D9-BA515206DD0F}";
        private const string PLUGIN_DESCRIPTION = "Bradbury Update Client APIs Plugin";
        private const string PUBLISHER_COMPANY = "Torritix";
        private const string PUBLISHER_WEBSITE = "https://www.torritix.example/";
        private const string PUBLISHER_SUPPORT = "Torritix support";
        /// <summary>
        /// Null until the request handler first reports a running condition; telemetry tasks only
        /// use it after the gate is set, and the gate is set only after this field is assigned.
        /// </summary>
        private IPlatinumClientSdk _platinumClientSdk;
        private readonly IAgent _agent;
        const string Bradbury_RENLABEX_APP_ID = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Set from the first handler context that supports condition notification; being non-null
        /// marks that the condition-change handler is already subscribed, so repeated checks don't
        /// subscribe it again.
        /// </summary>
        IPlatinumClientRequestHandler _platinumClientRequestHandler;
        /// <summary>
        /// Overwritten from source.Token by each telemetry task before it waits on the gate.
        /// </summary>
        private CancellationToken token;

        /// <summary>
        /// Custom accessors take _ProgressEventLock so adding or removing handlers cannot
        /// interleave with the raise in BradburyOperations_RaiseProgressChangedEvent, which takes
        /// the same lock.
        /// </summary>
        public event EventHandler<OperationProgressChangedEventArgs> RaiseProgressChangedEvent
        {
            add
            {
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEvent += value;
                }
            }
            remove
            {
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEvent -= value;
                }
            }
        }

        /// <summary>
        /// Backing delegate for RaiseProgressChangedEvent; only touched under _ProgressEventLock.
        /// </summary>
        private event EventHandler<OperationProgressChangedEventArgs> _RaiseProgressChangedEvent;

        /// <summary>
        /// Guarded by its own lock, separate from the progress event, so the two subscriber lists
        /// don't block each other.
        /// </summary>
        public event EventHandler<TelemetryEvent> TelemetryEvent
        {
            add
            {
                lock (_TelemetryEventLock)
                {
                    _TelemetryEvent += value;
                }
            }
            remove
            {
                lock (_TelemetryEventLock)
                {
                    _TelemetryEvent -= value;
                }
            }
        }

        private event EventHandler<TelemetryEvent> _TelemetryEvent;

        /// <summary>
        /// Plain field-like events, raised without a lock by the catalog and self-update relay
        /// handlers.
        /// </summary>
        public event EventHandler CatalogChangedEvent;
        public event EventHandler<SelfUpdateNotificationInfo> SelfUpdateNotification;
        #endregion Plugin Interface inputs

        #region private variables
        private readonly object _ProgressEventLock = new object();
        private readonly object _TelemetryEventLock = new object();
        /// <summary>
        /// Gate shared by the condition checks and telemetry tasks: it starts unset, is set after
        /// the SDK initializes under a running condition, and is reset on an error condition so new
        /// telemetry waits again.
        /// </summary>
        private readonly ManualResetEventAsync _WaitForRENLABEXInRunningCondition = new ManualResetEventAsync(false);
        private CancellationTokenSource source = new CancellationTokenSource();
        #endregion private variables

        #region Constructor
        /// <summary>
        /// Wiring order: handler-start listener, an immediate background check, then the four
        /// static proxy events, which OnStopPlugin removes in the same set.
        /// </summary>
        public BradburyAPIPlugin(IAgent agent)
        {
            _agent = agent;
            agent.PluginManager.PluginsStarted += (sender, args) =>
            {
                // Only rechecks when the set of newly started plugins includes a request handler;
                // other plugin starts are ignored.
                if (!args.ChangedPlugins.OfType<IPlatinumClientRequestHandler>().Any())
                    return;

                Task.Run(async () => await CheckPlatinumCRHCondition().ConfigureAwait(false)).ConfigureAwait(false);
            };

            // The first check runs in the background so construction doesn't wait on the plugin
            // lookup; the listener above covers a handler that starts later.
            Task.Run(async () => await CheckPlatinumCRHCondition().ConfigureAwait(false));
            agent.CreateLog(PLUGIN_NAME, GetType()).Info("BradburyAPIPlugin - Constructed");

            BradburyOperations.RaiseProgressChangedEventProxy += BradburyOperations_RaiseProgressChangedEvent;
            BradburyOperations.CatalogChangedEventProxy += BradburyOperations_CatalogChangedEventHandler;
            BradburyOperations.SelfUpdateNotificationEventProxy += BradburyOperation_SelfUpdateNotificationInfoEventHandler;
            BradburyOperations.TelemetryEventProxy += BradburyOperations_TelemetryEvents;
        }
        #endregion Constructor

        #region IBradburyAPIs Methods

        #region Eventing Methods
        /// <summary>
        /// Raises under the same lock used by add and remove, so subscribers run while that lock is
        /// held.
        /// </summary>
        private void BradburyOperations_RaiseProgressChangedEvent(object sender, OperationProgressChangedEventArgs e)
        {
            lock (_ProgressEventLock)
                _RaiseProgressChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Replaces the proxy's sender with this plugin before relaying.
        /// </summary>
        private void BradburyOperations_CatalogChangedEventHandler(object sender, EventArgs e)
        {
            CatalogChangedEvent?.Invoke(this, e);
        }
        private void BradburyOperation_SelfUpdateNotificationInfoEventHandler(object sender, SelfUpdateNotificationInfo e)
        {
            SelfUpdateNotification?.Invoke(this, e);
        }

        private void PlatinumCRHPluginConditionChangeHandler(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the condition-change notifier returns at once
            // while the check continues.
            CheckPlatinumCRHCondition(); //No need to wait as for pulgin condition change calll is not required to wait
            //this is independent of any task.
        }

        /// <summary>
        /// Called from construction, from handler start and from condition changes, so it may run
        /// several times and concurrently; the null checks on the handler and SDK fields make the
        /// subscriptions happen once per field assignment.
        /// </summary>
        private async Task CheckPlatinumCRHCondition()
        {
            _Logger.Info("Searching for the plugin IPlatinumClientRequestHandler");
            // AllowStarting lets the lookup start the handler; a null result fails the pattern
            // match below, so the check then does nothing beyond logging.
            var context = await _agent.PluginManager.FindPluginByTypeAsync<IPlatinumClientRequestHandler>(PluginResolution.AllowStarting).ConfigureAwait(false);
            _Logger.Info(context == null ? "Couldn't find the plugin IPlatinumClientRequestHandler" : "Plugin IPlatinumClientRequestHandler found successfully");

            if (context is IFrameworkPluginConditionNotification condNotifier)
            {
                if (_platinumClientRequestHandler == null)
                {
                    condNotifier.PluginConditionChangeHandler += PlatinumCRHPluginConditionChangeHandler;
                    _platinumClientRequestHandler = context;
                }

                // Only error and running conditions act on the gate; any other condition leaves it
                // as it was.
                PluginCondition condition = await condNotifier.CurrentConditionAsync().ConfigureAwait(false);

                if (condition is PluginErrorCondition)
                {
                    _Logger.Info("IPlatinumClientRequestHandler plugin in Error Condition");

                    _Logger.Info("Moving _WaitForRENLABEXInRunningCondition to Reset condition");
                    // Telemetry tasks already past the wait keep going; tasks that arrive after
                    // this wait until the next running check.
                    _WaitForRENLABEXInRunningCondition.Reset();
                }

                if (condition is PluginRunningCondition)
                {
                    _Logger.Info("IPlatinumClientRequestHandler plugin in Running Condition");
                    // The SDK is looked up once, with DoNotAllowStarting, so this lookup does not
                    // start the SDK plugin.
                    if (_platinumClientSdk == null)
                    {
                        _Logger.Info("Searching for RENLABEX SDK IPlatinumClientSdk");
                        var _cr = _agent.PluginManager.FindPluginByType(typeof(IPlatinumClientSdk), PluginResolution.DoNotAllowStarting) as IPlatinumClientSdk;
                        _Logger.Info(_cr == null ? "Couldn't find the plugin IPlatinumClientSdk" : "RENLABEX SDK IPlatinumClientSdk found successfully");

                        _platinumClientSdk = _cr;
                        // Status updates for transmissions subscribed in the telemetry task arrive
                        // at PlatinumClientSdk_TransmissionStatusUpdated.
                        _platinumClientSdk.TransmissionStatusUpdated += PlatinumClientSdk_TransmissionStatusUpdated;
                    }

                    // InitializeAsync runs on every running check;
                    // ClientAlreadyRegisteredException counts as success so a second running
                    // condition still reaches Set, while any other exception leaves this method
                    // before the gate opens.
                    try
                    {
                        _Logger.Info("Initializing PlatinumClientSDK");
                        // Registers with the fixed application id held in
                        // Bradbury_RENLABEX_APP_ID.
                        await _platinumClientSdk.InitializeAsync(new ClientAppId(new Guid(Bradbury_RENLABEX_APP_ID)));
                        _Logger.Info("PlatinumClientSDK initialized successfully");
                    }
                    catch (ClientAlreadyRegisteredException ex)
                    {
                        _Logger.Info("Client already initialized", ex);
                    }

                    _Logger.Info("Moving _WaitForRENLABEXInRunningCondition to Set condition");
                    _WaitForRENLABEXInRunningCondition.Set();
                }
            }
        }

        /// <summary>
        /// Returns to the proxy at once; the wait and the SDK calls happen on a separate task, so a
        /// slow or unset gate never blocks the code raising the event.
        /// </summary>
        private void BradburyOperations_TelemetryEvents(object sender, TelemetryEvent telemetryEvent)
        {
            Task.Run(async () =>
            {
                try
                {
                    _Logger.Info("Telemetry event: " + telemetryEvent?.EventTag + " forwarded from proxy to plugin");
                    token = source.Token;
                    _Logger.Info("Waiting for _WaitForRENLABEXInRunningCondition to be in Set status if not already in Set state");
                    // The event is logged only when the wait returns true; otherwise the task ends
                    // without sending anything.
                    if (await _WaitForRENLABEXInRunningCondition.EventAsync(token))
                    {
                        _Logger.Info("_WaitForRENLABEXInRunningCondition status is Set. Triggering the telemetry event");
                        // Each event is sent with the Public data classification and yields a
                        // transmission id used for the status read and subscription below.
                        TransmissionId transmissionId = await _platinumClientSdk.LogEventAsync(telemetryEvent.EventTag, telemetryEvent.EventInfo, TechHub.Common.DataClassificationId.Public);
                        _Logger.Info($"Transmission ID {transmissionId}");
                        // Reads the status once, then subscribes so later changes for this id are
                        // logged by PlatinumClientSdk_TransmissionStatusUpdated.
                        TransmissionStatus status = await _platinumClientSdk.GetTransmissionStatusAsync(transmissionId);
                        await _platinumClientSdk.SubscribeToTransmissionUpdatesAsync(transmissionId);
                        _Logger.Info($"Transmission Status {status.State}");
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // A cancelled wait is logged at Info level and the event is dropped.
                    _Logger.Info($"Error in TriggerRENLABEXPlatinumTelemetryEvent: {ex}");
                }
                catch (Exception ex)
                {
                    // Any other failure, including one from the SDK calls, is logged and swallowed
                    // so it never reaches the proxy or the raising code.
                    _Logger.Info($"Error in TriggerRENLABEXPlatinumTelemetryEvent: {ex}");
                }
            }).ConfigureAwait(false);
        }
        #endregion Eventing Methods

        #region IFrameworkPlugin Methods

        /// <summary>
        /// Optional - to be implemented or not
        /// Method to return Plugin information
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // PluginGuid is parsed from the PLUGIN_ID string, braces included, each time this is
            // called.
            return new AgentPluginInfo()
            {
                PluginName = PLUGIN_NAME,
                PluginGuid = new Guid(PLUGIN_ID),
                PluginVersion = PLUGIN_VERSION,
                PluginApiVersion = PLUGIN_VERSION,
                PluginDescription = PLUGIN_DESCRIPTION
            };
        }

        /// <summary>
        /// Method to indicate that the plugin has started
        /// Plugin can have their initializations here
        /// </summary>        
        public void OnStartPlugin() { }

        /// <summary>
        /// Logging only; it records id, state and transmitter of each updated transmission.
        /// </summary>
        private void PlatinumClientSdk_TransmissionStatusUpdated(object sender, TransmissionUpdatedEventArgs e)
        {
            _Logger.Info($"Transmission Status Updated.ID: {e.Status.Id}, Status: {e.Status.State}, Transmitter: {e.Status.Transmitter}");
        }

        /// <summary>
        /// Method to indicate that the plugin has stopped
        /// Plugin should clean up their resources (if any) here
        /// </summary>        
        public void OnStopPlugin()
        {
            // Un-wire all the subscribed events.
            BradburyOperations.RaiseProgressChangedEventProxy -= BradburyOperations_RaiseProgressChangedEvent;
            BradburyOperations.CatalogChangedEventProxy -= BradburyOperations_CatalogChangedEventHandler;
            BradburyOperations.SelfUpdateNotificationEventProxy -= BradburyOperation_SelfUpdateNotificationInfoEventHandler;
            BradburyOperations.TelemetryEventProxy -= BradburyOperations_TelemetryEvents;

            // The SDK field stays null when the handler never reached a running condition, in
            // which case there is no subscription to remove.
            if (_platinumClientSdk != null)
            {
                _platinumClientSdk.TransmissionStatusUpdated -= PlatinumClientSdk_TransmissionStatusUpdated;
            }

            // Disposed after all event wiring is removed so no new telemetry task reads the source
            // through the proxy afterwards.
            source.Dispose();
        }

        #endregion IFrameworkPlugin Methods

        #region Query Methods
        /// <summary>
        /// Direct pass-through; the task from BradburyOperations is returned without awaiting.
        /// </summary>
        public Task<CurrentProgressInfo> CheckServiceStateAsync()
        {
            return BradburyOperations.CheckServiceStateAsync();
        }

        public async Task GetApplicableUpdatesDataAsync(string clientRequestID, ApplicationInfo appinfo, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null)
        {
            // When the precheck returns false the method completes without calling the operation,
            // so the caller gets a finished task with no error from this layer.
            if (BradburyOperations.GetApplicableUpdatesDataAsyncPrecheck(clientRequestID, appinfo, proxyCredentials, catalogLocation, extendedParameters))
            {
                await BradburyOperations.GetApplicableUpdatesDataAsync(clientRequestID, appinfo, proxyCredentials, catalogLocation, extendedParameters);
            }
        }

        public async Task ApplyUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null)
        {
            // Same precheck-then-run pattern as the query above, with the update component list
            // passed to both calls.
            if (BradburyOperations.ApplyUpdatesAsyncPrecheck(clientRequestID, appinfo, updateComponents, proxyCredentials, catalogLocation, extendedParameters))
            {
                await BradburyOperations.ApplyUpdatesAsync(clientRequestID, appinfo, updateComponents, proxyCredentials, catalogLocation, extendedParameters);
            }
        }

        public async Task DownloadUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null)
        {
            // Download follows the same pattern: the operation runs only when its precheck returns
            // true.
            if (BradburyOperations.DownloadUpdatesAsyncPrecheck(clientRequestID, appinfo, updateComponents, proxyCredentials, catalogLocation, extendedParameters))
            {
                await BradburyOperations.DownloadUpdatesAsync(clientRequestID, appinfo, updateComponents, proxyCredentials, catalogLocation, extendedParameters);
            }
        }

        /// <summary>
        /// Maps the Async-named API onto BradburyOperations methods without that suffix; the
        /// remaining methods below are the same kind of pass-through.
        /// </summary>
        public Task<DateTime> GetLastCheckForUpdateAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return BradburyOperations.GetLastCheckForUpdate(clientRequestID, appinfo);
        }

        public Task<List<string>> GetInstalledComponentListAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return BradburyOperations.GetInstalledComponentList(clientRequestID, appinfo);
        }

        public Task CancelCurrentOperationAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return BradburyOperations.CancelCurrentOperation(clientRequestID, appinfo);
        }

        /// <summary>
        /// Self-update registration and removal both return the boolean produced by
        /// BradburyOperations unchanged.
        /// </summary>
        public Task<bool> RegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, SelfUpdateClient client)
        {
            return BradburyOperations.RegisterForSelfUpdate(clientRequestID, appinfo, client);
        }

        public Task<bool> UnRegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, string componentId)
        {
            return BradburyOperations.UnRegisterForSelfUpdate(clientRequestID, appinfo, componentId);
        }
        #endregion Query Methods
        #endregion IBradburyAPIs Methods
    }
}
