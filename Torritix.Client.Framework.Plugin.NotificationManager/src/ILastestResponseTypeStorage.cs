/*
 * Persistence contract for latest response types keyed by sid plus notification id, with separate
 * add and update calls; GetAllAsync returns them grouped, outer key sid, inner key notification
 * id.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface ILastestResponseTypeStorage
    {

        Task AddAsync(string sid, Guid notificationId, LatestResponseType latestResponseType);
        Task UpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType);
        Task RemoveAsync(string sid, Guid notificationId);
        Task<Dictionary<string, Dictionary<Guid, LatestResponseType>>> GetAllAsync();
    }

}
