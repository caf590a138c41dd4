/*
 * Exposes the ITitanNotification calls inside an agent by forwarding each one to another plugin
 * that the plugin manager finds as ISystraySpecificNotificationRequest. On start it hooks
 * PluginsStarted and tries to locate that plugin; if the object found also implements
 * IFrameworkPluginConditionNotification, it subscribes to its condition changes and queries the
 * current condition on a background task. That query copies a running or error condition into this
 * plugin's PluginCondition and sets the usable flag to match, with both writes made under one
 * lock. Each public method logs the call and forwards it, with the fixed SystrayAppId and Normal
 * priority, only when the target exists, PluginCondition is running and the flag is true.
 * Otherwise the method completes at once with Guid.Empty or a completed task. Dispose unhooks the
 * PluginsStarted handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.UUE.CoreInterfaces;
using BELVEDOR.Manager.Interfaces;

namespace Torritix.UUE.CoreSubAgent
{
    /// <summary>
    /// The attributes register the plugin with the same ID, name and version as the constants
    /// below, publish ITitanNotification through PublishedUnelevatedInterface, and declare a
    /// dependency on another plugin ID at this same version with dynamic resolving allowed;
    /// SupportedOSPlatform marks the whole type as Windows-only for platform analyzers.
    /// </summary>
    [PluginAttribute("0171C790-0D98-47B5-9344-9E5265F832AD", "NotificationPlugin", PluginOrderGroupType.IndependentPluginNoReportServ, Version = PluginVersion)]
    [DescriptorAttribute(Description = PluginDescription)]
    [PublisherAttribute(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedUnelevatedInterface(typeof(ITitanNotification))]
    [PluginRequires(Id = "{796becec-fd5a-450e-87e7-fad20cf2ea12}", Version = PluginVersion, AllowDynamicResolving = true)]
    [SupportedOSPlatform("windows")]
    public class NotificationPlugin : BaseAgentPlugin, ITitanNotification
    {
        /// <summary>
        /// The ID and name repeat the literal values given to PluginAttribute above, so a change
        /// must be made in both places to keep them in step.
        /// </summary>
        private const string PluginId = "0171C790-0D98-47B5-9344-9E5265F832AD";
        /// <summary>
        /// PluginName opens the text of every entry logged by the ITitanNotification methods, so
        /// renaming it changes what those entries say.
        /// </summary>
        private const string PluginName = "NotificationPlugin";
        /// <summary>
        /// PluginVersion feeds both the PluginAttribute and the PluginRequires attribute, so
        /// raising it also raises the version this plugin demands of its dependency.
        /// </summary>
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// The description and the three publisher constants that follow are passed only as
        /// attribute arguments on the class and are not read by any method here.
        /// </summary>
        private const string PluginDescription = "Use this plugin to send the notifications from RalveZa";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://www.torritix.example";
        private const string PublisherSupport = "This plugin implements ITitanNotifications";

        /// <summary>
        /// Default constructor for the plug-in. Called by the plug-in manager when plug-in is to be instantiated.
        /// </summary>
        /// <param name="agent"> The agent requesting the plugin.</param>
        public NotificationPlugin(IAgent agent) : base(agent, PluginLogId)
        {
            // The base constructor has already received the same agent by the time this check
            // runs; the stored reference is what OnPluginStarting,
            // InitializeNotificationManagerSubAgent and Dispose later use to reach
            // agent.PluginManager.
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
            // The log is created under PluginLogId with a null second argument; every later use
            // goes through _log?, so the methods keep working if CreateLog hands back null.
            _log = agent.CreateLog(PluginLogId, null);
        }
  
        /// <summary>
        /// Startup hooks the event first and then looks up the target, so a notification-request
        /// plugin that starts after this one still reaches InitializeNotificationManagerSubAgent
        /// through PluginManager_PluginsStarted; if the lookup here succeeds, the later call
        /// returns at its first check.
        /// </summary>
        protected override void OnPluginStarting()
        {
            _agent.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
            // The direct call covers a target that is already present when this plugin starts. It
            // does not wait for the condition query it launches, so the forwarding gates stay
            // closed until that background task reports a running condition.
            InitializeNotificationManagerSubAgent();
        }
        /// <summary>
        /// ITitanNotification.NewNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeBodyParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotificationForAllSids(Guid pluginId,
                                                    LocaleBodyParameters localeBodyParameters,
                                                    NotificationDuration notificationDuration,
                                                    CancellationToken cancellationToken)
        {
            // Logging comes before the gate, so a call shows in the log even when it is then
            // dropped and answered with Guid.Empty.
            _log?.Info($"{PluginName} - {nameof(NewNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // All three parts must hold: a located target, PluginCondition being
            // PluginRunningCondition, and the usable flag. GetNotificationRequestCondition sets
            // the last two together, so right after start, while the flag still has its default
            // false, this check fails even if the target was found.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The target's task is returned without awaiting, so its result, exceptions and
                // cancellation reach the caller unchanged; SystrayAppId is put in as the second
                // argument and priority is fixed at Normal, so a caller can choose neither.
                return _notificationRequest.NewNotificationForAllSidsAsync(pluginId,
                                                                           SystrayAppId,
                                                                           localeBodyParameters,
                                                                           notificationDuration,
                                                                           NotificationPriority.Normal,
                                                                           cancellationToken);
            }
            // Guid.Empty tells the caller that nothing was forwarded; it is returned as an
            // already-completed task, not as an exception.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewNotification implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeBodyParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotification(Guid pluginId,
                                          LocaleBodyParameters localeBodyParameters,
                                          NotificationDuration notificationDuration,
                                          string sid,
                                          CancellationToken cancellationToken)
        {
            // Only pluginId goes into the log line; the sid that picks the target user is not
            // recorded.
            _log?.Info($"{PluginName} - {nameof(NewNotification)} - Initiated - PluginId - {pluginId}");

            // This is the same three-part gate as in every other forwarding method. No shared
            // helper holds it, so a change to the availability rule has to be repeated in each
            // method.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The sid is passed through as given, with no check here for null or empty; it
                // goes after notificationDuration and before the fixed Normal priority.
                return _notificationRequest.NewNotificationAsync(pluginId,
                                                                 SystrayAppId,
                                                                 localeBodyParameters,
                                                                 notificationDuration,
                                                                 sid,
                                                                 NotificationPriority.Normal,
                                                                 cancellationToken);
            }
            // When the gate fails, the caller gets a completed task holding Guid.Empty, the same
            // fallback as the all-SIDs variant.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewNotificationWithButtonsForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewNotificationWithButtonsParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotificationWithButtonsForAllSids(Guid pluginId,
                                                               LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters,
                                                               NotificationDuration notificationDuration,
                                                               CancellationToken cancellationToken)
        {
            // The log entry uses nameof, so it follows the method name if the method is renamed.
            _log?.Info($"{PluginName} - {nameof(NewNotificationWithButtonsForAllSids)} - Initiated - PluginId - {pluginId}");

            // Example: if the last condition query returned PluginErrorCondition, PluginCondition
            // holds that error and the flag is false, so this call returns Guid.Empty even though
            // _notificationRequest is set.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The button parameters object is handed over untouched; this method neither reads
                // nor validates it.
                return _notificationRequest.NewNotificationWithButtonsForAllSidsAsync(pluginId,
                                                                                      SystrayAppId,
                                                                                      localeNewNotificationWithButtonsParameters,
                                                                                      notificationDuration,
                                                                                      NotificationPriority.Normal,
                                                                                      cancellationToken);
            }
            // The fallback is a completed Task<Guid> and not a faulted one, so awaiting callers
            // continue normally and must test for Guid.Empty themselves.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewNotificationWithButtons implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewNotificationWithButtonsParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotificationWithButtons(Guid pluginId,
                                                     LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters,
                                                     NotificationDuration notificationDuration,
                                                     string sid,
                                                     CancellationToken cancellationToken)
        {
            // The per-user button variant logs in the same format as its all-SIDs counterpart, so
            // the method name is the only way to tell the two entries apart.
            _log?.Info($"{PluginName} - {nameof(NewNotificationWithButtons)} - Initiated - PluginId - {pluginId}");

            // The gate reads two fields that the background condition task writes, and it does not
            // take _pluginConditionLock.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The argument order is pluginId, SystrayAppId, parameters, duration, sid,
                // priority, token; this order differs from the public signature, where sid comes
                // right before the token.
                return _notificationRequest.NewNotificationWithButtonsAsync(pluginId,
                                                                            SystrayAppId,
                                                                            localeNewNotificationWithButtonsParameters,
                                                                            notificationDuration,
                                                                            sid,
                                                                            NotificationPriority.Normal,
                                                                            cancellationToken);
            }
            // A failed gate yields Guid.Empty here as well, so every creating method shares one
            // "not sent" value.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewProgressBarNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewProgressBarParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewProgressBarNotificationForAllSids(Guid pluginId,
                                                               LocaleNewProgressBarParameters localeNewProgressBarParameters,
                                                               NotificationDuration notificationDuration,
                                                               CancellationToken cancellationToken)
        {
            // The progress-bar variants follow the same log, gate and forward pattern; only the
            // parameters type and the target method differ.
            _log?.Info($"{PluginName} - {nameof(NewProgressBarNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // If the target object was found but does not report conditions, no condition query
            // ever runs, the flag keeps its default false, and this gate stays closed for the life
            // of the plugin.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The returned Guid is produced by the target;
                // UpdateProgressBarNotificationForAllSids later takes it back as notificationId.
                return _notificationRequest.NewProgressBarNotificationForAllSidsAsync(pluginId,
                                                                                      SystrayAppId,
                                                                                      localeNewProgressBarParameters,
                                                                                      notificationDuration,
                                                                                      NotificationPriority.Normal,
                                                                                      cancellationToken);
            }
            // Without forwarding there is no progress bar to update later, and the caller learns
            // this only from the Guid.Empty result.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewProgressBarNotification implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewProgressBarParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewProgressBarNotification(Guid pluginId,
                                                    LocaleNewProgressBarParameters localeNewProgressBarParameters,
                                                    NotificationDuration notificationDuration,
                                                    string sid,
                                                    CancellationToken cancellationToken)
        {
            // Per-user progress-bar creation logs the requesting pluginId, not the sid.
            _log?.Info($"{PluginName} - {nameof(NewProgressBarNotification)} - Initiated - PluginId - {pluginId}");

            // PluginCondition is tested with a type pattern, so a null condition or any type other
            // than PluginRunningCondition fails the check.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid comes after notificationDuration in the forwarded call, as in the other
                // per-user creating methods.
                return _notificationRequest.NewProgressBarNotificationAsync(pluginId,
                                                                            SystrayAppId,
                                                                            localeNewProgressBarParameters,
                                                                            notificationDuration,
                                                                            sid,
                                                                            NotificationPriority.Normal,
                                                                            cancellationToken);
            }
            // The fallback matches the all-SIDs progress-bar method: an already-completed task
            // with Guid.Empty.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewProgressBarNotificationWithButtonsForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewProgressBarWithButtonsParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewProgressBarNotificationWithButtonsForAllSids(Guid pluginId,
                                                                          LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters,
                                                                          NotificationDuration notificationDuration,
                                                                          CancellationToken cancellationToken)
        {
            // Each of the 24 interface methods in this class writes exactly one Info entry before
            // its gate.
            _log?.Info($"{PluginName} - {nameof(NewProgressBarNotificationWithButtonsForAllSids)} - Initiated - PluginId - {pluginId}");

            // The three conditions are joined with &&, so when _notificationRequest is null the
            // later checks are skipped.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The combined progress-bar and button parameters go through as a single object;
                // the fixed Normal priority still comes after the duration.
                return _notificationRequest.NewProgressBarNotificationWithButtonsForAllSidsAsync(pluginId,
                                                                                                 SystrayAppId,
                                                                                                 localeNewProgressBarWithButtonsParameters,
                                                                                                 notificationDuration,
                                                                                                 NotificationPriority.Normal,
                                                                                                 cancellationToken);
            }
            // Guid.Empty again marks a call that was not forwarded.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewProgressBarNotificationWithButtons implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="localeNewProgressBarWithButtonsParameters"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewProgressBarNotificationWithButtons(Guid pluginId,
                                                                LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters,
                                                                NotificationDuration notificationDuration,
                                                                string sid,
                                                                CancellationToken cancellationToken)
        {
            // The log entry is written even if cancellationToken is already cancelled, because the
            // token is not looked at before forwarding.
            _log?.Info($"{PluginName} - {nameof(NewProgressBarNotificationWithButtons)} - Initiated - PluginId - {pluginId}");

            // The gate is re-checked on every call, so a target that later reports a running
            // condition starts receiving calls without this plugin being restarted.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The token is passed only to the target; this method does no cancellation
                // handling of its own.
                return _notificationRequest.NewProgressBarNotificationWithButtonsAsync(pluginId,
                                                                                       SystrayAppId,
                                                                                       localeNewProgressBarWithButtonsParameters,
                                                                                       notificationDuration,
                                                                                       sid,
                                                                                       NotificationPriority.Normal,
                                                                                       cancellationToken);
            }
            // The fallback for the per-user progress-bar-with-buttons method is the same completed
            // Guid.Empty task.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.UpdateProgressBarNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param> 
        /// <param name="notificationId">The ID of the notification to be updated.</param>
        /// <param name="localeUpdateProgressBarParameters"></param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateProgressBarNotificationForAllSids(Guid pluginId,
                                                            Guid notificationId,
                                                            LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters,
                                                            CancellationToken cancellationToken)
        {
            // The update and remove methods return a plain Task, so a dropped call leaves nothing
            // for the caller to inspect apart from the log entry.
            _log?.Info($"{PluginName} - {nameof(UpdateProgressBarNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // With the gate closed, an update aimed at a notification created earlier is discarded
            // without any error.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // notificationId is placed after SystrayAppId, so the target receives the fixed
                // application ID ahead of the notification being updated.
                return _notificationRequest.UpdateProgressBarNotificationForAllSidsAsync(pluginId,
                                                                                         SystrayAppId,
                                                                                         notificationId,
                                                                                         localeUpdateProgressBarParameters,
                                                                                         NotificationPriority.Normal,
                                                                                         cancellationToken);
            }
            // Task.CompletedTask is returned when the gate fails, so an awaiting caller cannot
            // tell a dropped update from one that was forwarded and finished.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.UpdateProgressBarNotification implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param> 
        /// <param name="notificationId">The ID of the notification to be updated.</param>
        /// <param name="localeUpdateProgressBarParameters"></param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateProgressBarNotification(Guid pluginId,
                                                  Guid notificationId,
                                                  LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters,
                                                  string sid,
                                                  CancellationToken cancellationToken)
        {
            // Only pluginId is logged; the notificationId being updated does not appear in the
            // entry.
            _log?.Info($"{PluginName} - {nameof(UpdateProgressBarNotification)} - Initiated - PluginId - {pluginId}");

            // The rule is the same as for creation: target found, PluginCondition running, and
            // flag true.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The per-user update sends pluginId, SystrayAppId, notificationId, parameters,
                // sid, priority and token, in that order.
                return _notificationRequest.UpdateProgressBarNotificationAsync(pluginId,
                                                                               SystrayAppId,
                                                                               notificationId,
                                                                               localeUpdateProgressBarParameters,
                                                                               sid,
                                                                               NotificationPriority.Normal,
                                                                               cancellationToken);
            }
            // A failed gate yields a completed task with no indication of failure.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.RemoveNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="notificationId">The ID of the notification to be removed.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task RemoveNotificationForAllSids(Guid pluginId,
                                                Guid notificationId,
                                                CancellationToken cancellationToken)
        {
            // Removal logs like the other methods, so a remove that is later dropped still leaves
            // an entry.
            _log?.Info($"{PluginName} - {nameof(RemoveNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // If the target has gone into an error condition since the notification was created,
            // this removal is not forwarded.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // Removal for all users takes no parameters object; only the two IDs, the fixed
                // priority and the token go through.
                return _notificationRequest.RemoveNotificationForAllSidsAsync(pluginId,
                                                                              SystrayAppId,
                                                                              notificationId,
                                                                              NotificationPriority.Normal,
                                                                              cancellationToken);
            }
            // Nothing is forwarded when the gate fails, and the caller still gets a completed
            // task.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.RemoveNotification implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="notificationId">The ID of the notification to be removed.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task RemoveNotification(Guid pluginId,
                                       Guid notificationId,
                                       string sid,
                                       CancellationToken cancellationToken)
        {
            // Per-user removal logs the pluginId only.
            _log?.Info($"{PluginName} - {nameof(RemoveNotification)} - Initiated - PluginId - {pluginId}");

            // The same three-part availability check guards removal.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid comes after notificationId and before the priority in the forwarded removal.
                return _notificationRequest.RemoveNotificationAsync(pluginId,
                                                                    SystrayAppId,
                                                                    notificationId,
                                                                    sid,
                                                                    NotificationPriority.Normal,
                                                                    cancellationToken);
            }
            // As with the other void-style methods, a dropped removal finishes quietly.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.NewNotificationFromMetaDataForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="localeNewNotificationFromMetaData"></param>
        /// <param name="notificationDuration"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotificationFromMetaDataForAllSids(Guid pluginId,
                                                               LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData,
                                                               NotificationDuration notificationDuration,
                                                               CancellationToken cancellationToken)
        {
            // The metadata-based methods are routed the same way as the plain ones; only the
            // parameters type differs.
            _log?.Info($"{PluginName} - {nameof(NewNotificationFromMetaDataForAllSids)} - Initiated - PluginId - {pluginId}");

            // A Guid.Empty result from this method means the gate blocked the call, not that the
            // metadata was rejected.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The metadata object is passed as is; any interpretation of it happens in the
                // target plugin.
                return _notificationRequest.NewNotificationFromMetaDataForAllSidsAsync(pluginId,
                                                                                       SystrayAppId,
                                                                                       localeNewNotificationFromMetaData,
                                                                                       notificationDuration,
                                                                                       NotificationPriority.Normal,
                                                                                       cancellationToken);
            }

            // The fallback ID is Guid.Empty, the same as for the other creating methods.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewNotificationFromMetaData implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="localeNewNotificationFromMetaData"></param>
        /// <param name="notificationDuration"></param>
        /// <param name="sid"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewNotificationFromMetaData(Guid pluginId,
                                                       LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData,
                                                       NotificationDuration notificationDuration,
                                                       string sid,
                                                       CancellationToken cancellationToken)
        {
            // Only pluginId appears in the log entry, not the sid or any metadata.
            _log?.Info($"{PluginName} - {nameof(NewNotificationFromMetaData)} - Initiated - PluginId - {pluginId}");

            // The gate depends on state set asynchronously, so a call made just after start can
            // fail here even when the target is healthy.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The forwarded order is pluginId, SystrayAppId, metadata, duration, sid,
                // priority, token.
                return _notificationRequest.NewNotificationFromMetaDataAsync(pluginId,
                                                                             SystrayAppId,
                                                                             localeNewNotificationFromMetaData,
                                                                             notificationDuration,
                                                                             sid,
                                                                             NotificationPriority.Normal,
                                                                             cancellationToken);
            }

            // When nothing is forwarded, an already-completed Guid.Empty task is returned.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.UpdateNotificationFromMetaDataForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="localeUpdateNotificationFromMetaData"></param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateNotificationFromMetaDataForAllSids(Guid pluginId,
                                                              Guid notificationId,
                                                              LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData,
                                                              CancellationToken cancellationToken)
        {
            // Updating from metadata logs in the common format, naming the method and the
            // requesting pluginId.
            _log?.Info($"{PluginName} - {nameof(UpdateNotificationFromMetaDataForAllSids)} - Initiated - PluginId - {pluginId}");

            // This update is forwarded only while the stored condition is running and the flag is
            // true.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // notificationId goes before the metadata object, matching the order in the public
                // signature.
                return _notificationRequest.UpdateNotificationFromMetaDataForAllSidsAsync(pluginId,
                                                                                           SystrayAppId,
                                                                                           notificationId,
                                                                                           localeUpdateNotificationFromMetaData,
                                                                                           NotificationPriority.Normal,
                                                                                           cancellationToken);
            }
            // The fallback is a completed task with no result.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.UpdateNotificationFromMetaData implementation.
        /// </summary>
        /// <param name="pluginId">The aumid of the requestor.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="localeUpdateNotificationFromMetaData"></param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateNotificationFromMetaData(Guid pluginId,
                                                    Guid notificationId,
                                                    LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData,
                                                    string sid,
                                                    CancellationToken cancellationToken)
        {
            // The per-user metadata update logs in the same way as the all-users variant.
            _log?.Info($"{PluginName} - {nameof(UpdateNotificationFromMetaData)} - Initiated - PluginId - {pluginId}");

            // This is the same availability check as every other forwarding method.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid follows the metadata object and comes before the fixed Normal priority.
                return _notificationRequest.UpdateNotificationFromMetaDataAsync(pluginId,
                                                                                SystrayAppId,
                                                                                notificationId,
                                                                                localeUpdateNotificationFromMetaData,
                                                                                sid,
                                                                                NotificationPriority.Normal,
                                                                                cancellationToken);
            }
            // A blocked update completes at once without an error.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.NewCustomNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewCustomNotificationForAllSids(Guid pluginId,
                                                           Guid sysTrayPluginId,
                                                           string customNotification,
                                                           NotificationDuration notificationDuration,
                                                           CancellationToken cancellationToken)
        {
            // In the custom notification methods the caller supplies its own sysTrayPluginId in
            // addition to the fixed SystrayAppId held by this class.
            _log?.Info($"{PluginName} - {nameof(NewCustomNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // The custom notification is gated like the rest; a blocked call returns Guid.Empty.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // Both IDs are forwarded: SystrayAppId as the second argument and the caller's
                // sysTrayPluginId as the third, followed by the raw customNotification string,
                // which is not checked for null or empty here.
                return _notificationRequest.NewCustomNotificationForAllSidsAsync(pluginId,
                                                                                  SystrayAppId,
                                                                                  sysTrayPluginId,
                                                                                  customNotification,
                                                                                  notificationDuration,
                                                                                  NotificationPriority.Normal,
                                                                                  cancellationToken);
            }
            // The fallback is Guid.Empty as a completed task.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewCustomNotification implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewCustomNotification(Guid pluginId,
                                                 Guid sysTrayPluginId,
                                                 string customNotification,
                                                 NotificationDuration notificationDuration,
                                                 string sid,
                                                 CancellationToken cancellationToken)
        {
            // Only pluginId is logged; neither the custom payload nor sysTrayPluginId appears in
            // the entry.
            _log?.Info($"{PluginName} - {nameof(NewCustomNotification)} - Initiated - PluginId - {pluginId}");

            // The same gate applies whether the notification is custom or built from parameters.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // The forwarded order is pluginId, SystrayAppId, sysTrayPluginId,
                // customNotification, duration, sid, priority, token.
                return _notificationRequest.NewCustomNotificationAsync(pluginId,
                                                                        SystrayAppId,
                                                                        sysTrayPluginId,
                                                                        customNotification,
                                                                        notificationDuration,
                                                                        sid,
                                                                        NotificationPriority.Normal,
                                                                        cancellationToken);
            }
            // A blocked custom notification yields Guid.Empty.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.UpdateCustomNotificationForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateCustomNotificationForAllSids(Guid pluginId,
                                                        Guid notificationId,
                                                        Guid sysTrayPluginId,
                                                        string customNotification,
                                                        CancellationToken cancellationToken)
        {
            // Custom updates log the requesting pluginId in the shared format.
            _log?.Info($"{PluginName} - {nameof(UpdateCustomNotificationForAllSids)} - Initiated - PluginId - {pluginId}");

            // An update is forwarded only under the same running-and-usable rule as creation.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // notificationId comes right after SystrayAppId and before the caller's
                // sysTrayPluginId, so the two GUID parameters from the caller are split by
                // position in the forwarded call.
                return _notificationRequest.UpdateCustomNotificationForAllSidsAsync(pluginId,
                                                                                     SystrayAppId,
                                                                                     notificationId,
                                                                                     sysTrayPluginId,
                                                                                     customNotification,
                                                                                     NotificationPriority.Normal,
                                                                                     cancellationToken);
            }
            // A blocked custom update finishes as a completed task.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.UpdateCustomNotification implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateCustomNotification(Guid pluginId,
                                              Guid notificationId,
                                              Guid sysTrayPluginId,
                                              string customNotification,
                                              string sid,
                                              CancellationToken cancellationToken)
        {
            // The per-user custom update logs only pluginId.
            _log?.Info($"{PluginName} - {nameof(UpdateCustomNotification)} - Initiated - PluginId - {pluginId}");

            // The same three-part gate applies.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid is placed after customNotification and before the priority.
                return _notificationRequest.UpdateCustomNotificationAsync(pluginId,
                                                                          SystrayAppId,
                                                                          notificationId,
                                                                          sysTrayPluginId,
                                                                          customNotification,
                                                                          sid,
                                                                          NotificationPriority.Normal,
                                                                          cancellationToken);
            }
            // The fallback is a completed task with no value.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.NewCustomPopupForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewCustomPopupForAllSids(Guid pluginId,
                                                    Guid sysTrayPluginId,
                                                    string customNotification,
                                                    NotificationDuration notificationDuration,
                                                    CancellationToken cancellationToken)
        {
            // The popup methods mirror the custom notification methods argument for argument; only
            // the target method differs.
            _log?.Info($"{PluginName} - {nameof(NewCustomPopupForAllSids)} - Initiated - PluginId - {pluginId}");

            // A popup request is forwarded only when the target is present and reported running.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // SystrayAppId and the caller's sysTrayPluginId are both passed, in that order,
                // before the popup string.
                return _notificationRequest.NewCustomPopupForAllSidsAsync(pluginId,
                                                                           SystrayAppId,
                                                                           sysTrayPluginId,
                                                                           customNotification,
                                                                           notificationDuration,
                                                                           NotificationPriority.Normal,
                                                                           cancellationToken);
            }
            // A blocked popup yields Guid.Empty, so a caller cannot later update or remove it by a
            // real ID.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.NewCustomPopup implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="notificationDuration">The <see cref="NotificationDuration"/> of this request.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The unique ID of the notification.</returns>
        public Task<Guid> NewCustomPopup(Guid pluginId,
                                          Guid sysTrayPluginId,
                                          string customNotification,
                                          NotificationDuration notificationDuration,
                                          string sid,
                                          CancellationToken cancellationToken)
        {
            // The per-user popup logs pluginId only.
            _log?.Info($"{PluginName} - {nameof(NewCustomPopup)} - Initiated - PluginId - {pluginId}");

            // This is the same gate as the rest.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid comes after notificationDuration in the forwarded popup call.
                return _notificationRequest.NewCustomPopupAsync(pluginId,
                                                                 SystrayAppId,
                                                                 sysTrayPluginId,
                                                                 customNotification,
                                                                 notificationDuration,
                                                                 sid,
                                                                 NotificationPriority.Normal,
                                                                 cancellationToken);
            }
            // The fallback is a completed Guid.Empty task.
            return Task.FromResult(Guid.Empty);
        }
        /// <summary>
        /// ITitanNotification.UpdateCustomPopupForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateCustomPopupForAllSids(Guid pluginId,
                                                 Guid notificationId,
                                                 Guid sysTrayPluginId,
                                                 string customNotification,
                                                 CancellationToken cancellationToken)
        {
            // Popup updates log in the shared format.
            _log?.Info($"{PluginName} - {nameof(UpdateCustomPopupForAllSids)} - Initiated - PluginId - {pluginId}");

            // Updates to popups are dropped while the gate is closed.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // notificationId precedes sysTrayPluginId and the popup string, matching the
                // custom notification update.
                return _notificationRequest.UpdateCustomPopupForAllSidsAsync(pluginId,
                                                                              SystrayAppId,
                                                                              notificationId,
                                                                              sysTrayPluginId,
                                                                              customNotification,
                                                                              NotificationPriority.Normal,
                                                                              cancellationToken);
            }
            // A blocked popup update completes with no error.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.UpdateCustomPopup implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="sysTrayPluginId">The application plugin ID.</param>
        /// <param name="customNotification"></param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task UpdateCustomPopup(Guid pluginId,
                                       Guid notificationId,
                                       Guid sysTrayPluginId,
                                       string customNotification,
                                       string sid,
                                       CancellationToken cancellationToken)
        {
            // The per-user popup update logs pluginId only.
            _log?.Info($"{PluginName} - {nameof(UpdateCustomPopup)} - Initiated - PluginId - {pluginId}");

            // The same availability check guards this call.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid is forwarded after the popup string and before the fixed priority.
                return _notificationRequest.UpdateCustomPopupAsync(pluginId,
                                                                   SystrayAppId,
                                                                   notificationId,
                                                                   sysTrayPluginId,
                                                                   customNotification,
                                                                   sid,
                                                                   NotificationPriority.Normal,
                                                                   cancellationToken);
            }
            // The fallback is a completed task.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.RemoveCustomPopupForAllSids implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task RemoveCustomPopupForAllSids(Guid pluginId,
                                                 Guid notificationId,
                                                 CancellationToken cancellationToken)
        {
            // Popup removal for all users logs like the other removals.
            _log?.Info($"{PluginName} - {nameof(RemoveCustomPopupForAllSids)} - Initiated - PluginId - {pluginId}");

            // When the gate fails, the popup is not removed and no error is raised.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // Only the two IDs, the fixed priority and the token are forwarded;
                // sysTrayPluginId plays no part in removal.
                return _notificationRequest.RemoveCustomPopupForAllSidsAsync(pluginId,
                                                                             SystrayAppId,
                                                                             notificationId,
                                                                             NotificationPriority.Normal,
                                                                             cancellationToken);
            }
            // A blocked removal completes at once.
            return Task.CompletedTask;
        }
        /// <summary>
        /// ITitanNotification.RemoveCustomPopup implementation.
        /// </summary>
        /// <param name="pluginId">The Plugin ID for which the notification will be sent.</param>
        /// <param name="notificationId">The request notification ID.</param>
        /// <param name="sid">The user SID.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> for this request.</param>
        /// <returns></returns>
        public Task RemoveCustomPopup(Guid pluginId,
                                       Guid notificationId,
                                       string sid,
                                       CancellationToken cancellationToken)
        {
            // The per-user popup removal logs only pluginId.
            _log?.Info($"{PluginName} - {nameof(RemoveCustomPopup)} - Initiated - PluginId - {pluginId}");

            // This is the last forwarding method and uses the same three-part gate as the rest.
            if (_notificationRequest != null && PluginCondition is PluginRunningCondition && _titanNotificationServicePluginUsable)
            {
                // sid comes after notificationId in the forwarded removal.
                return _notificationRequest.RemoveCustomPopupAsync(pluginId,
                                                                   SystrayAppId,
                                                                   notificationId,
                                                                   sid,
                                                                   NotificationPriority.Normal,
                                                                   cancellationToken);
            }
            // A dropped per-user popup removal still completes successfully.
            return Task.CompletedTask;
        }
        /// <summary>
        /// <see cref="IFrameworkPluginConditionNotification"/> implementation.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void NotificationCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            // Each raised condition-change event starts its own background check; when several
            // overlap, whichever takes the lock last decides the final PluginCondition and flag.
            GetNotificationRequestCondition();
        }
        /// <summary>
        /// <see cref="PluginManager_PluginsStarted"/> implementation.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Each guard below returns without a lookup, so only an event that lists at least one
            // changed ISystraySpecificNotificationRequest leads to
            // InitializeNotificationManagerSubAgent.
            if (e is null)
            {
                return;
            }

            // A non-null event with a null list is treated like no event.
            if (e.ChangedPlugins is null)
            {
                return;
            }

            // An empty list is also ignored.
            if (!e.ChangedPlugins.Any())
            {
                return;
            }

            // Example: a list holding only unrelated plugins fails OfType, so the handler returns
            // here and no lookup is made.
            if (!e.ChangedPlugins.OfType<ISystraySpecificNotificationRequest>().Any())
            {
                return;
            }
                
            // This call returns at its first check if a target is already stored, so repeated
            // events after a successful lookup do nothing.
            InitializeNotificationManagerSubAgent();
        }
        /// <summary>
        /// This method starts a Task to check whether the underlying NGS sub agent Plugin is in Running or Error condition.
        /// </summary>
        private void GetNotificationRequestCondition()
        {
            // The task is neither awaited nor stored, so the caller returns at once and any
            // exception thrown inside, for example by CurrentConditionAsync, is not seen by this
            // class.
            Task.Run(async () =>
            {
                IFrameworkPluginConditionNotification pluginConditionChange = null;

                // _notificationRequest is read again inside the task, at the moment it runs, not
                // when the task was queued.
                if (_notificationRequest != null)
                {
                    // The as cast gives null when the target lacks the condition interface, and
                    // then nothing changes.
                    pluginConditionChange = _notificationRequest as IFrameworkPluginConditionNotification;

                    if (pluginConditionChange is not null)
                    {
                        // The await sits before the lock because C# does not allow await inside a
                        // lock block; only the two assignments below are guarded.
                        var pluginConditionState = await pluginConditionChange.CurrentConditionAsync();
                        // The lock keeps PluginCondition and the flag changing together, so one
                        // check cannot leave the condition from one result paired with the flag
                        // from another.
                        lock (_pluginConditionLock)
                        {
                            // Only error and running results change state; any other condition
                            // type leaves both fields as they were, so a gate that is open stays
                            // open.
                            if (pluginConditionState is PluginErrorCondition)
                            {
                                _log?.Info("GetNotificationRequestCondition - Plugin is in an error condition");
                                PluginCondition = pluginConditionState;
                                // An error result closes every forwarding gate, because the flag
                                // goes false and PluginCondition is no longer a running condition.
                                _titanNotificationServicePluginUsable = false;
                            }
                            else if (pluginConditionState is PluginRunningCondition)
                            {
                                _log?.Info("GetNotificationRequestCondition - Plugin is in a running condition");
                                PluginCondition = pluginConditionState;
                                // A running result opens the gates: both the type test on
                                // PluginCondition and the flag now pass.
                                _titanNotificationServicePluginUsable = true;
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// This method initialize the INotificationRequest interface and register a handler to check the underlying NGS sub agent Plugin condition
        /// </summary>
        private void InitializeNotificationManagerSubAgent()
        {
            // Once a target is stored, this method does nothing more, so the condition
            // subscription below is made at most once per stored target.
            if (_notificationRequest != null)
            {
                // this plugin has already been loaded
                return;
            }

            // The lookup result is stored before the interface test, so a found target that cannot
            // report conditions is still kept.
            _notificationRequest = _agent.PluginManager.FindPluginByType<ISystraySpecificNotificationRequest>();

            // The is not pattern also matches null: a failed lookup leaves _notificationRequest
            // null, so a later PluginsStarted event can retry. A non-null target without the
            // interface stays stored, no condition check runs, and the flag stays false.
            if (_notificationRequest is not IFrameworkPluginConditionNotification conditionChange)
            {
                // We are not able to get the underlying NGS sub agent Plugin
                return;
            }

            // The handler is attached before the first query, so a condition change that happens
            // during or after that query also triggers a recheck.
            conditionChange.PluginConditionChangeHandler += NotificationCondition_PluginConditionChangeHandler;
            // The first check starts in the background; the gates open only when it reports a
            // running condition.
            GetNotificationRequestCondition();
        }
        /// <summary>
        /// Implements IDisposable.Dispose().
        /// <see cref="IDisposableObservable.IsDisposed"/>
        /// and
        /// <see cref="BaseAgentPlugin.Dispose(bool)"/>
        /// for more information.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Implements IDisposable.Dispose().
        /// <see cref="IDisposableObservable.IsDisposed"/>
        /// and
        /// <see cref="BaseAgentPlugin.Dispose(bool)"/>
        /// for more information.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            // The flag check keeps the PluginsStarted handler from being removed more than once.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // The handler is removed only on an explicit dispose, not on a finalizer-style
                    // call where disposing is false.
                    _agent.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                }

            }

            // IsDisposed is set whether or not this was the first call.
            IsDisposed = true;

            // The base Dispose is called on every call, including repeated ones, so repeat
            // handling is left to the base class.
            base.Dispose(disposing);
        }
        /// <summary>
        /// _agent is not readonly, but the code here assigns it only in the constructor.
        /// </summary>
        private Torritix.Client.Framework.Interfaces.IAgent _agent;

        /// <summary>
        /// Log Id of the log returned by <c>IAgent.CreateLog()</c>.
        /// </summary>
        public const string PluginLogId = "TitanNotifications";

        /// <summary>
        /// This may hold null if CreateLog returned null, which is why every use goes through
        /// _log?.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// The target stays null until a lookup succeeds; nothing here sets it back to null.
        /// </summary>
        private ISystraySpecificNotificationRequest _notificationRequest;
        /// <summary>
        /// This object guards only the paired writes to PluginCondition and the usable flag in
        /// GetNotificationRequestCondition.
        /// </summary>
        private readonly object _pluginConditionLock = new();
        /// <summary>
        /// This fixed application ID is sent as the second argument on every forwarded call; the
        /// code here only reads it after initialization.
        /// </summary>
        private Guid SystrayAppId = new("{827D5FED-4299-4FF0-859B-FB624A41180E}");
        /// <summary>
        /// The flag starts false and is changed only by the condition check, so nothing is
        /// forwarded until a running condition has been reported.
        /// </summary>
        private bool _titanNotificationServicePluginUsable;
    }
}
