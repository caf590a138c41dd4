/*
 * Persistence contract for operation results keyed by plugin id and result guid; GetAllAsync
 * groups results into lists under a string plugin id.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface IOperationResultStorage
    {
        Task AddAsync(Guid pluginId, Guid operationResultGuid, OperationResult operationResult);
        Task RemoveAsync(Guid pluginId, Guid operationResultGuid);
        Task<Dictionary<string, List<OperationResult>>> GetAllAsync();
    }

}
