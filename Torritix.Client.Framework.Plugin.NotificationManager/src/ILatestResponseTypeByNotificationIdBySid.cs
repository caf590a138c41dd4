/*
 * Contract for latest response types held per sid and per notification id: writes, removal and
 * restore are asynchronous, while lookup is synchronous and returns a nullable value; removal
 * takes only a notification id, applying to every sid.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    interface ILatestResponseTypeByNotificationIdBySid
    {
        Task AddOrUpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType);
        Task RemoveForAllSidsAsync(Guid notificationId);
        LatestResponseType? GetLatestResponseType(string sid, Guid notificationId);
        Task RestoreFromStorageAsync();
    }

}
