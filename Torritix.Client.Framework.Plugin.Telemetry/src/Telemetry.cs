/*
 * Implements the telemetry plugin, which routes events to two static providers: simple events go
 * to a Platinum event provider, and file or folder events go to a log file provider. OnStart reads
 * the install-time settings into provider configs. The providers are created later, once the
 * Platinum client SDK initializes, either from OnActivate or when the plugin manager reports that
 * the SDK has started. Each accepted Send is gated by the State setting, which lets only
 * privileged tags through when it is false. State is kept in step with a consent-update plugin in
 * both directions: setting changes are pushed to that plugin, and its consent changes are pulled
 * into State, with one lock serializing both.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using ILog = Torritix.Obviria.Logger.ILog;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    [PluginInfo("6A396CEF-2F8B-43F1-8262-86E237261362", "Telemetry", Version = "1.0", Description = "Telemetry for Torritix Optimizer")]
    public sealed class Telemetry : Plugin<Telemetry>, ITelemetry
    {
        #region Constants

        private static readonly ILog Logger = LogManager.GetLogger(typeof(Telemetry));
        /// <summary>
        /// Providers and their configs are static, so every instance shares them, and they persist
        /// until OnStop or the finalizer disposes and clears them.
        /// </summary>
        private static Platinum.Events.EventProvider _EventProvider;
        private static PlatinumConfig _EventProviderConfig;
        private static LogFileProvider _LogFileProvider;
        private static LogFileConfig _FileProviderConfig;
        private readonly IAgent _agent;
        /// <summary>
        /// These are the backing files for EventSettings and LogFileEventSettings;
        /// ConfigurePersistentSettings binds them before any of those settings are read.
        /// </summary>
        private readonly FileInfo _configurationFile = new FileInfo(ApplicationData.GetLocalPathName("Environment\\Telemetry.cfg"));
        private readonly FileInfo _logFileConfigurationFile = new FileInfo(ApplicationData.GetLocalPathName("Environment\\LogFileTelemetry.cfg"));
        /// <summary>
        /// Serializes the state check in Send, the consent push in PluginSettings_ValueChanging and
        /// the consent pull in SyncTelemetryStateAsync.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Set once, from the first condition-change notification of the consent-update plugin.
        /// While it is null, consent pushes and pulls do not run.
        /// </summary>
        private ITelemetryConsentUpdate _telemetryConsentUpdate;

        #endregion

        #region Constructors

        /// <summary>
        /// Telemetry Constructor
        /// </summary>
        /// <param name="agent"></param>
        public Telemetry(IAgent agent) : base(agent)
        {
            _agent = agent;

            // To handle plugins such as, PlatinumClientSdk and TelemetryConsentUpdate after they are started.
            if (((IPluginManagerExposer)_agent)?.PluginManager != null)
            {
                ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted += (s, e) =>
                {
                    // Only the first started plugin that is both a consent updater and a condition
                    // notifier is wired up; the break stops the loop after it.
                    foreach (var changedPlugin in e.ChangedPlugins)
                    {
                        if (changedPlugin is ITelemetryConsentUpdate)
                        {
                            var conditionRouter = changedPlugin as IFrameworkPluginConditionNotification;
                            if (conditionRouter != null)
                            {
                                conditionRouter.PluginConditionChangeHandler += TelemetryConsentUpdate_PluginConditionChangeHandler;
                                // Calling the handler once right away syncs state without waiting
                                // for the plugin's first condition change.
                                TelemetryConsentUpdate_PluginConditionChangeHandler(conditionRouter, EventArgs.Empty);
                                break;
                            }
                        }
                    }

                    // If Platinum client sdk is already in place, initialize providers.
                    if (e.ChangedPlugins.OfType<IPlatinumClientSdk>().Any())
                    {
                        // Started without awaiting, so the returned task's result and errors are
                        // not observed here; InitializeAsync reuses any provider that already
                        // exists.
                        InitializeAsync();
                    }
                };
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destructor, cleans up the event system for shutdown.
        /// </summary>
        ~Telemetry()
        {
            // Because the providers are static, finalizing any one instance also disposes the
            // providers that every other instance is using.
            _EventProvider?.Dispose();
            _EventProvider = null;
            _LogFileProvider?.Dispose();
            _LogFileProvider = null;
        }

        #endregion

        #region ITelemetry Implementation

        /// <summary>
        /// Sends a Telemetry Event
        /// </summary>
        /// <param name="event">The Event to send</param>
        /// <returns>True if event was successfully queued; otherwise False.</returns>
        public bool Send(Event @event)
        {
            // Each provider is checked only for the event kinds it handles, so a missing log file
            // provider does not block simple events, and a missing event provider does not block
            // file or folder events.
            if (_EventProvider == null && @event is SimpleEvent)
            {
                Logger.Warn("Event System is not initialized.");
                return false;
            }

            if (_LogFileProvider == null)
            {
                if (@event is FileEvent || @event is FolderEvent)
                {
                    Logger.Warn("File Event System is not initialized.");
                    return false;
                }
            }

            lock (_syncLock)
            {
                // A null State leaves telemetryState null, which counts as enabled; only an
                // explicit false drops non-privileged events.
                bool? telemetryState = Settings.State?.Value;
                if (telemetryState == false && (!IsPrivilegedEvent(@event)))
                {
                    return false; // Do not send event when telemetry is disabled and @event is not privileged.
                }
            }

            // Dispatch is by runtime type. For example, a FolderEvent fails the first two casts
            // and goes to the log file provider, while any other Event subclass falls through to
            // false.
            var eventAsSimpleEvent = @event as SimpleEvent;
            if (eventAsSimpleEvent != null)
            {
                return _EventProvider?.Queue(eventAsSimpleEvent) ?? false;
            }

            var eventAsFileEvent = @event as FileEvent;
            if (eventAsFileEvent != null)
            {
                return _LogFileProvider?.Queue(eventAsFileEvent) ?? false;
            }

            var eventAsFolderEvent = @event as FolderEvent;
            if (eventAsFolderEvent != null)
            {
                return _LogFileProvider?.Queue(eventAsFolderEvent) ?? false;
            }

            return false;
        }

        
        /// <summary>
        /// Sends a one time ping event to the service
        /// </summary>
        /// <returns>True on success</returns>
        public bool SendOneTimePingEvent()
        {
            // The ping task is not awaited. A task that is still running or has completed counts
            // as success, only one that has already faulted counts as failure, and a null provider
            // makes the comparison false.
            if (_EventProvider?.SendOneTimePingAsync()?.IsFaulted == false)
            {
                return true;
            }

            var errorMessage = _EventProvider == null
            ? "One Time Ping:  Event System is not initialized."
            : "Not able to send one time ping.";
            Logger.Warn(errorMessage);

            return false;
        }

        /// <summary>
        /// Sends a heartbeat event to the service
        /// </summary>
        /// <returns>True on success</returns>
        public bool SendHeartbeatEvent()
        {
            // This follows the same rule as the one-time ping: only a task that has already
            // faulted, or a missing provider, gives false.
            if (_EventProvider?.SendHeartbeatAsync()?.IsFaulted == false)
            {
                return true;
            }

            var errorMessage = _EventProvider == null
                ? "Heartbeat:  Event System is not initialized."
                : "Not able to send heartbeat";
            Logger.Warn(errorMessage);

            return false;
        }

        #endregion ITelemetry Implementation

        #region Plugin Overrides

        /// <summary>
        /// Handles if this implementation must be initialized but can not start.
        /// </summary>
        protected override void OnStart()
        {
            // Must run first, because the settings reads below load from the files it binds.
            ConfigurePersistentSettings();

            // When the component is not installed, the config stays null, which later makes
            // IsEventProviderInitialized fail and InitializeAsync return false.
            if (EventSettings.IsInstalled)
            {
                _EventProviderConfig = new PlatinumConfig
                {
                    ClientVersion = new Version(EventSettings.ClientVersion),
                    PrivilegedEvents = ToEventsList(EventSettings.PrivilegedEventTags)
                };
            }
            else
            {
                Logger.Error("Event System was not configured during install time.  Event System Disabled.");
                // Both branches can set a hard failure; the log file branch below still runs and
                // may set the same state again.
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.InstallIssue);
            }

            if (LogFileEventSettings.IsInstalled)
            {
                _FileProviderConfig = new LogFileConfig
                {
                    BackupPath = new DirectoryInfo(LogFileEventSettings.BackupPath),
                    EventsPath = new DirectoryInfo(LogFileEventSettings.EventsPath),
                    Platinum = new PlatinumConfig
                    {
                        ClientVersion = new Version(LogFileEventSettings.ClientVersion),
                        PrivilegedEvents = ToEventsList(LogFileEventSettings.PrivilegedEventTags)
                    }
                };
            }
            else
            {
                Logger.Error("Log File Event System was not configured during install time.  Log File Event System Disabled.");
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.InstallIssue);
            }
        }

        private static List<Event> ToEventsList(string[] tags)
        {
            // Wraps each tag in a SimpleEvent so that tags can be matched against events by
            // equality. For example, null gives an empty list and ["a","b"] gives two events.
            return tags?.Select(tag => new SimpleEvent(new EventTag(tag))).Cast<Event>().ToList() ?? new List<Event>();
        }

        private void ConfigurePersistentSettings()
        {
            // Configure the in memory storage (Must occur before configuration is read)
            Serialization.Xml.ConfigureInMemoryStorage<EventSettings>(_configurationFile.FullName);
            Serialization.Xml.ConfigureInMemoryStorage<LogFileEventSettings>(_logFileConfigurationFile.FullName);

            Logger.Debug("Configured Persistent Settings for Event System.");
        }

        /// <summary>
        /// Handles if this implementation should stop.
        /// </summary>
        protected override void OnStop()
        {
            // Clearing the static fields after disposal lets the next InitializeAsync create new
            // providers instead of reusing disposed ones.
            _EventProvider?.Dispose();
            _EventProvider = null;
            _LogFileProvider?.Dispose();
            _LogFileProvider = null;
        }


        /// <summary>
        /// Handles if this implementation should activate once started
        /// </summary>
        protected override void OnActivate()
        {
            // Blocks until initialization finishes. On failure the plugin reports a soft
            // dependency failure and returns before it subscribes to setting changes.
            if (!InitializeAsync().Result)
            {
                PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.InitializationFailed);

                return;
            }

            if (PluginSettings != null)
            {
                // Removing each handler before adding it keeps one subscription per handler even
                // if OnActivate runs more than once.
                PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                PluginSettings.ValueChanging += PluginSettings_ValueChanging;
                PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
            }

            ((IPluginManagerExposer)_agent).PluginManager.FindPluginByTypeAsync<ITelemetryConsentUpdate>(PluginResolution.DependencyOrder);

            // Pulls consent into State only if the PluginsStarted handler has already captured the
            // consent plugin; the task is not awaited.
            if (_telemetryConsentUpdate != null)
            {
                SyncTelemetryStateAsync();
            }

            Logger.Info("Event System Plug-in Activated.");
        }

        /// <summary>
        /// Returns true only when the SDK initializes and both providers exist; any exception from
        /// ClientSdk.InitClientSdkAsync is logged and turned into false.
        /// </summary>
        private async Task<bool> InitializeAsync()
        {
            try
            {
                var clientSdk = await ClientSdk.InitClientSdkAsync(_agent);
                // Because of short-circuit evaluation, the log file provider is not attempted on
                // this call if the event provider fails.
                if (!IsEventProviderInitialized(clientSdk) || !IsLogFileProviderInitialized(clientSdk))
                {
                    Logger.Error("Cannot initialize providers");
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to initialize Client SDK. {e.GetType().Name}: {e.Message}");
                return false;
            }

            return true;
        }

        private bool IsEventProviderInitialized(IPlatinumClientSdk clientSdk)
        {
            // The config check comes before the existing-provider check, so a missing install-time
            // config reports failure even if a provider already exists.
            if (_EventProviderConfig == null)
            {
                Logger.Error("Event System was not configured during install time.");
                return false;
            }

            // Repeat calls, whether from OnActivate or from PluginsStarted, reuse the provider
            // that was created first.
            if (_EventProvider != null)
            {
                return true; // It is already initialized.
            }

            Logger.Info("Initializing Event Provider.");
            try
            {
                _EventProvider = new Platinum.Events.EventProvider(_agent, clientSdk, null);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to initialize event provider.", ex);
                return false;
            }

            Logger.Debug("Event provider initialized.");
            return true;
        }

        private bool IsLogFileProviderInitialized(IPlatinumClientSdk clientSdk)
        {
            // Uses the same order as IsEventProviderInitialized: a missing install-time config
            // fails before an existing provider is considered.
            if (_FileProviderConfig == null)
            {
                Logger.Error("Log File Event System was not configured during install time.");
                return false;
            }

            if (_LogFileProvider != null)
            {
                return true; // It is already initialized.
            }

            Logger.Info("Initializing File Event Provider.");
            try
            {
                _LogFileProvider = new LogFileProvider(_agent, clientSdk, _FileProviderConfig);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to initialize file event provider", ex);
                return false;
            }

            Logger.Debug("File event provider initialized.");
            return true;
        }

        /// <summary>
        /// Handles if this implementation should deactivate
        /// </summary>
        protected override void OnDeactivate()
        {
            if (PluginSettings != null)
            {
                PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            }

            Logger.Info("Deactivated event system.");
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true)
            };
        }

        #endregion

        #region Settings

        private void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            bool updatedState;
            // Only changes to the State setting are pushed, and the setting name is compared by
            // its last part.
            if (e.Name.LastPart != nameof(Settings.State)) return;

            // A non-bool value, or a consent plugin that is missing or whose sub-agent is not
            // running, makes the handler return without pushing. An exception from the readiness
            // check itself is rethrown out of this handler.
            if (e.ValueTo is bool && IsTelemetryConsentUpdateReady())
            {
                updatedState = (bool)e.ValueTo;
            }
            else
            {
                return;
            }

            try
            {
                // The push blocks on the consent plugin while holding the lock, so Send and
                // SyncTelemetryStateAsync wait until it completes.
                lock (_syncLock)
                {
                    _telemetryConsentUpdate.UpdateTelemetryConsentAsync(updatedState, CancellationToken.None).Wait();
                    Logger.Info($"{nameof(PluginSettings_ValueChanging)}: BELVEDOR Telemetry Consent is updated to {updatedState}.");
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Failed to update BELVEDOR Telemetry Consent.";

                Logger.Error($"{nameof(PluginSettings_ValueChanging)}: {errorMessage}", ex);
                // Failures leave this event handler as an InvalidOperationException that carries
                // the original error.
                throw new InvalidOperationException(errorMessage, ex);
            }
        }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (e.Name.LastPart != nameof(Settings.State)) return;
            Logger.Debug($"Telemetry state is changed to {e.ValueTo}.");

            // Broadcasts OnEnable for true and OnDisable for false. ValueTo must be a bool here,
            // because the cast throws otherwise.
            CommandRouter.NotifyAll((bool)e.ValueTo ? TelemetryEvent.OnEnable : TelemetryEvent.OnDisable, 
                nameof(Telemetry), new List<NotificationArgument>());
        }


        /// <summary>
        /// Builds the privileged list again on each call from the tags in both configs, drops empty
        /// tags, and then matches the event with Equals. For example, tags ["x", ""] leave only "x"
        /// to compare.
        /// </summary>
        private bool IsPrivilegedEvent(Event @event)
        {
            var privilegedEvents = new List<Event>();
            if (_EventProviderConfig.PrivilegedEvents?.Any() == true)
            {
                privilegedEvents.AddRange(_EventProviderConfig.PrivilegedEvents.Cast<SimpleEvent>().Where((SimpleEvent simpleEvent) => !string.IsNullOrEmpty(simpleEvent.Tag.Value)));
            }

            if (_FileProviderConfig.Platinum.PrivilegedEvents?.Any() == true)
            {
                privilegedEvents.AddRange(_FileProviderConfig.Platinum.PrivilegedEvents.Cast<SimpleEvent>().Where((SimpleEvent simpleEvent) => !string.IsNullOrEmpty(simpleEvent.Tag.Value)));
            }

            return privilegedEvents.Find(@event.Equals) != null;
        }
        #endregion

        #region NotifyHandler

        #region TelemetrConsentUpdate
        /// <summary>
        /// Ready means that the sub-agent registered under Constants.BelvedorManagerRegistrationId
        /// reports running and that the consent plugin has been captured.
        /// </summary>
        private bool IsTelemetryConsentUpdateReady()
        {
            try
            {
                // The sub-agent query runs first and is blocked on with Result, even when the
                // consent plugin is still null.
                return ((IPluginManagerExposer)_agent).PluginManager.FindPluginByType<ISubAgentControl>().IsSubAgentRunningAsync(Constants.BelvedorManagerRegistrationId).Result
                    && _telemetryConsentUpdate != null;
            }
            catch (Exception e)
            {
                Logger.Error($"{nameof(IsTelemetryConsentUpdateReady)}: ITelemetryConsentUpdate is not ready.", e);
                // The error is logged and rethrown, so callers see the failure rather than a false
                // result.
                throw;
            }
        }

        /// <summary>
        /// Pulls consent from the consent plugin into State and broadcasts any change. Callers
        /// start this without awaiting, and the consent read and State update are wrapped so that
        /// their failures are only logged.
        /// </summary>
        private async Task SyncTelemetryStateAsync()
        {
            if (_telemetryConsentUpdate is IFrameworkPluginConditionNotification runningInfoNotifier)
            {
                var runningInfo = await runningInfoNotifier.CurrentConditionAsync();
                // Only a running condition allows the read; any other condition is logged with its
                // message.
                if (runningInfo is PluginRunningCondition)
                {
                    try
                    {
                        lock (_syncLock)
                        {
                            // The read and compare run under the same lock as the push in
                            // PluginSettings_ValueChanging, so a push and a pull do not run at the
                            // same time.
                            var isTelemetryConsentEnabled = _telemetryConsentUpdate.GetTelemetryConsentAsync().Result;
                            if (Settings.State.Value == isTelemetryConsentEnabled)
                            {
                                // This return leaves the whole method, so nothing is set or
                                // broadcast when State already matches consent.
                                return; // no need to update.
                            }

                            Settings.State.Value = isTelemetryConsentEnabled;
                            Logger.Info($"{nameof(SyncTelemetryStateAsync)}: Telemetry.State is updated to [Value: {isTelemetryConsentEnabled}].");


                            CommandRouter?.NotifyAll(isTelemetryConsentEnabled ? TelemetryEvent.OnEnable : TelemetryEvent.OnDisable,
                                nameof(Telemetry), new List<NotificationArgument>());
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"{nameof(SyncTelemetryStateAsync)}: Failed to update Telemetry.State.", e);
                    }
                }
                else
                {
                    Logger.Error($"{nameof(SyncTelemetryStateAsync)}: ITelemetryConsentUpdate plugin error: {runningInfo.Message}.");
                }
            }
        }
        /// <summary>
        /// The switch reads this plugin's own PluginStateInfo, and only the Running or Inactive
        /// states lead to a sync.
        /// </summary>
        private void TelemetryConsentUpdate_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            Logger.Debug($"{nameof(TelemetryConsentUpdate_PluginConditionChangeHandler)}: PluginState.{PluginStateInfo.State}.");

            switch (PluginStateInfo.State)
            {
                case PluginState.Running:
                case PluginState.Inactive:
                {
                    // The null check captures the sender and subscribes to consent changes only on
                    // the first qualifying call, so repeat calls do not add duplicate handlers.
                    if (_telemetryConsentUpdate == null)
                    {
                        _telemetryConsentUpdate = sender as ITelemetryConsentUpdate;
                        _telemetryConsentUpdate.TelemetryConsentChanged += TelemetryConsentUpdate_TelemetryConsentChanged;
                    }

                    // Started without awaiting; SyncTelemetryStateAsync handles its own error
                    // logging.
                    SyncTelemetryStateAsync();
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Each consent change re-reads consent through SyncTelemetryStateAsync, under the same
        /// state rule as the condition handler.
        /// </summary>
        private void TelemetryConsentUpdate_TelemetryConsentChanged(object sender, EventArgs e)
        {
            Logger.Debug($"{nameof(TelemetryConsentUpdate_TelemetryConsentChanged)}: PluginState.{PluginStateInfo.State}.");

            switch (PluginStateInfo.State)
            {
                case PluginState.Running:
                case PluginState.Inactive:
                {
                    SyncTelemetryStateAsync();
                    break;
                }
                default:
                    break;
            }
        }
        #endregion
        #endregion
    }
}
