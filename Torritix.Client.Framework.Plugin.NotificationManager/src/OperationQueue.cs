using System.Collections.Concurrent;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// One user's operations waiting for the systray, per systray and priority. An operation goes to the
    /// systray and priority its notification was created with, so an update never overtakes its new step.
    /// </summary>
    internal class OperationQueue : IOperationQueue
    {
        private readonly Func<Guid, NotificationDetail?> _getNotificationDetailFunc;
        private readonly Dictionary<Guid, OrderedPriorityQueue<INotificationOperation, NotificationPriority>> _queuesBySystrayId = new();

        public OperationQueue(Func<Guid, NotificationDetail?> getNotificationDetailFunc)
        {
            _getNotificationDetailFunc = getNotificationDetailFunc;
        }

        public Task AddAsync(INotificationOperation notificationOperation)
        {
            NotificationDetail detail = _getNotificationDetailFunc(notificationOperation.NotificationParameters.NotificationId)
                ?? throw new NotificationPluginException($"No notification {notificationOperation.NotificationParameters.NotificationId}");
            lock (_queuesBySystrayId)
            {
                if (!_queuesBySystrayId.TryGetValue(detail.SystrayId, out var queue))
                {
                    queue = new OrderedPriorityQueue<INotificationOperation, NotificationPriority>();
                    _queuesBySystrayId.Add(detail.SystrayId, queue);
                }

                queue.Enqueue(notificationOperation, detail.NotificationPriority);
            }

            return Task.CompletedTask;
        }

        public INotificationOperation GetNext(Guid systrayId, NotificationPriority notificationPriority)
        {
            lock (_queuesBySystrayId)
            {
                return _queuesBySystrayId.TryGetValue(systrayId, out var queue) ? queue.Dequeue(notificationPriority).Element : null;
            }
        }
    }

    /// <summary>
    /// The operation queues of the users whose systray has asked for operations since their logon.
    /// </summary>
    internal class OperationQueueBySid : IOperationQueueBySid
    {
        private readonly Func<Guid, NotificationDetail?> _getNotificationDetailFunc;
        private readonly ConcurrentDictionary<string, OperationQueue> _queues = new();

        public OperationQueueBySid(Func<Guid, NotificationDetail?> getNotificationDetailFunc)
        {
            _getNotificationDetailFunc = getNotificationDetailFunc;
        }

        public int UserCount => _queues.Count;

        public void RemoveOperationQueue(string sid) => _queues.TryRemove(sid, out _);

        public async Task AddToAllOperationQueuesAsync(INotificationOperation notificationOperation)
        {
            foreach (OperationQueue queue in _queues.Values)
            {
                await queue.AddAsync(notificationOperation);
            }
        }

        public async Task<bool> AddToOperationQueueBySidAsync(string sid, INotificationOperation notificationOperation)
        {
            if (!_queues.TryGetValue(sid, out OperationQueue queue))
            {
                return false;
            }

            await queue.AddAsync(notificationOperation);
            return true;
        }

        public OperationQueue GetOperationQueue(string sid) => _queues.TryGetValue(sid, out OperationQueue queue) ? queue : null;

        public bool Contains(string sid) => _queues.ContainsKey(sid);

        public void AddNewOperationQueue(string sid) => _queues.TryAdd(sid, new OperationQueue(_getNotificationDetailFunc));
    }
}
