/*
 * Persistence contract for notification details keyed by notification id; GetAllAsync returns the
 * stored details as a list without their keys.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface INotificationDetailStorage
    {
        Task AddAsync(Guid notificationId, NotificationDetail notificationDetail);
        Task RemoveAsync(Guid notificationId);
        Task<List<NotificationDetail>> GetAllAsync();
    }

}
