/*
 * Keeps one OperationQueue per sid: queues are created and removed by sid, an operation goes to
 * one sid's queue or to all queues, and UserCount reports how many sids are held.
 */
using Torritix.Client.Framework.Common;
using BELVEDOR.Manager.Interfaces;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    interface IOperationQueueBySid
    {
        void RemoveOperationQueue(string sid);
        Task AddToAllOperationQueuesAsync(INotificationOperation notificationOperation);
        Task<bool> AddToOperationQueueBySidAsync(string sid, INotificationOperation notificationOperation);
        OperationQueue GetOperationQueue(string sid);
        bool Contains(string sid);
        int UserCount { get; }
        void AddNewOperationQueue(string sid);
    }

}
