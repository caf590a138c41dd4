/*
 * Persists notification details in secure storage through a StorageWrapper with its own store name
 * and fixed store Guid. Keys are the notification id passed through StorageHelper.ToLower, and
 * AddAsync and RemoveAsync build them the same way so both reach one entry. GetAllAsync returns
 * only the stored values, as a list, so callers must take the notification id from each
 * NotificationDetail if they need it.
 */
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System.Runtime.Versioning;
using Torritix.Client.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELVEDOR.Storage;
using BELVEDOR.Manager.Common;

namespace BELVEDOR.NotificationPlugin
{

    [SupportedOSPlatform("windows")]
    internal class NotificationDetailStorage : INotificationDetailStorage
    {

        const StoreType SType = StoreType.NotificationDetail;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }


        public NotificationDetailStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.NotificationDetail.ToString(), new Guid("{1CC94053-E25B-4467-B14C-48FFC0450C2B}"));
        }

        public async Task AddAsync(Guid notificationId, NotificationDetail notificationDetail)
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.{nameof(AddAsync)} {notificationId}");
            // RemoveAsync builds its key with the same helper; building a key any other way here
            // would leave entries that RemoveAsync does not reach.
            var key = StorageHelper.ToLower(notificationId);
            await StorageWrapper.AddAsync(key, notificationDetail);
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.{nameof(RemoveAsync)} {notificationId}");
            var key = StorageHelper.ToLower(notificationId);
            // Passes true as the wrapper's second RemoveAsync argument, unlike
            // LatestResponseTypeStorage, which passes false.
            await StorageWrapper.RemoveAsync(key, true);
        }

        public async Task<List<NotificationDetail>> GetAllAsync()
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.GetAllAsync");
            // No ordering or filtering is applied here; the list is returned as the wrapper
            // produces it.
            return await StorageWrapper.GetListAsync<NotificationDetail>();
        }
    }

}
