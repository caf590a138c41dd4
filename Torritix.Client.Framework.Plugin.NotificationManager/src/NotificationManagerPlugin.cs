using System.Globalization;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// The notification manager. Service plugins ask it for notifications (ISystraySpecificNotificationRequest);
    /// it keeps the operations per user (SID), launches the systray, hands each user's systray its operations
    /// (INotificationSystray) and routes the user's actions and the operation results back to the requesting
    /// plugin's INotificationResponse. Operations, latest responses and pending responses survive a restart in
    /// secure storage.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.Normal, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact DCF Team.")]
    [PublishedInterface(typeof(ISystraySpecificNotificationRequest))]
    [PublishedUnelevatedInterface(typeof(INotificationSystray))]
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class NotificationManagerPlugin : BaseAgentPlugin, ISystraySpecificNotificationRequest, INotificationSystray, IStopSession, IRestoreFromStorage, IDrainResponseCache
    {
        private const string LogId = "NtfMgrPgn";
        private const string PluginId = "{796becec-fd5a-450e-87e7-fad20cf2ea12}";
        private const string PluginName = "SytaNix Notification Manager Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginDescription = "Notification Manager";
        private const string SessionChangeEventId = "{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}";
        private static readonly NotificationPriority[] PriorityOrder = { NotificationPriority.High, NotificationPriority.Normal, NotificationPriority.Low };

        private readonly INotificationPluginParameters _param;
        private readonly ILog _log;
        private readonly SessionChangeEventHandler _sessionChangeEventHandler;
        private readonly SemaphoreSlim _lock = new(1, 1);
        private readonly SemaphoreSlim _responseLock = new(1, 1);
        private bool _restored;

        public NotificationManagerPlugin(IAgent agent)
            : this(agent, new NotificationPluginParameters(agent, LogId))
        {
        }

        internal NotificationManagerPlugin(IAgent agent, INotificationPluginParameters param)
            : base(agent, LogId)
        {
            _param = param;
            _log = param.Log;
            _sessionChangeEventHandler = new SessionChangeEventHandler(this, _log, param.GetSidForSessionIdFunc);
        }

        public event EventHandler<NewNotificationOperationEventArgs> NewNotificationOperation;

        /// <summary>
        /// The service plugins use the manager while it reports running.
        /// </summary>
        protected override void OnPluginStarting()
        {
            _log.Info($"{nameof(NotificationManagerPlugin)} - {nameof(OnStartPlugin)} started");
            Agent.RegisterForEvent(SessionChangeEventId, _sessionChangeEventHandler.OnSessionChangeEvent);
            Agent.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
            _ = Task.Run(async () =>
            {
                try
                {
                    await RestoreFromStorageAsyncIfNeeded();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"{nameof(RestoreFromStorageAsyncIfNeeded)} failed: {ex.Message}");
                }
            });
        }

        protected override void OnPluginStopping()
        {
            _log.Info($"{nameof(NotificationManagerPlugin)} - {nameof(OnStopPlugin)} started");
            Agent.UnregisterForEvent(SessionChangeEventId, _sessionChangeEventHandler.OnSessionChangeEvent);
            Agent.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _param.Dispose();
            }

            base.Dispose(disposing);
        }

        #region ISystraySpecificNotificationRequest

        public Task<Guid> NewNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewNotificationAsync(pluginId, systrayAppId, localeBodyParameters, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewNotificationAsync(Guid pluginId, Guid systrayAppId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperationInternal(p, localeBodyParameters.DefaultBodyParameters, notificationDuration, localeBodyParameters.LocalizedBodyParameters));

        public Task<Guid> NewNotificationWithButtonsForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewNotificationWithButtonsAsync(pluginId, systrayAppId, localeNewNotificationWithButtonsParameters, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewNotificationWithButtonsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperationInternal(p, localeNewNotificationWithButtonsParameters.DefaultNewNotificationWithButtonsParameters, notificationDuration, localeNewNotificationWithButtonsParameters.LocalizedNewNotificationWithButtonsParameters));

        public Task<Guid> NewProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewProgressBarNotificationAsync(pluginId, systrayAppId, localeNewProgressBarParameters, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewProgressBarNotificationAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperationInternal(p, localeNewProgressBarParameters.DefaultNewProgressBarParameters, notificationDuration, localeNewProgressBarParameters.LocalizedNewProgressBarParameters));

        public Task<Guid> NewProgressBarNotificationWithButtonsForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewProgressBarNotificationWithButtonsAsync(pluginId, systrayAppId, localeNewProgressBarWithButtonsParameters, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewProgressBarNotificationWithButtonsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperationInternal(p, localeNewProgressBarWithButtonsParameters.DefaultNewProgressBarWithButtonsParameters, notificationDuration, localeNewProgressBarWithButtonsParameters.LocalizedNewProgressBarWithButtonsParameters));

        public Task UpdateProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateProgressBarNotificationAsync(pluginId, systrayAppId, notificationId, localeUpdateProgressBarParameters, null, priority, cancellationToken);

        public Task UpdateProgressBarNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken,
                p => new NotificationOperationInternal(p, localeUpdateProgressBarParameters.DefaultUpdateProgressBarParameters, localeUpdateProgressBarParameters.LocalizedUpdateProgressBarParameters));

        public Task RemoveNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, NotificationPriority priority, CancellationToken cancellationToken)
            => RemoveNotificationAsync(pluginId, systrayAppId, notificationId, null, priority, cancellationToken);

        public Task RemoveNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken, p => new NotificationOperation(p, NotificationSourceType.RemoveNotificationSource));

        public Task<Guid> NewNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewNotificationFromMetaDataAsync(pluginId, systrayAppId, localeNewNotificationFromMetaData, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewNotificationFromMetaDataAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperationInternal(p, localeNewNotificationFromMetaData.DefaultXmlPayload, notificationDuration, localeNewNotificationFromMetaData.LocalizedXmlPayload,
                    localeNewNotificationFromMetaData.DefaultBindValues, localeNewNotificationFromMetaData.LocalizedBindValues));

        public Task UpdateNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateNotificationFromMetaDataAsync(pluginId, systrayAppId, notificationId, localeUpdateNotificationFromMetaData, null, priority, cancellationToken);

        public Task UpdateNotificationFromMetaDataAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken,
                p => new NotificationOperationInternal(p, localeUpdateNotificationFromMetaData.DefaultBindValues, localeUpdateNotificationFromMetaData.LocalizedBindValues));

        public Task<Guid> NewCustomNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewCustomNotificationAsync(pluginId, systrayAppId, sysTrayPluginId, customNotification, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewCustomNotificationAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperation(p, sysTrayPluginId, customNotification, NotificationSourceType.CustomNotificationSource, notificationDuration));

        public Task UpdateCustomNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateCustomNotificationAsync(pluginId, systrayAppId, notificationId, sysTrayPluginId, customNotification, null, priority, cancellationToken);

        public Task UpdateCustomNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken,
                p => new NotificationOperation(p, sysTrayPluginId, customNotification, NotificationSourceType.UpdateCustomNotificationSource, null));

        public Task<Guid> NewCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken)
            => NewCustomPopupAsync(pluginId, systrayAppId, sysTrayPluginId, customNotification, notificationDuration, null, priority, cancellationToken);

        public Task<Guid> NewCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => NewAsync(pluginId, systrayAppId, sid, notificationDuration, priority, cancellationToken,
                p => new NotificationOperation(p, sysTrayPluginId, customNotification, NotificationSourceType.AddCustomPopup, notificationDuration));

        public Task UpdateCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateCustomPopupAsync(pluginId, systrayAppId, notificationId, sysTrayPluginId, customNotification, null, priority, cancellationToken);

        public Task UpdateCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken,
                p => new NotificationOperation(p, sysTrayPluginId, customNotification, NotificationSourceType.UpdateCustomPopup, null));

        public Task RemoveCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, NotificationPriority priority, CancellationToken cancellationToken)
            => RemoveCustomPopupAsync(pluginId, systrayAppId, notificationId, null, priority, cancellationToken);

        public Task RemoveCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, string sid, NotificationPriority priority, CancellationToken cancellationToken)
            => UpdateAsync(pluginId, notificationId, sid, cancellationToken, p => new NotificationOperation(p, NotificationSourceType.RemoveCustomPopup));

        #endregion

        #region INotificationSystray

        public async Task<INotificationOperation?> GetNextNotificationOperationAsync(CultureInfo cultureInfo, CancellationToken cancellationToken)
        {
            await RestoreFromStorageAsyncIfNeeded();
            var (sid, systrayId) = await GetCallerAsync();
            await _lock.WaitAsync(cancellationToken);
            try
            {
                // A user's queue starts, at the first fetch after logon or restart, with what the user has not received.
                if (!_param.OperationQueueBySid.Contains(sid))
                {
                    _param.OperationQueueBySid.AddNewOperationQueue(sid);
                    foreach (INotificationOperation unsent in _param.OperationCache.GetUnsentOperations(sid))
                    {
                        await _param.OperationQueueBySid.AddToOperationQueueBySidAsync(sid, unsent);
                    }
                }

                OperationQueue queue = _param.OperationQueueBySid.GetOperationQueue(sid);
                foreach (NotificationPriority priority in PriorityOrder)
                {
                    INotificationOperation operation = queue.GetNext(systrayId, priority);
                    if (operation is NotificationOperationInternal operationInternal && LocaleHelper.LocaleSupportedOperations.Contains(operation.NotificationSourceType))
                    {
                        return LocaleHelper.GetLocalizedNotification(operationInternal, cultureInfo, _log);
                    }

                    if (operation != null)
                    {
                        return operation;
                    }
                }

                return null;
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task NotificationActivatedAsync(UserAction userAction, CancellationToken cancellationToken)
        {
            _log.Info($"{nameof(NotificationActivatedAsync)} {userAction.NotificationId}");
            await RestoreFromStorageAsyncIfNeeded();
            await LockedAsync(() => _param.OperationCache.AddUserActionAsync(userAction.Sid, userAction), cancellationToken);
            await ResponseLockedAsync(() => _param.ResponseCache.AddUserActionAsync(userAction.PluginId, userAction));
        }

        public async Task NotificationOperationAcknowledgedAsync(OperationResult operationResult, CancellationToken cancellationToken)
        {
            _log.Info($"{nameof(NotificationOperationAcknowledgedAsync)} {operationResult.NotificationId} {operationResult.NotificationOperationType} {operationResult.ResultType}");
            await RestoreFromStorageAsyncIfNeeded();
            await LockedAsync(() => _param.OperationCache.AddOperationResultAsync(operationResult.Sid, operationResult), cancellationToken);
            await ResponseLockedAsync(() => _param.ResponseCache.AddOperationResultAsync(operationResult.PluginId, operationResult));
        }

        #endregion

        /// <summary>
        /// A user's queue ends at logoff; the next fetch builds it again from storage.
        /// </summary>
        public void StopSession(string sid)
        {
            _log.Info($"{nameof(StopSession)} {sid}");
            _param.OperationQueueBySid.RemoveOperationQueue(sid);
        }

        public async Task<bool> RestoreFromStorageAsyncIfNeeded()
        {
            if (_restored)
            {
                return false;
            }

            await _lock.WaitAsync();
            try
            {
                if (_restored || _param.GetStoragePluginFunc() == null)
                {
                    return false;
                }

                await _param.OperationCache.RestoreFromStorageAsync();
                await _param.OperationCache.RemoveExpiredNotificationsAsync();
                _restored = true;
            }
            finally
            {
                _lock.Release();
            }

            await ResponseLockedAsync(_param.ResponseCache.RestoreFromStorageAsync);
            return true;
        }

        public Task DrainResponseCacheAsync() => ResponseLockedAsync(_param.ResponseCache.RunQueuesForAllPluginIdsAsync);

        private async Task<Guid> NewAsync(Guid pluginId, Guid systrayId, string? sid, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken, Func<NotificationParameters, INotificationOperation> createOperation)
        {
            await RestoreFromStorageAsyncIfNeeded();
            Guid notificationId = Guid.NewGuid();
            INotificationOperation operation = createOperation(new NotificationParameters(pluginId, notificationId, sid));
            _log.Info($"New notification {notificationId} {operation.NotificationSourceType} from {pluginId} for {sid ?? "all users"}, systray {systrayId}, {priority}");
            await LockedAsync(async () =>
            {
                await _param.OperationCache.RemoveExpiredNotificationsAsync();
                await _param.NotificationDetails.AddAsync(new NotificationDetail(notificationId, notificationDuration.ExpirationTime ?? DateTimeOffset.MaxValue, DateTime.Now, systrayId, priority));
                await _param.OperationCache.AddAsync(operation);
                await QueueAsync(sid, operation);
            }, cancellationToken);
            await NotifySystrayAsync(systrayId);
            return notificationId;
        }

        private async Task UpdateAsync(Guid pluginId, Guid notificationId, string? sid, CancellationToken cancellationToken, Func<NotificationParameters, INotificationOperation> createOperation)
        {
            await RestoreFromStorageAsyncIfNeeded();
            INotificationOperation operation = createOperation(new NotificationParameters(pluginId, notificationId, sid));
            _log.Info($"{operation.NotificationOperationType} {notificationId} {operation.NotificationSourceType} from {pluginId} for {sid ?? "all users"}");
            Guid systrayId = Guid.Empty;
            await LockedAsync(async () =>
            {
                if (!_param.OperationCache.IsValidUpdate(operation))
                {
                    throw new NotificationPluginException($"{operation.NotificationOperationType} failed: notification {notificationId} not found");
                }

                systrayId = _param.NotificationDetails.Get(notificationId).SystrayId;
                await _param.OperationCache.AddAsync(operation);
                await QueueAsync(sid, operation);
            }, cancellationToken);
            await NotifySystrayAsync(systrayId);
        }

        private Task QueueAsync(string? sid, INotificationOperation operation)
            => sid == null ? _param.OperationQueueBySid.AddToAllOperationQueuesAsync(operation) : _param.OperationQueueBySid.AddToOperationQueueBySidAsync(sid, operation);

        private async Task NotifySystrayAsync(Guid systrayId)
        {
            await _param.SystrayLauncher.LaunchAsync(systrayId);
            NewNotificationOperation?.AsyncFireAndForget(this, new NewNotificationOperationEventArgs(systrayId), CancellationToken.None, _log);
        }

        /// <summary>
        /// The calling systray's user (from its session) and systray id (its agent id, else the installed product's).
        /// </summary>
        private async Task<(string Sid, Guid SystrayId)> GetCallerAsync()
        {
            ICallerContext callerContext = _param.GetCallerContextFunc().Get()
                ?? throw new NotificationPluginException("GetNextNotificationOperationAsync failed: no caller context");
            if (callerContext.SessionId is null)
            {
                throw new NotificationPluginException($"GetNextNotificationOperationAsync failed: {callerContext.ClientName} has no session");
            }

            string sid = _param.GetSidForSessionIdFunc((uint)callerContext.SessionId);
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new NotificationPluginException($"GetNextNotificationOperationAsync failed: no user in session {callerContext.SessionId}");
            }

            Guid systrayId = callerContext.AgentId != Guid.Empty ? callerContext.AgentId : await SystrayHelper.GetSystrayIdAsync(_param.GetNotificationProtocolUriPluginFunc);
            return (sid, systrayId);
        }

        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            if (e.ChangedPlugins.OfType<INotificationResponse>().Any())
            {
                _ = DrainResponseCacheAsync();
            }
        }

        private async Task LockedAsync(Func<Task> action, CancellationToken cancellationToken)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                await action();
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task ResponseLockedAsync(Func<Task> action)
        {
            await _responseLock.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                _responseLock.Release();
            }
        }
    }
}
