/*
 * Persistence contract for user actions keyed by plugin id and action guid; GetAllAsync groups the
 * actions into lists under a string plugin id.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface IUserActionStorage
    {
        Task AddAsync(Guid pluginId, Guid userActionGuid, UserAction userAction);
        Task RemoveAsync(Guid pluginId, Guid userActionGuid);
        Task<Dictionary<string, List<UserAction>>> GetAllAsync();
    }

}
