/*
 * Queue contract: operations are added asynchronously and taken one at a time for a systray id and
 * priority.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    interface IOperationQueue
    {
        Task AddAsync(INotificationOperation notificationOperation);
        INotificationOperation GetNext(Guid systrayId, NotificationPriority notificationPriority);
    }

}
