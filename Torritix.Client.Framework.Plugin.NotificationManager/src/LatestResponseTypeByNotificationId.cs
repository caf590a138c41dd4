using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    internal class LatestResponseTypeByNotificationId : ILatestResponseTypeByNotificationId
    {
        private readonly Dictionary<Guid, LatestResponseType> _latest = new();

        /// <summary>True when the notification had no response before.</summary>
        public bool AddOrUpdate(Guid notificationId, LatestResponseType latestResponseType)
        {
            bool added = !_latest.ContainsKey(notificationId);
            _latest[notificationId] = latestResponseType;
            return added;
        }

        public void Remove(Guid notificationId) => _latest.Remove(notificationId);

        public LatestResponseType? GetLatestResponseType(Guid notificationId)
            => _latest.TryGetValue(notificationId, out LatestResponseType latest) ? latest : null;

        public void RestoreFromStorage(Dictionary<Guid, LatestResponseType> dictionary)
        {
            foreach (var (notificationId, latest) in dictionary)
            {
                _latest[notificationId] = latest;
            }
        }
    }

    internal class LatestResponseTypeByNotificationIdBySid : ILatestResponseTypeByNotificationIdBySid
    {
        private readonly ILastestResponseTypeStorage _storage;
        private readonly Dictionary<string, LatestResponseTypeByNotificationId> _bySid = new();

        public LatestResponseTypeByNotificationIdBySid(ILastestResponseTypeStorage storage)
        {
            _storage = storage;
        }

        public async Task AddOrUpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            if (!_bySid.TryGetValue(sid, out var latest))
            {
                latest = new LatestResponseTypeByNotificationId();
                _bySid.Add(sid, latest);
            }

            if (latest.AddOrUpdate(notificationId, latestResponseType))
            {
                await _storage.AddAsync(sid, notificationId, latestResponseType);
            }
            else
            {
                await _storage.UpdateAsync(sid, notificationId, latestResponseType);
            }
        }

        public async Task RemoveForAllSidsAsync(Guid notificationId)
        {
            foreach (var (sid, latest) in _bySid)
            {
                latest.Remove(notificationId);
                await _storage.RemoveAsync(sid, notificationId);
            }
        }

        public LatestResponseType? GetLatestResponseType(string sid, Guid notificationId)
            => _bySid.TryGetValue(sid, out var latest) ? latest.GetLatestResponseType(notificationId) : null;

        public async Task RestoreFromStorageAsync()
        {
            foreach (var (sid, dictionary) in await _storage.GetAllAsync())
            {
                if (!_bySid.TryGetValue(sid, out var latest))
                {
                    latest = new LatestResponseTypeByNotificationId();
                    _bySid.Add(sid, latest);
                }

                latest.RestoreFromStorage(dictionary);
            }
        }
    }
}
