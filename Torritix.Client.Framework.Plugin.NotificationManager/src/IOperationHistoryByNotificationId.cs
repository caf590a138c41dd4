/*
 * Tracks operation history per notification id; GetUnsentOperations takes the sid and that
 * notification's latest response type, which may be null, to select operations still to deliver.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    interface IOperationHistoryByNotificationId
    {
        Task RemoveAsync(Guid notificationId);
        Task AddOrUpdateAsync(Guid notificationId, INotificationOperation notificationOperation);
        List<INotificationOperation> GetUnsentOperations(Guid notificationId, LatestResponseType? latestResponseType, string sid);
        Task RestoreFromStorageAsync();
    }

}
