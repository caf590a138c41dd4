/*
 * Buffers operation acknowledgements and user actions and forwards them to the notification plugin
 * once it can take them. Each send method checks the startup cancellation token and plugin
 * availability, then either awaits the plugin call or puts the item in one of two concurrent
 * queues. Clicks raised by the activation strategy feed the user-action path. When the controller
 * reports a PluginRunningCondition, the handler drains both queues through the same send methods,
 * so an item that fails again is requeued. The two list methods return snapshots of what is still
 * waiting.
 */
using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using BELVEDOR.Common.Extensions;
using BELVEDOR.Manager.Interfaces;
using Microsoft;

namespace BELVEDOR.Systray.NotificationPlugin
{
    #region NotificationOpResponseHandler

    /// <summary>
    /// NotificationOpResponseHandler Class
    /// </summary>
    internal class NotificationOpResponseHandler : INotificationOpResponseHandler, IDisposable
    {
        #region Private members
        /// <summary>
        /// Acknowledgements waiting for the plugin. A concurrent queue is used because the send
        /// methods, the click handler and the Task.Run drain work can touch it from different
        /// threads.
        /// </summary>
        private readonly ConcurrentQueue<OperationResult> _pendingOperationAcknowledges = new ConcurrentQueue<OperationResult>();
        /// <summary>
        /// User actions waiting for the plugin, queued and retried the same way as the
        /// acknowledgements.
        /// </summary>
        private readonly ConcurrentQueue<UserAction> _pendingUserActions = new ConcurrentQueue<UserAction>();

        private readonly INotificationOpActivationStrategy _notificationOpActivationStrategy;
        private readonly INotificationSystray _notificationPlugin;
        private readonly ISystrayNotificationPluginController _systrayNotificationPluginController;

        private readonly ILog _log;

        /// <summary>
        /// Set by Dispose(bool), so a second Dispose call does not unsubscribe again.
        /// </summary>
        private bool _disposed;
        #endregion

        #region c'tor
        /// <summary>
        /// Requires.NotNull throws ArgumentNullException for any missing dependency. The handler
        /// subscribes to both events here, so it gets clicks and condition changes as soon as it is
        /// built.
        /// </summary>
        public NotificationOpResponseHandler(ILog log, ISystrayNotificationPluginController systrayNotificationPluginController,
            INotificationSystray notificationPlugin, INotificationOpActivationStrategy notificationOperationActivationStrategy)
        {
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(systrayNotificationPluginController, nameof(systrayNotificationPluginController));
            Requires.NotNull(notificationPlugin, nameof(notificationPlugin));
            Requires.NotNull(notificationOperationActivationStrategy, nameof(notificationOperationActivationStrategy));

            _log = log;
            _systrayNotificationPluginController = systrayNotificationPluginController;
            _notificationOpActivationStrategy = notificationOperationActivationStrategy;
            _notificationPlugin = notificationPlugin;
            // Every click from the activation strategy goes through
            // SendNotificationOperationActivatedAsync, so clicks are also queued while the plugin
            // is unavailable.
            _notificationOpActivationStrategy.NotificationClicked += NotificationOpActivationStrategy_NotificationClicked;
            // Only the click subscription is removed in Dispose; the plugin-condition subscription
            // stays attached.
            _systrayNotificationPluginController.NotificationPluginConditionEvent += OnNotificationPluginConditionChangedEvent;
        }

        #endregion c'tor

        #region INotificationOpResponseHandler Members

        /// <summary>
        /// SendNotificationOperationAcknowledgedAsync
        /// </summary>
        public async Task SendNotificationOperationAcknowledgedAsync(OperationResult operationResult)
        {
            // The whole body is inside try, so callers, including the async void handlers, never
            // see an exception from the send itself; failures are only logged.
            try
            {
                // The null check sits inside try, so a null argument is caught and logged below
                // rather than thrown to the caller.
                Requires.NotNull(operationResult, nameof(operationResult));
                _log.Info($"{nameof(SendNotificationOperationAcknowledgedAsync)} started");
                var token = _systrayNotificationPluginController.StartupCancellationToken;
                // When startup is cancelled this throws OperationCanceledException, which is only
                // logged and not queued, so the acknowledgement is dropped.
                token.ThrowIfCancellationRequested();

                // If the plugin is unavailable, the item waits in the queue until the next
                // PluginRunningCondition triggers a drain.
                if (_systrayNotificationPluginController.IsNotificationPluginAvailable())
                {
                    _log.Trace($"Sending NotificationOpAcknowledged on {operationResult.NotificationId}: {operationResult.NotificationOperationType}");
                    // Awaiting the call means a plugin failure reaches the catch block below,
                    // where it can be requeued.
                    await _notificationPlugin.NotificationOperationAcknowledgedAsync(
                        operationResult, _systrayNotificationPluginController.StartupCancellationToken);
                }
                else
                {
                    _pendingOperationAcknowledges.Enqueue(operationResult);
                }
            }
            catch (Exception exc)
            {
                // Only plugin and invalid-operation failures are requeued; other exceptions, such
                // as a null argument, are dropped.
                if (exc is NotificationPluginException || exc is InvalidOperationException)
                {
                    // The requeued item goes to the back of the queue, so delivery order is not
                    // preserved across retries.
                    _pendingOperationAcknowledges.Enqueue(operationResult);
                }
                string message = "SendNotificationOperationAcknowledgedAsync failed: " + exc.Message;
                // Null-conditional access is needed because this block also runs when the argument
                // was null.
                _log.Trace($"NotificationOpAcknowledged Exception {operationResult?.NotificationId}: {operationResult?.NotificationOperationType}");
                _log.Error(exc, message);
            }
        }

        /// <summary>
        /// SendNotificationOperationActivatedAsync
        /// </summary>
        public async Task SendNotificationOperationActivatedAsync(UserAction userAction)
        {
            // Follows the same steps as the acknowledgement path: validate, check cancellation,
            // then send or queue.
            try
            {
                Requires.NotNull(userAction, nameof(userAction));
                _log.Info($"{nameof(SendNotificationOperationActivatedAsync)} started");
                // As with acknowledgements, a cancelled startup drops the action after logging,
                // because OperationCanceledException is not one of the requeued types.
                _systrayNotificationPluginController.StartupCancellationToken.ThrowIfCancellationRequested();

                if (_systrayNotificationPluginController.IsNotificationPluginAvailable())
                {
                    _log.Trace($"Sending SendNotificationOpActivated on {userAction.NotificationId}");
                    await _notificationPlugin.NotificationActivatedAsync(
                        userAction, _systrayNotificationPluginController.StartupCancellationToken);
                }
                else
                {
                    _pendingUserActions.Enqueue(userAction);
                }
            }
            catch (Exception exc)
            {
                // Only plugin and invalid-operation failures put the action back, at the end of
                // the queue.
                if (exc is NotificationPluginException || exc is InvalidOperationException)
                {
                    _pendingUserActions.Enqueue(userAction);
                }
                string message = "SendNotificationOperationActivatedAsync failed: " + exc.Message;
                _log.Error(exc, message);
            }
        }

        #endregion INotificationOpResponseHandler Members

        #region IOpEventListProcessor Members

        /// <summary>
        /// GetPendingUserAckList
        /// </summary>
        public IList<OperationResult> GetPendingUserAckList()
        {
            // Returns a snapshot copy. Items stay queued, and later changes to the queue do not
            // show in it.
            return _pendingOperationAcknowledges.ToList();
        }

        /// <summary>
        /// GetPendingUserActionList
        /// </summary>
        public IList<UserAction> GetPendingUserActionList()
        {
            // Returns a copy, so the caller can't dequeue items, and the items stay queued.
            return _pendingUserActions.ToList();
        }

        #endregion IOpEventListProcessor Members
        #region IDisposable

        /// <summary>
        /// Standard dispose pattern. There is no finalizer here, so SuppressFinalize only matters
        /// for derived types.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        #region Private methods
        
        /// <summary>
        /// Send user action through to manager
        /// </summary>
        private async void NotificationOpActivationStrategy_NotificationClicked(object sender, UserAction userAction)
        {
            // Event handlers must return void, hence async void. Errors from the send are caught
            // inside it.
            await SendNotificationOperationActivatedAsync(userAction);
        }
        /// <summary>
        /// Ignores a null condition silently. It logs and skips any condition that is not
        /// PluginRunningCondition, so only a running plugin starts a drain.
        /// </summary>
        private async void OnNotificationPluginConditionChangedEvent(object sender, PluginCondition pluginCondition)
        {
            _log.Info($"{nameof(OnNotificationPluginConditionChangedEvent)} started");
            if (pluginCondition == null)
            {
                return;
            }
            if (pluginCondition is not PluginRunningCondition)
            {
                _log.Warning($"{nameof(OnNotificationPluginConditionChangedEvent)} received {pluginCondition}, skipped checking to see if there are any pending items to process");
                return;
            }
            _log.Trace($"Received plugin condition changed in NotificationOpResponseHandler class");

            // Drains acknowledgements before user actions. It stops as soon as the plugin becomes
            // unavailable, leaving the rest for the next running condition.
            var pendingAcknowledgeCount = _pendingOperationAcknowledges.Count;
            // The count captured before the loop bounds the pass, so a requeued failure is not
            // retried in a tight loop. For example, with 3 queued the checks 3>0, 2>0 and 1>0 pass
            // and 0>0 stops. IsEmpty ends the pass early if the queue runs dry.
            while (pendingAcknowledgeCount-- > 0 && !_pendingOperationAcknowledges.IsEmpty)
            {
                if (!_systrayNotificationPluginController.IsNotificationPluginAvailable())
                {
                        return;
                }

                // TryDequeue can fail if another thread took the item. That iteration still counts
                // against the captured total.
                if (_pendingOperationAcknowledges.TryDequeue(out OperationResult operationResult))
                {
                    // A failed resend can requeue the item; it is retried on the next running
                    // condition, as each pass handles only the items queued when it started.
                    await Task.Run(() =>
                    {
                        // Each send is awaited before the next dequeue, so items are resent one at
                        // a time in queue order.
                        return SendNotificationOperationAcknowledgedAsync(operationResult);
                    });
                }
            }

            // User actions are resent only after every pending acknowledgement has been tried.
            var pendingUserActionCount = _pendingUserActions.Count;
            // Same bounded pass as for acknowledgements, using the user-action count taken when
            // this loop starts.
            while (pendingUserActionCount-- > 0 && !_pendingUserActions.IsEmpty)
            {
                if (!_systrayNotificationPluginController.IsNotificationPluginAvailable())
                {
                        return;
                }
                if (_pendingUserActions.TryDequeue(out UserAction userAction))
                {
                    // Awaited one at a time. A failed send requeues the action for a later running
                    // condition.
                    await Task.Run(() =>
                    {
                        return SendNotificationOperationActivatedAsync(userAction);
                    });

                }
            }
        }
        /// <summary>
        /// The class holds no unmanaged state, so the path with disposing false only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Detaching the click handler stops new clicks from reaching this instance after
                // disposal.
                _notificationOpActivationStrategy.NotificationClicked -= NotificationOpActivationStrategy_NotificationClicked;
            }
            _disposed = true;
        }
        #endregion Private methods
    }

    #endregion NotificationOpResponseHandler
}
