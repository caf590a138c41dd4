/*
 * Persistence contract for one OperationHistoryState per notification id, with separate add and
 * update calls; GetAllAsync returns a map keyed by notification id.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface IOperationHistoryStorage
    {
        Task AddAsync(Guid notificationId, OperationHistoryState operationHistoryState);
        Task UpdateAsync(Guid notificationId, OperationHistoryState operationHistoryState);
        Task RemoveAsync(Guid notificationId);
        Task<Dictionary<Guid, OperationHistoryState>> GetAllAsync();
    }

}
