using System.Collections.Concurrent;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// The details (systray, priority, keep-until time) of the notifications the manager holds, kept in storage.
    /// </summary>
    internal class NotificationDetails
    {
        private readonly INotificationDetailStorage _storage;
        private readonly ConcurrentDictionary<Guid, NotificationDetail> _details = new();

        public NotificationDetails(INotificationDetailStorage storage)
        {
            _storage = storage;
        }

        public IEnumerable<NotificationDetail> All => _details.Values.OrderBy(detail => detail.CreateDateTime);

        public NotificationDetail? Get(Guid notificationId) => _details.TryGetValue(notificationId, out var detail) ? detail : null;

        public async Task AddAsync(NotificationDetail detail)
        {
            _details[detail.NotificationId] = detail;
            await _storage.AddAsync(detail.NotificationId, detail);
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            if (_details.TryRemove(notificationId, out _))
            {
                await _storage.RemoveAsync(notificationId);
            }
        }

        public async Task RestoreFromStorageAsync()
        {
            foreach (NotificationDetail detail in await _storage.GetAllAsync())
            {
                _details[detail.NotificationId] = detail;
            }
        }
    }

    /// <summary>
    /// Every notification's operations and each user's latest response to it: what a user's systray has not
    /// received yet, surviving a restart through storage.
    /// </summary>
    internal class OperationCache : IOperationCache
    {
        private readonly ILog _log;
        private readonly IOperationHistoryByNotificationId _histories;
        private readonly ILatestResponseTypeByNotificationIdBySid _latestResponses;
        private readonly NotificationDetails _details;

        public OperationCache(ILog log, IOperationHistoryByNotificationId histories, ILatestResponseTypeByNotificationIdBySid latestResponses, NotificationDetails details)
        {
            _log = log;
            _histories = histories;
            _latestResponses = latestResponses;
            _details = details;
        }

        public event EventHandler<NewNotificationsRestoredEventArgs> NewNotificationsRestored;

        public Task AddUserActionAsync(string sid, UserAction userAction)
            => _latestResponses.AddOrUpdateAsync(sid, userAction.NotificationId, LatestResponseType.UserActivated);

        public Task AddOperationResultAsync(string sid, IOperationResult operationResult)
            => _latestResponses.AddOrUpdateAsync(sid, operationResult.NotificationId, operationResult.GetLatestResponseType());

        public Task AddAsync(INotificationOperation notificationOperation)
            => _histories.AddOrUpdateAsync(notificationOperation.NotificationParameters.NotificationId, notificationOperation);

        public async Task RemoveExpiredNotificationsAsync()
        {
            foreach (NotificationDetail detail in _details.All.Where(detail => detail.CacheDuration < DateTimeOffset.Now).ToList())
            {
                _log.Info($"{nameof(RemoveExpiredNotificationsAsync)}: {detail.NotificationId} expired");
                await RemoveAsync(detail.NotificationId);
            }
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            await _histories.RemoveAsync(notificationId);
            await _latestResponses.RemoveForAllSidsAsync(notificationId);
            await _details.RemoveAsync(notificationId);
        }

        public List<INotificationOperation> GetUnsentOperations(string sid)
            => _details.All.SelectMany(detail => _histories.GetUnsentOperations(detail.NotificationId, _latestResponses.GetLatestResponseType(sid, detail.NotificationId), sid)).ToList();

        public async Task RestoreFromStorageAsync()
        {
            await _details.RestoreFromStorageAsync();
            await _histories.RestoreFromStorageAsync();
            await _latestResponses.RestoreFromStorageAsync();
            List<Guid> systrayIds = _details.All.Select(detail => detail.SystrayId).Distinct().ToList();
            _log.Info($"{nameof(RestoreFromStorageAsync)}: {systrayIds.Count} systrays with notifications");
            if (systrayIds.Count > 0)
            {
                NewNotificationsRestored?.Invoke(this, new NewNotificationsRestoredEventArgs(systrayIds));
            }
        }

        /// <summary>
        /// An update or remove needs the notification's new step.
        /// </summary>
        public bool IsValidUpdate(INotificationOperation notificationOperation)
            => _details.Get(notificationOperation.NotificationParameters.NotificationId) != null;
    }
}
