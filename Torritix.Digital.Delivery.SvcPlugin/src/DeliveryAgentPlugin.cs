/*
 * Hosts the delivery service inside the agent as a plugin. OnStartPlugin starts a background task
 * that builds the shared service container, starts the D3Service and subscribes to the download
 * manager's status events. OnStopPlugin stops the service and cancels the token that later calls
 * check. Between the two, callers of the unelevated interface send install, reinstall, pause,
 * resume, cancel, snooze and refresh commands, which are passed on to the D3Service or the
 * download manager, while status and initialization changes flow back out through this class's
 * events. Notification callbacks work out the user's action, log it under a lock, send telemetry
 * and may launch a protocol through cmd.exe on the active desktop.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.D3.Core;
using Torritix.D3.Core.Helpers;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.SvcPlugin.D3Svc;
using Torritix.Digital.Delivery.SvcPlugin.DownloadAndInstall;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using Torritix.Digital.Delivery.SvcPlugin.Notifications;
using Torritix.Digital.Delivery.SvcPlugin.TimerSystem;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Digital.Delivery.Core.D3MessageData;
using ITimer = Torritix.Digital.Delivery.SvcPlugin.Interfaces.ITimer;
using D3MessageData = Torritix.Digital.Delivery.Core.D3MessageData;

namespace Torritix.Digital.Delivery.SvcPlugin
{
    /// <summary>
    /// Main D3 Agent Plugin.
    /// </summary>
    /// <seealso cref="Torritix.Client.Framework.Interfaces.IAgentPlugin" />
    [Plugin("{09248060-B051-4CFA-9062-DB8CF3080118}",
        "Torritix.Digital.Delivery.SvcPlugin",
        PluginOrderGroupType.Unspecified,
        Version = "1.0")]
    [Descriptor(Description = "Torritix Digital Delivery Agent Plugin")]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact Torritix Digital Delivery Team.")]
    [PublishedInterface(typeof(INotificationResponse))]
    [PublishedUnelevatedInterface(typeof(IDeliveryAgentPlugin))]
    public sealed class DeliveryAgentPlugin :
        IAgentPlugin,
        INotificationResponse,
        IDeliveryAgentPlugin
    {
        /// <summary>
        /// used for startup/shutdown
        /// </summary>
        private CancellationToken CancellationToken { get; }

        /// <summary>
        /// Makes the two notification callbacks take turns when writing their multi-line reports,
        /// so they never log at the same moment.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The cancellation token source
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } =
            new CancellationTokenSource();

        /// <summary>
        /// Host agent; it supplies the logger, the plugin manager registered in the container, and
        /// the event channel used when stopping.
        /// </summary>
        private readonly IAgent _agent;
        private readonly ILog _log;
        private IRegistryHelper _registryHelper;
        /// <summary>
        /// Built in the constructor rather than resolved, and the same instance is registered as
        /// ID3Service, so container consumers and this class share one service.
        /// </summary>
        private readonly D3Service _D3Service;
        /// <summary>
        /// Last snooze length in minutes stored by SetSnoozeDeltaAsync. It starts at 0, which
        /// GetSnoozeSelectedIndex maps to index 0.
        /// </summary>
        private int _snoozeDeltaInMinutes;
        /// <summary>
        /// Resolved from the container in StartPlugin, so the methods that use it need that
        /// background start to have run first.
        /// </summary>
        private IDownloadAndInstallMngr _downloadAndInstallMngr;
        /// <summary>
        /// True only while RefreshEntitlementsAsync is inside ResetAsync; a refresh request
        /// arriving in that window skips the reset.
        /// </summary>
        private bool _isRefreshingEntitlements = false;
        /// <summary>
        /// Set by each refresh that starts a reset and cleared by the next
        /// GetPurchasedAppsViewModeAsync call, so that call reports the refresh message once even
        /// if the reset has already finished.
        /// </summary>
        private bool _uiIsRefreshingEntitlements = false;


        /// <summary>
        /// Raised with the flag the D3Service reports when it finishes initializing.
        /// </summary>
        public event EventHandler<bool> ServiceFinishedInitializingEvent;
        /// <summary>
        /// Raised with true when a refresh request begins and false when it ends, including
        /// requests that skip the reset.
        /// </summary>
        public event EventHandler<bool> RefreshingEntitlementsStatusChangeEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryAgentPlugin"/> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        public DeliveryAgentPlugin(IAgent agent)
        {
            _agent = agent;
            // The logger must exist before the D3Service is built, because the service receives
            // it.
            _log = _agent.CreateLogger("D3Agent", typeof(DeliveryAgentPlugin));

            _D3Service = new D3Service(_log);
            // Subscribing here, before OnStartPlugin, means the initialization event that follows
            // D3ServiceStart cannot be missed.
            _D3Service.ServiceFinishedInitializingEvent += D3ServiceFinishedInitializingEvent;
            _log.Info("DeliveryAgentPlugin Created");

            // Exposes the token of the source that StopPlugin cancels. Once it is cancelled, the
            // methods that check it log and return early.
            CancellationToken = CancellationTokenSource.Token;
        }

        public void Dispose()
        {
            // Unhooks the initialization handler, so the service no longer calls into this
            // instance after disposal.
            _D3Service.ServiceFinishedInitializingEvent -= D3ServiceFinishedInitializingEvent;
            CancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Returns the specific Plugin Info
        /// </summary>
        /// <returns>Plugin Info</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Carries the same name, identifier, version and description as the attributes on the
            // class.
            return new AgentPluginInfo
            {
                PluginName = "Torritix.Digital.Delivery.SvcPlugin",
                PluginGuid = new Guid("{09248060-B051-4CFA-9062-DB8CF3080118}"),
                PluginVersion = "1.0",
                PluginApiVersion = "1.0",
                PluginDescription = "Torritix Digital Delivery Agent Plugin"
            };
        }

        /// <summary>
        /// Builds the process-wide container. Objects that already exist (logger, agent, plugin
        /// manager, the D3Service and this plugin) are registered as fixed instances, while the
        /// other services are registered by type as singletons for the container to create.
        /// </summary>
        private void ConfigureInjection()
        {
            _log.Trace("DeliveryAgentPlugin - ConfigureInjection Enter");
            // Without a plugin manager nothing is registered and only an error is logged.
            if (_agent.PluginManager != null)
            {
                try
                {
                    DiContainer.Default.ConfigureServices(
                        new ServiceCollection()
                            .AddSingleton<ILog>(_log)
                            .AddSingleton(_agent)
                            .AddSingleton(_agent.PluginManager)
                            .AddSingleton<ID3Service>(_D3Service)
                            .AddSingleton<IDownloadAndInstallMngr, DownloadAndInstallMngr>()
                            .AddSingleton<IDeliveryAgentPlugin>(this)
                            .AddSingleton<ITimerFactory, TimerFactory>()
                            .AddSingleton<ITimer, TimerWrapper>()
                            .AddSingleton<IToastNotificationManager, ToastNotificationManager>()
                            .AddSingleton<IToastNotificationGenerator, ToastNotificationGenerator>()
                            .AddSingleton<INetworkInterfaceWrapper, NetworkInterfaceWrapper>()
                            .AddSingleton<INotificationScheduler, NotificationScheduler>()
                            .AddSingleton<IRegistryHelper, RegistryHelper>()
                            .BuildServiceProvider());
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so StartPlugin still goes on to
                    // D3ServiceStart when the container was not configured.
                    _log.Error(e, $"DeliveryAgentPlugin - ConfigureInjection - Error configuring injection: {e.Message}, {e.StackTrace}");
                }
            }
            else
            {
                _log.Error($"DeliveryAgentPlugin - ConfigureInjection - Error no PluginManager found.");
            }

            _log.Trace("DeliveryAgentPlugin - ConfigureInjection - Exit");
        }

        private void StartPlugin()
        {
            _log.Info("StartPlugin Starting");
            try
            {
                // The container has to be configured before any GetService call below, and the
                // service is started before the download manager is resolved.
                ConfigureInjection();
                _D3Service.D3ServiceStart();
                var notificationScheduler = DiContainer.Default.GetService<INotificationScheduler>();
                _downloadAndInstallMngr = DiContainer.Default.GetService<IDownloadAndInstallMngr>();
                // Relays each status change from the manager through this plugin's own
                // DownloadAndInstallStatusChangeEvent, via the handler below.
                _downloadAndInstallMngr.DownloadAndInstallStatusChangeEvent += DownloadAndInstallMngr_DownloadAndInstallStatusChangeEvent;
            }
            catch (Exception ex)
            {
                // If any step throws, the steps after it are skipped and the error is logged;
                // "StartPlugin Started" is still written afterwards.
                var preamble = "StartPlugin failed: ";
                _log.Error(ex, preamble + ex.Message);
            }
            _log.Info("StartPlugin Started");
        }

        private void StopPlugin()
        {
            _log.Info("StopPlugin Stopping");
            try
            {
                // The service is stopped first. The token is then cancelled, so commands arriving
                // after the stop return early, and finally the agent receives ModuleStoppingEvent
                // with empty arguments.
                _D3Service.D3ServiceStop();
                CancellationTokenSource.Cancel();
                _agent.RaiseEvent("ModuleStoppingEvent", this, new EventManagerArgs(null), false);
            }
            catch (Exception ex)
            {
                var preamble = "OnStopPlugin failed: ";
                _log.Error(ex, preamble + ex.Message);
            }
            _log.Info("StopPlugin Stopped");
        }

        /// <summary>
        /// Called when [start plugin].
        /// </summary>
        public void OnStartPlugin()
        {
            // The start work runs on the thread pool so the agent's call returns at once. Because
            // the plugin token is passed to Task.Run, the start task never runs if StopPlugin has
            // already cancelled that token.
            _log.Info("OnStartPlugin started");
            //need to return from OnStartPlugin as fast as possible
            Task.Run(StartPlugin, CancellationToken);
        }

        /// <summary>
        /// Called when [stop plugin].
        /// </summary>
        public void OnStopPlugin()
        {
            // Unlike start, stopping runs synchronously on the caller's thread.
            StopPlugin();
        }

        /// <summary>
        /// Carries the download manager's status updates out to callers of the plugin interface.
        /// </summary>
        public event EventHandler<D3MessageData.DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;

        public void SendDownloadAndInstallStatusUpdate(D3MessageData.DownloadAndInstallStatusArgs args)
        {
            // With no subscribers the update is simply dropped.
            DownloadAndInstallStatusChangeEvent?.Invoke(this, args);
        }

        private void DownloadAndInstallMngr_DownloadAndInstallStatusChangeEvent(object sender, D3MessageData.DownloadAndInstallStatusArgs e)
        {
            // Logs the entitlement id, status and progress percentage before forwarding the same
            // arguments unchanged.
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(DownloadAndInstallMngr_DownloadAndInstallStatusChangeEvent)} Got status update: Entitlement ID: {e.Id}, Status:{e.Status}, Progress:{e.ProgressPercentage}%.");

            SendDownloadAndInstallStatusUpdate(e);
        }

        private void SendRefreshingEntitlementsStatusChangeEvent(bool isRefreshing)
        {
            // As with the other events, nothing happens when there are no subscribers.
            RefreshingEntitlementsStatusChangeEvent?.Invoke(this, isRefreshing);
        }

        private void SendServiceFinishedInitializingEvent(bool isInitialized)
        {
            ServiceFinishedInitializingEvent?.Invoke(this, isInitialized);
        }

        public async Task StartDownloadAndInstallAsync(Guid id)
        {
            // Marks the entitlement as Installing before queueing it. A cancellation is logged at
            // debug level and swallowed, while any other exception reaches the caller. The stop
            // token is not checked here.
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartDownloadAndInstallAsync)} Enter.");
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartDownloadAndInstallAsync)} Got command to start downloading and installing Entitlement: {id}.");
            try
            {
                await _D3Service.UpdateClientApplicationStatusAsync(id, ClientApplicationStatus.Installing);
                await _downloadAndInstallMngr.AddEntitlementIdToDownloadRequestQueueAsync(id);
            }
            catch (OperationCanceledException e)
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(StartDownloadAndInstallAsync)} Task Canceled: {e.Message} for Entitlement: {id}.");
            }
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartDownloadAndInstallAsync)} Exit for Entitlement: {id}.");
        }

        public async Task StartReinstallAsync(Guid id)
        {
            // Follows the same steps as StartDownloadAndInstallAsync, except that the entitlement
            // is queued as a reinstall request.
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartReinstallAsync)} Enter.");
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartReinstallAsync)} Got command to reinstall Entitlement: {id}.");

            try
            {
                await _D3Service.UpdateClientApplicationStatusAsync(id, ClientApplicationStatus.Installing);
                await _downloadAndInstallMngr.AddReinstallToRequestQueueAsync(id);
            }
            catch (OperationCanceledException e)
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(StartReinstallAsync)} Task Canceled: {e.Message} for Entitlement: {id}.");
            }
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(StartReinstallAsync)} Exit for Entitlement: {id}.");
        }

        public async Task PauseDownloadAndInstallAsync(Guid id)
        {
            // Only forwards the pause to the queue. There is no status update and no stop-token
            // check, and a cancellation is logged and swallowed.
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(PauseDownloadAndInstallAsync)} Enter.");
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(PauseDownloadAndInstallAsync)} Got command to pause download and install of Entitlement: {id}.");
            try
            {
                await _downloadAndInstallMngr.PauseDownloadAndInstallInRequestQueueAsync(id);
            }
            catch (OperationCanceledException e)
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(PauseDownloadAndInstallAsync)} Task Canceled: {e.Message} for Entitlement: {id}.");
            }
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(PauseDownloadAndInstallAsync)} Exit for Entitlement: {id}.");
        }

        public async Task ResumeDownloadAndInstallAsync(Guid id)
        {
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(ResumeDownloadAndInstallAsync)} Enter.");
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(ResumeDownloadAndInstallAsync)} Got command to resume download and install of Entitlement: {id}.");

            // After StopPlugin the resume request is logged at debug level and dropped without
            // reaching the manager.
            if (!CancellationToken.IsCancellationRequested)
            {

                try
                {
                    await _downloadAndInstallMngr.ResumeDownloadAndInstallInRequestQueueAsync(id);
                }
                catch (OperationCanceledException e)
                {
                    _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(ResumeDownloadAndInstallAsync)} Task Canceled: {e.Message} for Entitlement: {id}.");
                }
            }
            else
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(ResumeDownloadAndInstallAsync)} Task Canceled for Entitlement: {id}.");

            }
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(ResumeDownloadAndInstallAsync)} Exit for Entitlement: {id}.");
        }

        public async Task<List<D3MessageData.EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whichEntitlements)
        {
            // Reads the list from the download manager rather than the D3Service. It returns null
            // once the plugin is stopped, an empty list if the manager's call is cancelled, and
            // the manager's list otherwise.
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetEntitlementsAsync)} Enter.");

            if (!CancellationToken.IsCancellationRequested)
            {
                var d3ServiceAdapter = DiContainer.Default.GetService<ID3Service>();
                _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} Getting entitlement list.");
                var entitlements = new List<D3MessageData.EntitlementInfo>();
                try
                {
                    entitlements = await _downloadAndInstallMngr.GetEntitlementsAsync(whichEntitlements);
                }
                catch (OperationCanceledException e)
                {
                    _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(GetEntitlementsAsync)} {nameof(IDownloadAndInstallMngr.GetEntitlementsAsync)} Task Canceled: {e.Message}.");
                }
                _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetEntitlementsAsync)} Exit.");
                return entitlements;
            }
            else
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(GetEntitlementsAsync)} Task Canceled.");
                return null;
            }
        }

        /// <summary>
        /// Returns null once the plugin is stopped and a default Guidance if the call is cancelled.
        /// Otherwise it returns what the container's ID3Service gives, which is the same instance
        /// as _D3Service.
        /// </summary>
        public async Task<D3MessageData.Guidance> GetGuidanceAsync(Guid id)
        {
            _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} Enter.");

            if (!CancellationToken.IsCancellationRequested)
            {
                var d3ServiceAdapter = DiContainer.Default.GetService<ID3Service>();
                _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} Getting guidance for {id}.");
                var guidance = new D3MessageData.Guidance();
                try
                {
                    guidance = await d3ServiceAdapter.GetGuidanceAsync(id);
                }
                catch (OperationCanceledException e)
                {
                    _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} {nameof(ID3Service.GetGuidanceAsync)} Task Canceled: {e.Message} for Entitlement: {id}.");
                }
                _log?.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} Exit for Entitlement: {id}.");
                return guidance;
            }
            else
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(GetGuidanceAsync)} Task Canceled for Entitlement: {id}.");
                return null;
            }

        }

        /// <summary>
        /// Gets the selected snooze index.
        /// </summary>
        /// <returns></returns>
        Task<int> IDeliveryAgentPlugin.GetSnoozeSelectedIndex()
        {
            // Explicit interface member, reachable only through IDeliveryAgentPlugin. It maps the
            // stored minutes to a position in the snooze choices: 15→0, 60→1, 240→2, 1440→3. Any
            // other value, including the initial 0, gives 0; after SetSnoozeDeltaAsync(240) it
            // returns 2.
            int selectedBoxIndex = 0;
            switch (_snoozeDeltaInMinutes)
            {
                case 15:
                    selectedBoxIndex = 0;
                    break;
                case 60:
                    selectedBoxIndex = 1;
                    break;
                case 240:
                    selectedBoxIndex = 2;
                    break;
                case 1440:
                    selectedBoxIndex = 3;
                    break;
                default:
                    break;
            }
            _log.Info($"GetSnoozeDelta returning {selectedBoxIndex}");
            return Task.FromResult(selectedBoxIndex);
        }

        /// <summary>
        /// Sets the snooze delta.
        /// </summary>
        /// <param name="deltaInMinutes">The delta in minutes.</param>
        public async Task SetSnoozeDeltaAsync(int deltaInMinutes)
        {
            // After StopPlugin the value is neither stored nor sent.
            if (!CancellationToken.IsCancellationRequested)
            {
                // The value is logged first and then stored before the service is told, so
                // GetSnoozeSelectedIndex reflects it even if the service call is cancelled.
                ReportSelectedSnoozeTimeToConsole(deltaInMinutes);
                _snoozeDeltaInMinutes = deltaInMinutes;

                var d3ServiceAdapter = DiContainer.Default.GetService<ID3Service>();
                try
                {
                    // The TimeSpan constructor normalizes minutes above 59: 240 becomes four hours
                    // and 1440 becomes one day.
                    await d3ServiceAdapter.SetEntitlementsSnoozeTimeSpanAsync(new TimeSpan(0, _snoozeDeltaInMinutes, 0));
                }
                catch (OperationCanceledException e)
                {
                    _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(SetSnoozeDeltaAsync)} {nameof(ID3Service.SetEntitlementsSnoozeTimeSpanAsync)} Task Canceled: {e.Message}.");
                }
            }
            else
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(SetSnoozeDeltaAsync)} Task Canceled.");
            }
        }

        private void ReportSelectedSnoozeTimeToConsole(int deltaInMinutes)
        {
            // Any value not listed, such as 30, is logged with this default text, while the stored
            // delta stays 30.
            var deltaInHumanString = "15 minutes";
            switch (deltaInMinutes)
            {
                case 15:
                    deltaInHumanString = "15 minutes";
                    break;
                case 60:
                    deltaInHumanString = "One hour";
                    break;
                case 240:
                    deltaInHumanString = "Four hours";
                    break;
                case 1440:
                    deltaInHumanString = "One day";
                    break;
                default:
                    break;
            }
            _log.Info($"{nameof(DeliveryAgentPlugin)} - {nameof(ReportSelectedSnoozeTimeToConsole)} - Got SetSnoozeDelta of {deltaInHumanString}");

        }

        public async Task RefreshEntitlementsAsync()
        {

            // Runs on the thread pool and blocks there on ResetAsync. The true event is sent
            // before the check, so every request produces a true/false pair, even one that finds a
            // reset already underway and skips it.
            await Task.Run(() =>
            {
                _log.Debug("Sending RefreshingEntitlementStatusChangeEvent true");
                SendRefreshingEntitlementsStatusChangeEvent(true);
                if (!_isRefreshingEntitlements)
                {
                    // Setting the UI flag alongside the working flag makes the next view-mode
                    // query show the refresh message, even if the reset has finished by then.
                    _uiIsRefreshingEntitlements = true;
                    _isRefreshingEntitlements = true;
                    _log.Debug($"Calling ResetAsync");
                    _D3Service.ResetAsync().GetAwaiter().GetResult();
                    _log.Debug($"Returned from ResetAsync");
                    _isRefreshingEntitlements = false;
                }
                _log.Debug("Sending RefreshingEntitlementStatusChangeEvent false");
                SendRefreshingEntitlementsStatusChangeEvent(false);
            });
        }

        public async Task<bool> GetIsRefreshingEntitlementsAsync()
        {
            // Returns the flag as it stands at call time; it is true only while a reset is
            // underway.
            return await Task.FromResult(_isRefreshingEntitlements);
        }


        /// <summary>
        /// Works out which state the purchased-apps view should show, using the refresh flags first
        /// and then the entitlement list.
        /// </summary>
        public async Task<PurchasedAppsViewMode> GetPurchasedAppsViewModeAsync()
        {
            // After a refresh, the first call returns the refresh message and clears the UI flag.
            // While the reset is still running, every call returns the message.
            if (_uiIsRefreshingEntitlements || _isRefreshingEntitlements)
            {
                _uiIsRefreshingEntitlements = false;
                return PurchasedAppsViewMode.DisplayRefreshMessage;
            }

            // Fetches every entitlement from the D3Service directly, not through the download
            // manager.
            var entitlements = await _D3Service.GetEntitlementsAsync(WhichEntitlements.All);
            if (entitlements != null && entitlements.Count > 0)
            {
                var showInstallButton = false;
                // Set when at least one entitlement is NotInstalled, Entitled, DownloadFailed or
                // InstallFailed. For example, a list whose only DownloadFailed entry is among
                // entitlements in other states still shows install buttons.
                foreach (var entitlement in entitlements.Where(entitlement => 
                    entitlement.Status == EntitlementStatus.NotInstalled
                    || entitlement.Status == EntitlementStatus.DownloadFailed
                    || entitlement.Status == EntitlementStatus.Entitled
                    || entitlement.Status == EntitlementStatus.InstallFailed))
                {
                    showInstallButton = true;
                }

                if (showInstallButton)
                {
                    return PurchasedAppsViewMode.DisplayListWithInstallButtons;
                }
                else
                {
                    return PurchasedAppsViewMode.DisplayListWithoutInstallButtons;
                }
            }

            // A null or empty list gives the empty-list message.
            return PurchasedAppsViewMode.DisplayEmptyListMessage;
        }

        public Task SetActionWasTaken(Guid id)
        {
            // Passes the call straight through and returns the service's task without awaiting it.
            return _D3Service.SetActionTakenAsync(id);
        }

        public Task OpenGuidanceTargetAsync(Guid id)
        {
            // A pass-through like SetActionWasTaken.
            return _D3Service.OpenGuidanceTargetAsync(id);
        }

        private void D3ServiceFinishedInitializingEvent(object sender, bool e)
        {
            // Starts resuming manually installed entitlements without awaiting, so the flag is
            // forwarded without waiting for that work.
            _downloadAndInstallMngr.ResumeManuallyInstallEntitlementsAsync();
            SendServiceFinishedInitializingEvent(e);
            _log.Debug("D3ServiceFinishedInitializingEvent Service Intialized. Starting AutoDownload.");
        }

        public Task<bool> GetIsServiceInitializedAsync()
        {
            // A direct pass-through to the D3Service's own flag.
            return _D3Service.GetIsServiceInitializedAsync();
        }

        /// <summary>Notifies the plugin when they are being activated and passes the activation data as a dictionary.</summary>
        /// <param name="userAction">The user action.</param>
        /// <param name="cancellationToken">A CancellationToken to indicate if any operation has been aborted.</param>
        public ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            // Builds one report of the activation. The action sent to telemetry is worked out from
            // the ActivationData keys as they are enumerated.
            var sb = new StringBuilder();
            sb.AppendLine("NotificationActivated called");
            sb.AppendLine($"PluginId is {userAction.PluginId}");
            sb.AppendLine($"NotificationId is {userAction.NotificationId}");
            sb.AppendLine($"Sid is {userAction.Sid}");
            // This default action applies when no key matches the protocol prefix or "Snooze".
            string action = "notificationBody";
            var belvedorProtocol = string.Empty;
            foreach (var item in userAction.ActivationData)
            {
                // A key starting with the prefix selects the open-app action, and the whole key is
                // kept as the protocol to launch. Since later matches overwrite the action, with
                // both kinds of key present the last one enumerated names the action, but the
                // recorded protocol is still launched.
                if (item.Key.StartsWith("RalveZa:"))
                {
                    action = "openAppButton";
                    belvedorProtocol = item.Key;
                }
                else if (item.Key.Equals("Snooze"))
                {
                    action = "remindMeLaterButton";
                }

                sb.AppendLine($"Key/Value is \"{item.Key}\" \"{item.Value}\"");
                if (item.Key == "Snooze")
                {
                    // The value is parsed as minutes and applied on the thread pool without
                    // waiting. For example, "60" stores 60 (selected index 1), while a non-numeric
                    // value still selects the remind-later action but leaves the delay unchanged.
                    if (Int32.TryParse(item.Value, out int snoozeMinutes))
                    {
                        Task.Run(async () =>
                        {
                            await SetSnoozeDeltaAsync(snoozeMinutes);
                        });
                    }
                }
            }
            sb.AppendLine("action is " + action);
            // When this key is absent, notificationType is null, and it is passed to telemetry as
            // such.
            if (userAction.ActivationData.TryGetValue("notificationType", out var notificationType))
            {
                sb.AppendLine($"NotificationType is {notificationType}");
            }
            sb.AppendLine($"CreateDateTime is {userAction.CreateDateTime}");
            sb.AppendLine($"Guid is {userAction.Guid}");

            var messageText = sb.ToString();
            // Shares the lock with NotificationOperationAcknowledged, so the two reports are never
            // written at the same moment.
            lock (_lock)
            {
                _log.Info(messageText);
            }

            // The telemetry task is not awaited, so the callback returns without waiting for it.
            _D3Service.SendNotificationETelemetryventAsync(notificationType, action);

            // A launch happens only when a key with the protocol prefix was found.
            if (!string.IsNullOrEmpty(belvedorProtocol))
            {
                CallBelvedorProtocol(belvedorProtocol);
            }

            // Returns an already completed ValueTask, since all work above is either synchronous
            // or started without waiting.
            return new ValueTask();
        }
        private bool CallBelvedorProtocol(string protocol)
        {
            // The protocol is placed inside a double-quoted argument on a cmd command line, where
            // a quote would end the argument and a percent sign starts variable expansion. Such
            // values are refused and false is returned without launching.
            if (protocol.IndexOfAny(new[] { '"', '%' }) >= 0)
            {
                return false;
            }
            // Builds the full path to cmd.exe from the system directory.
            string appPath = Environment.SystemDirectory + @"\cmd.exe";
            // The empty quoted string is taken by start as the window title, so the quoted
            // protocol that follows, with "==" appended, is what gets opened.
            string args = $@"/c start """" ""{protocol}==""";
            Task.Run(() =>
            {
                // Launched on the active desktop through ImpersonationHelper on the thread pool,
                // without waiting.
                ImpersonationHelper.LaunchAppOnActiveDesktop(appPath, args, null, false, _log);
            });

            // True only means the launch was queued, not that it succeeded; NotificationActivated
            // ignores the result.
            return true;
        }
        public ValueTask NotificationOperationAcknowledged(
            OperationResult operationResult,
            CancellationToken cancellationToken)
        {
            var sb = new StringBuilder();
            // On success, the details are logged and DisplayPopup telemetry is sent with the type
            // found for the notification id in NotificationStore. If no type is found, only a note
            // is logged.
            if (operationResult.ResultType == ResultType.Success)
            {
                sb.AppendLine("NotificationOperationAcknowledged called");
                sb.AppendLine($"ResultType is {operationResult.ResultType}");
                sb.AppendLine($"PluginId is {operationResult.PluginId}");
                sb.AppendLine($"NotificationId is {operationResult.NotificationId}");
                sb.AppendLine($"NotificationOperationType is {operationResult.NotificationOperationType}");
                sb.AppendLine($"Sid is {operationResult.Sid}");
                sb.AppendLine($"CreateDateTime is {operationResult.CreateDateTime}");
                sb.AppendLine($"Guid is {operationResult.Guid}");

                var notificationType = NotificationStore.Get(operationResult.NotificationId);
                if (notificationType != null)
                {
                    sb.AppendLine($"NotificationType is {notificationType.Value}");

                    _D3Service.SendNotificationETelemetryventAsync(notificationType.ToString(), "DisplayPopup");
                }
                else
                {
                    sb.AppendLine($"NotificationType not found in NotificationStore.");
                }

            }
            else
            {
                // On failure, the ResultType is logged as both the error code and the source,
                // under a fixed description, and no telemetry is sent.
                sb.AppendLine("NotificationOperation Failed");
                sb.AppendLine($"ErrorCode: {operationResult.ResultType}");
                sb.AppendLine($"ErrorDescription: Notification Manager Failed to display popup.");
                sb.AppendLine($"ErrorSource: {operationResult.ResultType}");
            }

            var messageText = sb.ToString();
            // Uses the same lock as NotificationActivated, so the two reports are never written at
            // the same moment.
            lock (_lock)
            {
                _log.Info(messageText);
            }

            return new ValueTask();
        }

        public async Task CancelDownload(Guid id)
        {
            // Checks the stop token the way the resume method does. A cancellation from the
            // manager is logged at debug level and swallowed.
            _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(CancelDownload)} Got command to cancel download and install of Entitlement: {id}.");

            if (!CancellationToken.IsCancellationRequested)
            {
                try
                {
                    await _downloadAndInstallMngr.CancelDownloadAsync(id);
                }
                catch (OperationCanceledException e)
                {
                    _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(CancelDownload)} Task Canceled: {e.Message} for Entitlement: {id}.");
                }
            }
            else
            {
                _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(CancelDownload)} Task Canceled for Entitlement: {id}.");

            }
            _log?.Debug($"{nameof(DeliveryAgentPlugin)} - {nameof(CancelDownload)} Exit for Entitlement: {id}.");
        }
    }
}
