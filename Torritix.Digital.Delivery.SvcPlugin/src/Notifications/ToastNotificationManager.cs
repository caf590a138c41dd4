/*
 * Queues entitlement toast notifications and sends them through a systray notification-request
 * plugin and a protocol URI plugin once those are available. PopEntitlementNotificationAsync
 * enqueues a notification type and calls ProcessNotificationsAsync. If the request plugin is
 * usable, that method drains the queue through SendNotificationAsync; otherwise it marks a send as
 * pending. Plugin-start events and the plugins' condition-change handlers update the usable flag,
 * and a running condition launches any pending drain. A protocol-plugin condition change also
 * drains the queue. Each send picks the Torritix Optimizer protocol entry, filters and sorts
 * active entitlements, and builds toast XML in the user's display language.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using System;
using System.Threading;
using System.Resources;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Windows.Globalization;
using BELVEDOR.Manager.Interfaces;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.Interfaces;
using System.Collections.Generic;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using System.Linq;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.D3.Core.Helpers;
using System.Globalization;

namespace Torritix.Digital.Delivery.SvcPlugin.Notifications
{
    public class ToastNotificationManager : IToastNotificationManager, IDisposable
    {
        #region Private Members

        private readonly ResourceManager resourceManager;
        private readonly IAgent agent;
        private readonly ILog log;
        /// <summary>
        /// Produces the toast XML for a culture, notification type, protocol plugin, protocol entry
        /// and entitlement list.
        /// </summary>
        private readonly IToastNotificationGenerator toastNotificationContentGenerator;

        // Manage Toast Notification properties
        private bool isNotificationPendingToSend;

        /// <summary>
        /// Set by Dispose so that a second call returns at once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set only after ProtocolPlugin_ConditionChangeHandler is attached, so
        /// RegisterProtocolPluginStateChange attaches it at most once and retries while this is
        /// false.
        /// </summary>
        private bool isProtocolPluginConditionRegistered;
        /// <summary>
        /// Reflects the last running or error condition read from the notification-request plugin;
        /// ProcessNotificationsAsync drains the queue only while this is true.
        /// </summary>
        private bool isToastNotificationPluginRequestUsable;
        /// <summary>
        /// Once set, later calls to RegisterForNotificationRequestPluginConditionChangeEventAsync
        /// return at once, so the condition of just one request plugin is read and watched.
        /// </summary>
        private bool isNotificationRequestPluginConditionChangeEventRegistered;

        /// <summary>
        /// Pending notification types in arrival order; drained by ProcessNotificationsAsync and by
        /// ProtocolPlugin_ConditionChangeHandler.
        /// </summary>
        private readonly ConcurrentQueue<ApplicationConstants.NotificationType> notificationQueue = new ConcurrentQueue<ApplicationConstants.NotificationType>();
        /// <summary>
        /// Cached protocol URI plugin, looked up lazily by RequestProtocolPlugin and looked up
        /// again by SendNotificationAsync while it is null.
        /// </summary>
        private INotificationProtocolURI protocolPlugin;
        /// <summary>
        /// The protocol plugin seen as a condition source, kept after its condition-change handler
        /// is attached.
        /// </summary>
        private IFrameworkPluginConditionNotification protocolPluginCondition;
        private readonly ID3Service _d3Service;
        /// <summary>
        /// Held while the usable flag is updated from a plugin condition and the pending send is
        /// started, so those two steps happen together.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Parsed into the second Guid handed to NewNotificationFromMetaDataAsync.
        /// </summary>
        private const string NotificationSystrayPluginId = "{827d5fed-4299-4ff0-859b-fb624a41180e}";
        /// <summary>
        /// Culture name used when no supported display language matches.
        /// </summary>
        private const string _DefaultDisplayLanguage = "en";
        #endregion

        #region Public Members
        /// <summary>
        /// A null d3Service throws ArgumentNullException, while the other dependencies are stored
        /// as given. The agent must also implement IPluginManagerExposer: the casts here subscribe
        /// to plugin start and stop events, and Dispose removes those subscriptions.
        /// </summary>
        public ToastNotificationManager(IAgent agent, ILog log, ID3Service d3Service, IToastNotificationGenerator toastNotificationXMLContent)
        {
            this.agent = agent;
            this.log = log;
            toastNotificationContentGenerator = toastNotificationXMLContent;
            _d3Service = d3Service ?? throw new ArgumentNullException(nameof(d3Service));
            resourceManager = Resource.Resources.ResourceManager;

            ((IPluginManagerExposer)agent).PluginManager.PluginsStarted += OnPluginsStarted;
            ((IPluginManagerExposer)agent).PluginManager.PluginsStopped += OnPluginsStopped;
        }

        /// <summary>
        /// Cancelled and disposed by Dispose.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource { get; } = new CancellationTokenSource();

        private CancellationToken cancellationToken => cancellationTokenSource.Token;

        /// <summary>
        /// Cancelled by StopPlugin.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        private CancellationToken CancellationToken { get; }

        /// <summary>
        /// Fixed identity for this plugin, built fresh on each call.
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = "Torritix.Digital.Delivery.NotificationPlugin",
                PluginGuid = new Guid("{1E1F9734-2456-404E-86E1-74AD6A23A77C}"),
                PluginVersion = "1.0",
                PluginApiVersion = "1.0",
                PluginDescription = "Torritix Digital Delivery Notification Plugin"
            };
        }

        /// <summary>
        /// Runs StartPlugin on the thread pool so the caller returns immediately; StartPlugin
        /// itself only writes log lines.
        /// </summary>
        public void OnStartPlugin()
        {
            log.Info("OnStartPlugin started");
            Task.Run(() => StartPlugin(), CancellationToken);
        }

        public void OnStopPlugin()
        {
            StopPlugin();
        }

        private void StartPlugin()
        {
            log.Info("StartPlugin Starting");
            log.Info("StartPlugin Started");
        }

        /// <summary>
        /// An exception from cancelling or from raising ModuleStoppingEvent is logged and not
        /// rethrown, so the closing log line is still written.
        /// </summary>
        private void StopPlugin()
        {
            log.Info("StopPlugin Stopping");
            try
            {
                CancellationTokenSource.Cancel();
                agent.RaiseEvent("ModuleStoppingEvent", this, new EventManagerArgs(null), false);
            }
            catch (Exception ex)
            {
                var message = "OnStopPlugin failed: " + ex.Message;
                log.Error(ex, message);
            }

            log.Info("StopPlugin Stopped");
        }

        /// <summary>
        /// async void event handler, so every exception is caught and logged here because none can
        /// reach the event raiser. A started INotificationResponse plugin triggers a scan for
        /// request plugins. A started protocol URI plugin triggers a protocol lookup.
        /// </summary>
        private async void OnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            try
            {
                log?.Info("OnPluginsStarted - start");
                // A missing or empty change list ends the handler without doing anything.
                if (e is null || e.ChangedPlugins is null || !e.ChangedPlugins.Any())
                {
                    return;
                }

                if (e.ChangedPlugins.OfType<INotificationResponse>().Any())
                {
                    await RequestNotificationRequestPluginTypesAsync();
                }

                if (e.ChangedPlugins.OfType<INotificationProtocolURI>().Any())
                {
                    RequestProtocolPlugin();
                }

                log?.Info("OnPluginsStarted - end");
            }

            catch (Exception ex)
            {
                log?.Error(ex, "OnPluginsStarted failed");
            }
        }

        /// <summary>
        /// Looks up every non-disabled ISystraySpecificNotificationRequest plugin and tries to
        /// subscribe to its condition changes, then looks up the protocol plugin. Errors are logged
        /// and swallowed, and the completion line is still logged.
        /// </summary>
        private async Task RequestNotificationRequestPluginTypesAsync()
        {
            log.Info("RequestNotificationRequestPluginTypesAsync started");
            try
            {
                var plugins = ((IPluginManagerExposer)agent)
                               .PluginManager.FindPluginsByType(typeof(ISystraySpecificNotificationRequest), PluginResolution.NonDisabledOnly);
                if (plugins == null || plugins.Count == 0)
                {
                    log.Info("RequestNotificationRequestPluginTypesAsync plugin is not found");
                    return;
                }

                // Plugins are handled one at a time. After the first plugin that supports
                // condition notifications has registered, the flag makes each remaining call
                // return at once.
                foreach (var plugin in plugins)
                {
                    await RegisterForNotificationRequestPluginConditionChangeEventAsync(plugin);
                }

                RequestProtocolPlugin();
            }
            catch (Exception e)
            {
                log.Error(e, "RequestNotificationRequestPluginTypesAsync error");
            }
            log.Info("RequestNotificationRequestPluginTypesAsync completed");
        }

        /// <summary>
        /// Reads the plugin's current condition once and updates the usable flag; a running
        /// condition also starts any pending send. It then subscribes to later condition changes. A
        /// plugin without condition notification support returns before the flag is set, so a later
        /// plugin can still register.
        /// </summary>
        private async Task RegisterForNotificationRequestPluginConditionChangeEventAsync(IFrameworkPlugin plugin)
        {
            if (isNotificationRequestPluginConditionChangeEventRegistered)
            {
                log.Info("RegisterForNotificationRequestPluginConditionChangeEventAsync already registered");
                return;
            }
            log.Info("RegisterForNotificationRequestPluginConditionChangeEventAsync started");
            if (!(plugin is IFrameworkPluginConditionNotification conditionNotificationPlugin))
            {
                return;
            }

            // The condition is awaited before taking the lock, because a lock body cannot contain
            // an await.
            var pluginCondition = await conditionNotificationPlugin.CurrentConditionAsync();
            log.Debug("The PluginCondition is " + pluginCondition.Message);
            lock (lockObject)
            {
                // Conditions other than error or running leave the usable flag unchanged.
                if (pluginCondition is PluginErrorCondition)
                {
                    log.Info("RegisterForNotificationRequestPluginConditionChangeEventAsync - Plugin is in an error condition");
                    isToastNotificationPluginRequestUsable = false;
                }

                else if (pluginCondition is PluginRunningCondition)
                {
                    log.Info("RegisterForNotificationRequestPluginConditionChangeEventAsync - Plugin is in a running condition");
                    isToastNotificationPluginRequestUsable = true;
                    // Runs inside the lock, so the pending flag is checked and cleared in the same
                    // step as the usable flag update.
                    SendNotificationIfPending();
                }
            }

            log.Info("RegisterForNotificationRequestPluginConditionChangeEventAsync Registering for Framework_NotificationRequestPluginConditionChangeHandler");

            conditionNotificationPlugin.PluginConditionChangeHandler += Framework_NotificationRequestPluginConditionChangeHandler;
            isNotificationRequestPluginConditionChangeEventRegistered = true;
        }

        /// <summary>
        /// Handles condition changes of the registered request plugin. It blocks on the
        /// asynchronous condition read because this event handler is synchronous.
        /// </summary>
        private void Framework_NotificationRequestPluginConditionChangeHandler(object sender, EventArgs e)
        {
            log.Info("Framework_NotificationRequestPluginConditionChangeHandler started");
            if (!(sender is IFrameworkPluginConditionNotification conditionNotificationPlugin))
            {
                return;
            }
            var pluginCondition = conditionNotificationPlugin.CurrentConditionAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            // Only a running condition goes on to mark the plugin usable and flush pending
            // notifications; any other condition returns with the flag unchanged.
            if (!(pluginCondition is PluginRunningCondition))
            {
                return;
            }

            lock (lockObject)
            {
                if (pluginCondition is PluginErrorCondition)
                {
                    log.Info("Framework_NotificationRequestPluginConditionChangeHandler - Plugin is in an error condition");
                    isToastNotificationPluginRequestUsable = false;
                }

                else if (pluginCondition is PluginRunningCondition)
                {
                    log.Info("Framework_NotificationRequestPluginConditionChangeHandler - Plugin is in a running condition");
                    isToastNotificationPluginRequestUsable = true;
                    SendNotificationIfPending();
                }
            }
        }

        /// <summary>
        /// Returns true when a protocol plugin is already cached or is found now. On a miss it
        /// calls RegisterProtocolPluginStateChange, which repeats the lookup and attaches a
        /// condition-change handler if the plugin turns up there.
        /// </summary>
        private bool RequestProtocolPlugin()
        {
            if (protocolPlugin is null)
            {
                protocolPlugin = ((IPluginManagerExposer)agent).PluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.NonDisabledOnly) as INotificationProtocolURI;

                if (protocolPlugin is null)
                {
                    RegisterProtocolPluginStateChange();
                    log.Info("RequestProtocolPlugin failed: INotificationProtocolURI plugin not found");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds and submits one toast for the given type and returns the new notification id. It
        /// returns Guid.Empty when the request, the protocol plugin or the protocol entry is
        /// missing, or when any step throws.
        /// </summary>
        private async Task<Guid> SendNotificationAsync(ISystraySpecificNotificationRequest request, ApplicationConstants.NotificationType notificationType, string user = null)
        {
            try
            {
                //if not protocol plugin not found before, try again.
                if (protocolPlugin is null)
                {
                    RequestProtocolPlugin();
                }
                if (request is null)
                {
                    log.Info("SendNotificationAsync - Failed to get NotificationRequest");
                    return Guid.Empty;
                }

                if (protocolPlugin is null)
                {
                    log.Info("SendNotificationAsync - Failed to get NotificationProtocolURI");
                    return Guid.Empty;
                }

                // Looks for the installed protocol entry named Torritix Optimizer; no match ends
                // the send with Guid.Empty.
                var protocolInfo = await GetAppProtocolUriAsync(protocolPlugin, "Torritix Optimizer");
                if (protocolInfo is null)
                {
                    log.Info("SendNotificationAsync - Failed to get NotificationProtocolURI");
                    return Guid.Empty;
                }

                // Retrieve the filtered and ordered entitlements
                var entitlements = await _d3Service.GetEntitlementsAsync(WhichEntitlements.ALL);

                // Keeps entitlements with status Available, NotStarted, Downloading or InProgress,
                // ordered by AppTitle. For example, B (Available), A (Downloading) and C (any
                // other status) give the list A, B.
                var filteredOrderedEntitlements = entitlements
                    .Where(entitlement => entitlement.Status == EntitlementStatus.Available ||
                                          entitlement.Status == EntitlementStatus.NotStarted ||
                                          entitlement.Status == EntitlementStatus.Downloading ||
                                          entitlement.Status == EntitlementStatus.InProgress)
                                      .OrderBy(x => x.AppTitle)
                                      .ToList();

                var titleNotificationData = await GetEntitlementNotificationWithMetaDataAsync(notificationType, protocolPlugin, protocolInfo, filteredOrderedEntitlements);

                // Both values of the notification duration are set to the local time now plus 60
                // minutes.
                Guid returnGuid = await request.NewNotificationFromMetaDataAsync(new Guid("{09248060-B051-4CFA-9062-DB8CF3080118}"),
                    new Guid(NotificationSystrayPluginId), titleNotificationData,
                    new NotificationDuration(DateTime.Now.AddMinutes(60), DateTime.Now.AddMinutes(60)), user,
                    NotificationPriority.Normal, CancellationToken);

                if (!string.IsNullOrEmpty(returnGuid.ToString()))
                {
                    NotificationStore.Add(returnGuid, notificationType);
                    // After the id is recorded, the entitlements are requested again with REFRESH,
                    // and that result is not used.
                    await _d3Service.GetEntitlementsAsync(WhichEntitlements.REFRESH);
                }

                log.Info($"NewNotificationFromMetaDataAsync created with {returnGuid}");
                return returnGuid;
            }
            catch (Exception ex)
            {
                log.Error(ex, "SendNotificationAsync error");
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Builds a CultureInfo from the first tag in the Windows user's preferred languages.
        /// </summary>
        private static CultureInfo GetUICultureFromPreferredLanguages()
        {
            var language = new Language(Windows.System.UserProfile.GlobalizationPreferences.Languages.FirstOrDefault());
            if (language != null)
            {
                return new CultureInfo(language.LanguageTag);
            }
            return new CultureInfo(_DefaultDisplayLanguage);
        }

        /// <summary>
        /// Get the language to display in the system dialog.
        /// </summary>
        public CultureInfo GetDisplayLanguageForSystemDialog(CultureInfo language)
        {
            // Names are matched ignoring case. The loop walks from the given culture up through
            // its parents until a supported name matches, stops at the invariant culture, and
            // returns en if nothing matched. For example, de-AT is not listed but its parent de
            // is, so de is returned. For en-US the loop checks en-US and then en, finds neither,
            // and returns en.
            var supportedLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "de", "es", "es-ES", "fr", "ja", "ko", "pt-BR", "zh-Hans", "zh-Hant"
            };
            do
            {
                if (supportedLanguages.Contains(language.Name))
                {
                    log.Debug("GetDisplayLanguageForSystemDialog language.Name: " + language.Name);
                    return language;
                }
                log.Debug($"GetDisplayLanguageForSystemDialog language: {language}, language.Name: {language.Name}");
                language = language.Parent;
            }
            while (language != CultureInfo.InvariantCulture);

            // If no matching language is found, return the default language
            return new System.Globalization.CultureInfo(_DefaultDisplayLanguage);
        }

        /// <summary>
        /// Chooses the display culture as the logged-in user, then generates toast XML for that
        /// culture. The XML serves both as the default payload and as the single entry of the
        /// localized map.
        /// </summary>
        private async Task<LocaleNewNotificationFromMetaData> GetEntitlementNotificationWithMetaDataAsync(ApplicationConstants.NotificationType notificationType,
                            INotificationProtocolURI protocolPlugin, ProtocolInformation info, List<EntitlementInfo> entitlementInfos)
        {
            var localizedXmlPayload = new Dictionary<CultureInfo, string>();
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The preferred languages are read while impersonating the logged-in user.
            // currentCulture starts as the thread's culture and keeps that value unless the block
            // replaces it.
            ImpersonationHelper.RunImpersonated(() =>
            {
                // The intent of this code block is to get the current UI language of the logged in user.
                currentCulture = GetUICultureFromPreferredLanguages();
                currentCulture = GetDisplayLanguageForSystemDialog(currentCulture);
            }, "CurrentUICulture", log);

            log.Debug($"Current Culture : {currentCulture}, name: {currentCulture.Name}");

            // A null culture falls back to en before the XML is generated.
            if (currentCulture is null)
            {
                currentCulture = new System.Globalization.CultureInfo("en");
            }
            // The generator is called separately for the default XML and for the localized entry,
            // with identical arguments.
            string defaultXml = await toastNotificationContentGenerator.GenerateToastNotificationXmlAsync(currentCulture, notificationType, protocolPlugin, info, entitlementInfos);

            localizedXmlPayload[currentCulture] = await toastNotificationContentGenerator.GenerateToastNotificationXmlAsync(currentCulture, notificationType, protocolPlugin, info, entitlementInfos);

            return new LocaleNewNotificationFromMetaData(defaultXml, localizedXmlPayload, null, null);
        }

        /// <summary>
        /// Looks up the protocol plugin again and overwrites the cached one. If the plugin supports
        /// condition notifications, it attaches ProtocolPlugin_ConditionChangeHandler and sets the
        /// flag. If the plugin is missing or lacks that support, the flag stays false and a later
        /// call tries again.
        /// </summary>
        private void RegisterProtocolPluginStateChange()
        {
            if (!isProtocolPluginConditionRegistered)
            {
                protocolPlugin = ((IPluginManagerExposer)agent).PluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.NonDisabledOnly) as INotificationProtocolURI;
                protocolPluginCondition = protocolPlugin as IFrameworkPluginConditionNotification;
                if (protocolPluginCondition is null)
                {
                    return;
                }
                protocolPluginCondition.PluginConditionChangeHandler += ProtocolPlugin_ConditionChangeHandler;

                isProtocolPluginConditionRegistered = true;
            }
        }

        /// <summary>
        /// async void handler for protocol-plugin condition changes. It takes the first request
        /// plugin and sends each queued type through it without checking the usable flag. Failures,
        /// including a missing request plugin, are logged, and any types not yet dequeued stay
        /// queued.
        /// </summary>
        private async void ProtocolPlugin_ConditionChangeHandler(object sender, EventArgs e)
        {
            // Gets called when the protocol plugin condition changes
            try
            {
                var plugin = ((IPluginManagerExposer)agent).PluginManager.FindPluginsByType(typeof(ISystraySpecificNotificationRequest), PluginResolution.NonDisabledOnly).FirstOrDefault();

                if (!(plugin is ISystraySpecificNotificationRequest notificationRequester))
                {
                    throw new InvalidOperationException("Notification plugin is null");
                }

                // Each type removed here is gone from the queue, even if its send returns
                // Guid.Empty.
                while (notificationQueue.TryDequeue(out var notificationType))
                {
                    _ = await SendNotificationAsync(notificationRequester, notificationType);
                }
            }
            catch (Exception ex)
            {
                var message = "ProtocolPlugin_ConditionChangeHandler failed: " + ex.Message;
                log.Error(ex, message);
            }
        }

        /// <summary>
        /// Returns the first installed protocol entry whose DefaultApplicationName equals appName
        /// exactly with ordinal, case-sensitive comparison. It returns null when the plugin is
        /// null, the name is null or empty, or no entry matches.
        /// </summary>
        private static async Task<ProtocolInformation> GetAppProtocolUriAsync(INotificationProtocolURI plugin, string appName)
        {
            ProtocolInformation protocolInformation = null;
            if (plugin != null && !string.IsNullOrEmpty(appName))
            {
                var protocolInformationList = await plugin.GetInstalledProtocolURIs();
                protocolInformation = protocolInformationList.Find(p => p.DefaultApplicationName == appName);
            }

            return protocolInformation;
        }

        /// <summary>
        /// Called under lockObject from the condition checks. It schedules a background drain only
        /// when a send was deferred, and it clears the flag right after scheduling.
        /// </summary>
        private void SendNotificationIfPending()
        {
            if (isNotificationPendingToSend)
            {
                log.Info("plugin is in running condition");
                Task.Run(ProcessNotificationsAsync, CancellationToken);
                isNotificationPendingToSend = false;
            }
        }

        /// <summary>
        /// Takes the first request plugin, and First throws when there is none, which is logged.
        /// When the plugin is usable it drains the whole queue in order. Otherwise it marks a send
        /// as pending so that a later running condition triggers the drain.
        /// </summary>
        private async Task ProcessNotificationsAsync()
        {
            log?.Info("ProcessNotificationsAsync started");
            try
            {
                var plugin = (await ((IPluginManagerExposer)agent).PluginManager.FindPluginsByTypeAsync(typeof(ISystraySpecificNotificationRequest), PluginResolution.NonDisabledOnly)).First();

                if (plugin is ISystraySpecificNotificationRequest notificationRequester)
                {
                    if (!isToastNotificationPluginRequestUsable)
                    {
                        // Not awaited. If the condition read completes synchronously, the flag may
                        // already be set at the next check; otherwise the send waits for the
                        // condition handler.
                        _ = RegisterForNotificationRequestPluginConditionChangeEventAsync(notificationRequester);
                    }

                    if (isToastNotificationPluginRequestUsable)
                    {
                        log?.Info("ProcessNotificationsAsync Notification request and protocol URI plugin is available");
                        while (notificationQueue.TryDequeue(out var notificationType))
                        {
                            _ = await SendNotificationAsync(notificationRequester, notificationType);
                        }

                        isNotificationPendingToSend = false;
                    }
                    else
                    {
                        log?.Info("ProcessNotificationsAsync Notification request and protocol URI plugin is not available");
                        isNotificationPendingToSend = true;
                    }
                }
                else
                {
                    isNotificationPendingToSend = true;
                }
            }
            catch (Exception ex)
            {
                log?.Error(ex, "ProcessNotificationsAsync failed");
            }
        }

        /// <summary>
        /// Entry point for callers: queues the type and processes the queue at once. The type stays
        /// queued while the request plugin is not usable.
        /// </summary>
        public async Task PopEntitlementNotificationAsync(ApplicationConstants.NotificationType notificationType)
        {
            notificationQueue.Enqueue(notificationType);
            await ProcessNotificationsAsync();
        }

        /// <summary>
        /// Detaches the request-plugin condition handler from each stopped INotificationResponse
        /// plugin; the registered and usable flags keep their values.
        /// </summary>
        private void OnPluginsStopped(object sender, PluginsStoppedEventArgs e)
        {
            log?.Info("OnPluginsStopped started");
            foreach (INotificationResponse plugin in e.ChangedPlugins.OfType<INotificationResponse>())
            {
                UnRegisterForPluginConditionChangeEvent(plugin);
            }
        }

        /// <summary>
        /// Plugins without condition notification support are only logged.
        /// </summary>
        private void UnRegisterForPluginConditionChangeEvent(IFrameworkPlugin plugin)
        {
            log?.Info("UnRegisterForPluginConditionChangeEvent started");

            if (plugin is IFrameworkPluginConditionNotification conditionNotificationPlugin)
            {
                conditionNotificationPlugin.PluginConditionChangeHandler -= Framework_NotificationRequestPluginConditionChangeHandler;
            }
            else
            {
                log?.Info("Plugin does not support condition notifications.");
            }
        }

        /// <summary>
        /// Standard dispose pattern; finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels and disposes the lower-case token source and detaches the plugin start and stop
        /// handlers; after the first call, later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                log?.Trace("Dispose lockObject Disposed.");

                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();

                // Avoid receiving new events
                ((IPluginManagerExposer)agent).PluginManager.PluginsStarted -= OnPluginsStarted;
                ((IPluginManagerExposer)agent).PluginManager.PluginsStopped -= OnPluginsStopped;
                log?.Trace("Dispose UnregisteredForEvent called.");
            }

            disposed = true;
        }

        #endregion
    }
}
