using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// The operation history of every notification, kept in storage as it changes.
    /// </summary>
    internal class OperationHistoryByNotificationId : IOperationHistoryByNotificationId
    {
        private readonly IOperationHistoryStorage _storage;
        private readonly Dictionary<Guid, OperationHistory> _histories = new();

        public OperationHistoryByNotificationId(IOperationHistoryStorage storage)
        {
            _storage = storage;
        }

        public async Task AddOrUpdateAsync(Guid notificationId, INotificationOperation notificationOperation)
        {
            if (_histories.TryGetValue(notificationId, out OperationHistory history))
            {
                history.AddOperation(notificationOperation);
                await _storage.UpdateAsync(notificationId, history.ToOperationHistoryState());
            }
            else
            {
                history = new OperationHistory(notificationOperation);
                _histories.Add(notificationId, history);
                await _storage.AddAsync(notificationId, history.ToOperationHistoryState());
            }
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            if (_histories.Remove(notificationId))
            {
                await _storage.RemoveAsync(notificationId);
            }
        }

        public List<INotificationOperation> GetUnsentOperations(Guid notificationId, LatestResponseType? latestResponseType, string sid)
            => _histories.TryGetValue(notificationId, out OperationHistory history) ? history.GetUnsentOperations(latestResponseType, sid) : new();

        public async Task RestoreFromStorageAsync()
        {
            foreach (var (notificationId, state) in await _storage.GetAllAsync())
            {
                _histories[notificationId] = new OperationHistory(state);
            }
        }
    }
}
