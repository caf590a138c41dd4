/*
 * Contract for the cache of notification operations: it records operations and per-sid user
 * actions and operation results, drops expired or removed notifications, lists operations still
 * unsent for a sid, and reloads from storage. NewNotificationsRestored lets listeners react after
 * a restore; IsValidUpdate is a synchronous check on an operation.
 */
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;


namespace BELVEDOR.NotificationPlugin
{

    interface IOperationCache
    {
        Task AddUserActionAsync(string sid, UserAction userAction);
        Task AddOperationResultAsync(string sid, IOperationResult operationResult);
        Task AddAsync(INotificationOperation notificationOperation);
        Task RemoveExpiredNotificationsAsync();
        Task RemoveAsync(Guid notificationId);
        List<INotificationOperation> GetUnsentOperations(string sid);
        Task RestoreFromStorageAsync();
        event EventHandler<NewNotificationsRestoredEventArgs> NewNotificationsRestored;
        bool IsValidUpdate(INotificationOperation notificationOperation);
    }

}
