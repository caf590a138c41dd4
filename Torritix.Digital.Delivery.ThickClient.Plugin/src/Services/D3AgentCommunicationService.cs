using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Services
{
    /// <summary>
    /// D3 agent communication service is used to publish requests to the d3 agent running as a separate application.
    /// </summary>
    public class D3AgentCommunicationService : ID3AgentCommunicationService
    {
        private readonly ILog _log;
        private readonly IConsole _console;
        private readonly IPluginManager _pluginManager;
        private IDeliveryAgentPlugin _deliveryAgentPlugin;
        private bool _deliveryAgentPluginAvailable;
        private readonly object _pluginConditionLock = new();
        /// <summary>
        /// Event raised when the d3 agent plugin is added and its condition changes.  If the plugin
        /// never loaded or is in an error condition, it is not available.
        /// </summary>
        public event EventHandler<bool> IsAgentAvailabileChanged;

        /// <summary>
        /// This event is raised when the status regarding the download and the install is changed
        /// </summary>
        public event EventHandler<DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;

        /// <summary>
        /// This event is raised when the status of the refresh entitlements is changed 
        /// </summary>
        public event EventHandler<bool> RefreshingEntitlementsStatusChangeEvent;

        /// <summary>
        /// This event is raised when d3 plugin finished initializing 
        /// </summary>
        public event EventHandler<bool> ServiceFinishedInitializingEvent;

        /// <summary>
        /// Constructor for the d3 agent communication service.
        /// </summary>
        /// <param name="log">The logging service.</param>
        /// <param name="console">The console object to raise the telemetry events.</param>
        /// <param name="pluginManager">Plugin manager to watch for agent plugin changes.</param>
        public D3AgentCommunicationService(
            ILog log,
            IConsole console,
            IPluginManager pluginManager)
        {
            _log = log;
            _console = console;
            _pluginManager = pluginManager;

            _pluginManager.PluginsStarted += PluginManager_PluginsStarted;

            // The task is not awaited, so the constructor returns before the plugin lookup
            // finishes and any exception from it is not observed here; until the condition check
            // sets availability, every request takes its fallback path.
            InitializeDeliverySubAgentAsync();
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the d3 agent plugin is available to handle requests for agent.
        /// </summary>
        public bool DeliveryAgentPluginAvailable
        {
            get { return _deliveryAgentPluginAvailable; }
            set { _deliveryAgentPluginAvailable = value; }
        }

        /// <summary>
        /// Returns the current status of the d3 agent plugin.
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsAgentAvailable()
        {
            return Task.FromResult(DeliveryAgentPluginAvailable);
        }

        /// <summary>
        /// This method is using to get the Entitlements from the delivery agent plugin
        /// </summary>
        /// <returns></returns>
        public Task<List<EntitlementInfo>> GetEntitlements()
        {
            // Both checks are needed: the flag can be true from a stale condition read and the
            // field stays null until the lookup succeeds. When unavailable, callers get an empty
            // list rather than an error.
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                return _deliveryAgentPlugin.GetEntitlementsAsync(WhichEntitlements.All);
            }

            return Task.FromResult(new List<EntitlementInfo>());
        }

        /// <summary>
        /// Helper method to raise a telemetry event.
        /// </summary>
        /// <param name="eventGuid">Guid of event to raise.</param>
        /// <param name="tag">Tag to attach to the event.</param>
        public void RaiseTelemetryEvent(string eventGuid, string tag)
        {
            // The console may be null, in which case no telemetry is sent.
            _console?.RaiseEvent(eventGuid, this, new EventManagerArgs(null) { Tag = tag });
        }

        /// <summary>
        /// This method is using to get the Guidance from the delivery agent plugin
        /// </summary>
        /// <returns></returns>
        public Task<Guidance> GetGuidance(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetGuidance)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetGuidance)} Getting guidance for Entitlement: {id}.");
                return _deliveryAgentPlugin.GetGuidanceAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetGuidance)} exit.");
            // When unavailable, an empty Guidance is returned, not null.
            return Task.FromResult(new Guidance());
        }

        /// <summary>
        /// This method is using to start the download and the install of an entitlement
        /// </summary>
        public Task StartInstall(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(StartInstall)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(StartInstall)} Starting download and install for Entitlement: {id}.");
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(StartInstall)} exit.");
                return _deliveryAgentPlugin.StartDownloadAndInstallAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(StartInstall)} exit.");
            // When unavailable, the request is dropped silently and the returned task is already
            // complete; the same holds for pause, resume and reinstall.
            return Task.CompletedTask;
        }

        /// <summary>
        /// This method is using to pause the current installation of an entitlement
        /// </summary>
        public Task PauseInstall(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(PauseInstall)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(PauseInstall)} Pausing download and install for Entitlement: {id}.");
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(PauseInstall)} exit.");
                return _deliveryAgentPlugin.PauseDownloadAndInstallAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(PauseInstall)} exit.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// This method is using to resume the previously paused with PausedInstall() installation of an entitlement
        /// </summary>
        public Task ResumeInstall(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(ResumeInstall)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(ResumeInstall)} Resuming download and install for Entitlement: {id}.");
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(ResumeInstall)} exit.");
                return _deliveryAgentPlugin.ResumeDownloadAndInstallAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(ResumeInstall)} exit.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// This method is using to request to reinstall an entitlement
        /// </summary>
        public Task Reinstall(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(Reinstall)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(Reinstall)} Reinstall Entitlement: {id}.");
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(Reinstall)} exit.");
                return _deliveryAgentPlugin.StartReinstallAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(Reinstall)} exit.");
            return Task.CompletedTask;
        }


        /// <summary>
        /// This method is using to cancel the download and the install of an entitlement.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task CancelDownload(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(CancelDownload)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(CancelDownload)} Cancel download and install for Entitlement: {id}.");
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(CancelDownload)} exit.");
                await _deliveryAgentPlugin.CancelDownload(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(CancelDownload)} exit.");
        }

        /// <summary>
        /// This method is using to Open the guidance target
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task OpenGuidanceTargetAsync(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(OpenGuidanceTargetAsync)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(OpenGuidanceTargetAsync)} Sending command to open app for guidance action to service.");
                await _deliveryAgentPlugin.OpenGuidanceTargetAsync(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(OpenGuidanceTargetAsync)} exit.");
        }

        /// <summary>
        /// This method is using to refresh entitlements
        /// </summary>
        /// <returns></returns>
        public async Task RefreshEntitlementsAsync()
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(RefreshEntitlementsAsync)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(RefreshEntitlementsAsync)} Sending Refresh Entitlements command to service.");
                await _deliveryAgentPlugin.RefreshEntitlementsAsync();
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(RefreshEntitlementsAsync)} exit.");
        }

        /// <summary>
        /// This method is using to get if we are refreshing the entitlements
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetIsRefreshingEntitlementsAsync()
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetIsRefreshingEntitlementsAsync)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetIsRefreshingEntitlementsAsync)} Asking for Refreshing Entitlements event from service.");
                return await _deliveryAgentPlugin.GetIsRefreshingEntitlementsAsync();
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetIsRefreshingEntitlementsAsync)} exit.");
            // Reports false, meaning not refreshing, whenever the agent cannot be asked.
            return await Task.FromResult(false);
        }

        /// <summary>
        /// This method is using to get the purchased apss view mode
        /// </summary>
        /// <returns></returns>
        public async Task<PurchasedAppsViewMode> GetPurchasedAppsViewModeAsync()
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetPurchasedAppsViewModeAsync)} enter.");
            // None is returned whenever the agent is unavailable.
            var purchasedAppsViewMode = PurchasedAppsViewMode.None;
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetPurchasedAppsViewModeAsync)} Getting if we need to show the purchased apps tile in home page from service.");
                purchasedAppsViewMode = await _deliveryAgentPlugin.GetPurchasedAppsViewModeAsync();
                _log.Debug(
                    $"{nameof(D3AgentCommunicationService)} - {nameof(GetPurchasedAppsViewModeAsync)} Got if we need to show the purchased apps tile in home page from service: {purchasedAppsViewMode}.");
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetPurchasedAppsViewModeAsync)} exit.");
            return purchasedAppsViewMode;
        }

        /// <summary>
        /// This method is using to set the Action Was Taken From Guid Path
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task SetActionWasTaken(Guid id)
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(SetActionWasTaken)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(SetActionWasTaken)} Sending Set Action Was Taken for {id} to service.");
                await _deliveryAgentPlugin.SetActionWasTaken(id);
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(SetActionWasTaken)} exit.");
        }


        /// <summary>
        /// Only a non-empty ChangedPlugins list triggers another lookup; null args or lists are
        /// logged and ignored, and any exception is logged rather than thrown back into the plugin
        /// manager.
        /// </summary>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            _log?.Info("D3AgentCommunicationService - PluginManager_PluginsStarted - All Plugins Started");
            try
            {
                if (e == null)
                {
                    _log?.Info("D3AgentCommunicationService - PluginManager_PluginsStarted - event args null");
                    return;
                }

                if (e.ChangedPlugins == null)
                {
                    _log?.Info("D3AgentCommunicationService - PluginManager_PluginsStarted - changed plugins null");
                    return;
                }

                if (!e.ChangedPlugins.Any())
                {
                    _log?.Info("D3AgentCommunicationService - PluginManager_PluginsStarted - changed plugins empty");
                    return;
                }

                _log?.Info($"{nameof(D3AgentCommunicationService)} - {nameof(PluginManager_PluginsStarted)} - Found Plugins: {e.ChangedPlugins.Count}");

                InitializeDeliverySubAgentAsync();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return;
            }
        }

        /// <summary>
        /// Does nothing once a plugin is held, so repeated PluginsStarted notifications never
        /// subscribe the handlers twice.
        /// </summary>
        private async Task InitializeDeliverySubAgentAsync()
        {
            if (_deliveryAgentPlugin != null)
            {
                _log?.Info("D3AgentCommunicationService - InitializeDeliverySubAgentAsync - Found IDeliveryAgentPlugin");
                return;
            }

            _log?.Info("D3AgentCommunicationService - InitializeDeliverySubAgentAsync - Finding IDeliveryAgentPlugin");

            if (_pluginManager != null)
            {
                // May load the plugin; a null result leaves the field null, so the next
                // PluginsStarted with changed plugins tries again.
                _deliveryAgentPlugin = await _pluginManager.FindPluginByTypeAsync<IDeliveryAgentPlugin>(PluginResolution.AllowLoad);
                if (_deliveryAgentPlugin != null)
                {
                    _log?.Info("D3AgentCommunicationService - InitializeDeliverySubAgentAsync - Found IDeliveryAgentPlugin");
                    _deliveryAgentPlugin.DownloadAndInstallStatusChangeEvent += OnDownloadAndInstallStatusChangeEvent;
                    _deliveryAgentPlugin.RefreshingEntitlementsStatusChangeEvent += OnRefreshingEntitlementsStatusChangeEvent;
                    _deliveryAgentPlugin.ServiceFinishedInitializingEvent += OnServiceFinishedInitializingEvent;
                }

                // A null plugin casts to null here, so the condition subscription is skipped with
                // it.
                var condition = _deliveryAgentPlugin as IFrameworkPluginConditionNotification;
                if (condition != null)
                {
                    _log?.Info("D3AgentCommunicationService - InitializeDeliverySubAgentAsync - IDeliveryAgentPlugin has IFrameworkPluginConditionNotification interface subscribing to Plugin Condition Change event");
                    condition.PluginConditionChangeHandler += OnPluginConditionChangeHandler;
                    // Reads the condition right after subscribing so availability is set even if
                    // the plugin was already running before the handler was attached.
                    GetCurrentDeliveryAgentPluginCondition();
                }
            }
        }

        private void OnServiceFinishedInitializingEvent(object sender, bool e)
        {
            // Passes the plugin's sender through, unlike the other two relays, which substitute
            // this service as sender.
            ServiceFinishedInitializingEvent?.Invoke(sender, e);
        }

        private void OnRefreshingEntitlementsStatusChangeEvent(object sender, bool e)
        {
            RefreshingEntitlementsStatusChangeEvent?.Invoke(this, e);
        }

        private void OnDownloadAndInstallStatusChangeEvent(object sender, DownloadAndInstallStatusArgs e)
        {
            DownloadAndInstallStatusChangeEvent?.Invoke(this, e);
        }


        private void OnPluginConditionChangeHandler(object sender, EventArgs e)
        {
            GetCurrentDeliveryAgentPluginCondition();
        }

        private void GetCurrentDeliveryAgentPluginCondition()
        {
            // Runs on a thread-pool thread, so IsAgentAvailabileChanged is raised off the UI
            // thread and subscribers that touch WPF objects must marshal back themselves.
            Task.Run(async () =>
            {
                var condition = _deliveryAgentPlugin is IFrameworkPluginConditionNotification myCondition
                    ? await myCondition.CurrentConditionAsync()
                    : null;

                // The lock keeps two overlapping condition checks from interleaving the flag
                // update and its event, but the condition is read before the lock, so a late,
                // stale read can still win.
                lock (_pluginConditionLock)
                {
                    // Any condition other than error or running, including null, leaves
                    // availability unchanged and raises no event.
                    switch (condition)
                    {
                        case PluginErrorCondition:
                            _log?.Info("D3AgentCommunicationService - GetCurrentDeliveryAgentPluginCondition - Agent Plugin is in an error condition");
                            DeliveryAgentPluginAvailable = false;
                            IsAgentAvailabileChanged?.Invoke(this, DeliveryAgentPluginAvailable);
                            break;
                        case PluginRunningCondition:
                            _log?.Info("D3AgentCommunicationService - GetCurrentDeliveryAgentPluginCondition - Agent Plugin is in a running condition");
                            DeliveryAgentPluginAvailable = true;
                            IsAgentAvailabileChanged?.Invoke(this, DeliveryAgentPluginAvailable);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// This method is using to get if the d3 plugin finished initializing
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetIsServiceInitializedAsync()
        {
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetIsServiceInitializedAsync)} enter.");
            if (DeliveryAgentPluginAvailable && _deliveryAgentPlugin != null)
            {
                return _deliveryAgentPlugin.GetIsServiceInitializedAsync();
            }
            _log.Debug($"{nameof(D3AgentCommunicationService)} - {nameof(GetIsServiceInitializedAsync)} exit.");
            // False here cannot distinguish an agent that is unavailable from one still
            // initializing.
            return Task.FromResult(false);
        }
    }
}
