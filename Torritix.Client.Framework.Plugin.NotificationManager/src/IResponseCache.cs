/*
 * Contract for responses buffered per plugin id: user actions and operation results are added,
 * queues for all plugin ids are run, and contents are restored from storage.
 */
using System;
using System.Threading.Tasks;
using BELVEDOR.Manager.Common;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{

    interface IResponseCache
    {
        Task AddUserActionAsync(Guid pluginId, UserAction userAction);
        Task AddOperationResultAsync(Guid pluginId, OperationResult operationResult);
        Task RunQueuesForAllPluginIdsAsync();
        Task RestoreFromStorageAsync();
    }

}
