/*
 * Queues user actions and operation results per plugin id, both in memory and in persistent
 * storage, and forwards them to the plugin's response handler when one is available. Each add
 * first enqueues in memory, then persists, then triggers a run over every plugin's queues.
 * RestoreFromStorageAsync reloads stored items into the queues and runs them once. For each
 * plugin, operation results are sent before user actions, and an item leaves the queue and storage
 * only after its send succeeds. A failing or unavailable plugin therefore keeps its items for a
 * later run.
 */
using Torritix.Client.Framework.Common;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    internal class ResponseCache : IResponseCache
    {
        private ILog Log { get; }
        private Func<Guid, INotificationResponse> GetPluginFunc { get; }
        private IOperationResultStorage OperationResultStorage { get; }
        private IUserActionStorage UserActionStorage { get; }
        /// <summary>
        /// One ResponseQueues per plugin id, created on the first enqueue for that id and never
        /// removed.
        /// </summary>
        private Dictionary<Guid, ResponseQueues> QueuesByPluginId { get; } = new();

        public ResponseCache(ILog log, Func<Guid, INotificationResponse> getPluginFunc, IOperationResultStorage operationResultStorage, IUserActionStorage userActionStorage)
        {
            Log = log;
            GetPluginFunc = getPluginFunc;
            OperationResultStorage = operationResultStorage;
            UserActionStorage = userActionStorage;
        }

        public async Task AddUserActionAsync(Guid pluginId, UserAction userAction)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddUserActionAsync)} {pluginId}, {userAction.Guid}");
            AddUserActionToQueue(pluginId, userAction);
            await UserActionStorage.AddAsync(pluginId, userAction.Guid, userAction);
            // Runs every plugin's queues, not just this one, so items held back earlier for other
            // plugins are retried too.
            await RunQueuesForAllPluginIdsAsync();
        }

        public async Task AddOperationResultAsync(Guid pluginId, OperationResult operationResult)
        {
            Log.Info($"{nameof(ResponseCache)}.{nameof(AddOperationResultAsync)} {pluginId}, {operationResult.Guid}");
            AddOperationResultToQueue(pluginId, operationResult);
            await OperationResultStorage.AddAsync(pluginId, operationResult.Guid, operationResult);
            await RunQueuesForAllPluginIdsAsync();
        }

        public async Task RunQueuesForAllPluginIdsAsync()
        {
            Log.Info($"ResponseCache.{nameof(RunQueuesForAllPluginIdsAsync)} started");

            // Enumerates a copy of the dictionary while awaiting, so adding an item for a new
            // component during this loop does not disturb the enumeration.
            foreach (var (pluginId, queues) in new List<KeyValuePair<Guid, ResponseQueues>>(QueuesByPluginId))
            {
                await RunQueuesForPluginIdAsync(pluginId, queues);
            }
        }

        public async Task RestoreFromStorageAsync()
        {
            Log.Info($"ResponseCache.{nameof(RestoreFromStorageAsync)} started");

            // Storage keys are strings. new Guid throws FormatException for a key that is not a
            // GUID, which ends the restore at that point.
            foreach (var (id, userActions) in await UserActionStorage.GetAllAsync())
            {
                var pluginId = new Guid(id);
                foreach (var userAction in userActions)
                {
                    AddUserActionToQueue(pluginId, userAction);
                }
            }

            foreach (var (id, operationResult) in await OperationResultStorage.GetAllAsync())
            {
                var pluginId = new Guid(id);
                foreach (var userAction in operationResult)
                {
                    AddOperationResultToQueue(pluginId, userAction);
                }
            }

            // Items restored for a plugin whose handler is not yet available stay queued until the
            // next add or run.
            await RunQueuesForAllPluginIdsAsync();
        }

        private void AddUserActionToQueue(Guid pluginId, UserAction userAction)
        {
            Log.Info($"ResponseCache.{nameof(AddUserActionToQueue)} started");

            if (!QueuesByPluginId.ContainsKey(pluginId))
            {
                QueuesByPluginId.Add(pluginId, new ResponseQueues());
            }
            QueuesByPluginId[pluginId].UserActions.Enqueue(userAction);
        }

        private void AddOperationResultToQueue(Guid pluginId, OperationResult operationResult)
        {
            Log.Info($"ResponseCache.{nameof(AddOperationResultToQueue)} started");

            if (!QueuesByPluginId.ContainsKey(pluginId))
            {
                QueuesByPluginId.Add(pluginId, new ResponseQueues());
            }
            QueuesByPluginId[pluginId].OperationResults.Enqueue(operationResult);
        }

        private async Task RunQueuesForPluginIdAsync(Guid pluginId, ResponseQueues queues)
        {
            Log.Info($"ResponseCache.{nameof(RunQueuesForPluginIdAsync)} started");

            // A null handler means the plugin cannot be reached now; its queues are left intact
            // for a later run.
            var response = GetPluginFunc(pluginId);
            if (response == null)
            {
                return;
            }

            // Results are drained before actions for the same plugin.
            await ForwardOperationResultsAsync(pluginId, queues.OperationResults, response);
            await ForwardUserActionsAsync(pluginId, queues.UserActions, response);
        }

        private async Task ForwardUserActionsAsync(Guid pluginId, Queue<UserAction> actionQ, INotificationResponse response)
        {
            Log.Info($"ResponseCache.{nameof(ForwardUserActionsAsync)} started");

            while (actionQ.Count > 0)
            {
                try
                {
                    // Peek rather than Dequeue: if NotificationActivated throws, the action stays
                    // at the head, so the next run retries it first and order is kept.
                    var action = actionQ.Peek();
                    await response.NotificationActivated(action, CancellationToken.None);
                    actionQ.Dequeue();
                    // If removal from storage fails, the action is already out of the queue but
                    // remains stored, so only a later restore brings it back.
                    await UserActionStorage.RemoveAsync(pluginId, action.Guid);
                    Log.Trace($"{nameof(ResponseCache)}.{nameof(ForwardUserActionsAsync)}: {action.NotificationId}");
                }
                catch (Exception ex)
                {
                    var message = $"{nameof(ResponseCache)}.{nameof(ForwardUserActionsAsync)} failed: {ex.Message}";
                    Log.Error(ex, message);
                    // Stops at the first failure instead of skipping, so later items never
                    // overtake the failed one.
                    break;
                }
            }
        }

        private async Task ForwardOperationResultsAsync(Guid pluginId, Queue<OperationResult> resultQ, INotificationResponse response)
        {
            Log.Info($"ResponseCache.{nameof(ForwardOperationResultsAsync)} started");

            while (resultQ.Count > 0)
            {
                try
                {
                    // Uses the same peek, send, dequeue, remove order as for user actions. A throw
                    // from NotificationOperationAcknowledged leaves the result queued.
                    var result = resultQ.Peek();
                    await response.NotificationOperationAcknowledged(result, CancellationToken.None);
                    resultQ.Dequeue();
                    await OperationResultStorage.RemoveAsync(pluginId, result.Guid);
                    Log.Trace($"{nameof(ResponseCache)}.{nameof(ForwardOperationResultsAsync)}: {result.NotificationId}");
                }
                catch (Exception ex)
                {
                    var message = $"{nameof(ResponseCache)}.{nameof(ForwardOperationResultsAsync)} failed: {ex.Message}";
                    Log.Error(ex, message);
                    break;
                }
            }
        }
    }
}
