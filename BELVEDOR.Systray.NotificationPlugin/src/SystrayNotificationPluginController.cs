/*
 * Tracks the condition of a notification plugin and passes changes on to subscribers. The
 * constructor casts the plugin to IFrameworkPluginConditionNotification. If that succeeds, it
 * subscribes to condition changes and fetches the current condition right away. Each fetch runs on
 * the thread pool and stores its result in a shared field. It then fires
 * NotificationPluginConditionEvent under a lock, and only for error and running conditions.
 * IsNotificationPluginAvailable reads that field without the lock, so it returns false until a
 * fetch has completed. Dispose removes the change subscription once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Common.PluginConditions;
using Microsoft;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal class SystrayNotificationPluginController : ISystrayNotificationPluginController, IDisposable
    {
        private readonly ILog _log;
        private readonly INotificationSystray _notificationPlugin;
        /// <summary>
        /// Null when the plugin lacks condition support; then nothing is subscribed, no fetch ever
        /// runs, the condition stays null and availability is always false.
        /// </summary>
        private readonly IFrameworkPluginConditionNotification? _notificationPluginConditionNotification;
        /// <summary>
        /// Serializes the condition switch and event raising of concurrent fetches; the field
        /// itself is assigned before the lock is taken.
        /// </summary>
        private readonly object _lock = new();
        private bool _disposed;
        /// <summary>
        /// Written by thread-pool fetches and read by IsNotificationPluginAvailable; null means no
        /// condition has been stored yet.
        /// </summary>
        private PluginCondition? _notificationPluginCurrentCondition;

        /// <summary>
        /// Only stored for callers; nothing in this class observes the token.
        /// </summary>
        public CancellationToken StartupCancellationToken { get; }

        public event EventHandler<PluginCondition>? NotificationPluginConditionEvent;

        public SystrayNotificationPluginController(ILog log, INotificationSystray notificationPlugin, CancellationToken startupCancellationToken)
        {
            // Requires throws on a null log or plugin, and on a default token, which equals
            // CancellationToken.None.
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(notificationPlugin, nameof(notificationPlugin));
            Requires.NotDefault(startupCancellationToken, nameof(startupCancellationToken));

            _log = log;
            _notificationPlugin = notificationPlugin;
            StartupCancellationToken = startupCancellationToken;
            // The 'as' cast yields null rather than throwing when the plugin does not implement
            // the condition interface.
            _notificationPluginConditionNotification = _notificationPlugin as IFrameworkPluginConditionNotification;

            if (_notificationPluginConditionNotification is null)
            {
                _log.Trace("_notificationPluginConditionNotification is null");
            }
            else
            {
                // Subscribing before the first fetch means a change signalled during construction
                // still starts its own fetch.
                _notificationPluginConditionNotification.PluginConditionChangeHandler += NotificationPluginCondition_ConditionChangeHandler;
                _log.Trace("Subscribed to PluginCondition changes on notificationPlugin");

                // Starts the initial fetch without waiting for it, so the constructor returns
                // before the condition is known.
                GetNotificationPluginCondition();
            }
        }

        public bool IsNotificationPluginAvailable()
        {
            _log.Info("SystrayNotificationPluginController.IsNotificationPluginAvailable started");
            bool returnVal;

            // Example: before any fetch completes the field is null and the result is false; a
            // running condition gives true, as does any other non-error condition type.
            if (_notificationPluginCurrentCondition is null ||
                _notificationPluginCurrentCondition is PluginErrorCondition)
            {
                returnVal = false;
            }
            else
            {
                returnVal = true;
            }

            _log.Trace($"{nameof(IsNotificationPluginAvailable)} has been called, return value is {returnVal}");
            return returnVal;
        }

        private void RaiseNotificationPluginStatusChange(PluginCondition pluginCondition)
        {
            _log.Info("SystrayNotificationPluginController.RaiseNotificationPluginStatusChange started");

            // This check exists only to log the case where nobody listens.
            if (NotificationPluginConditionEvent is null)
            {
                _log.Trace($"{nameof(NotificationPluginConditionEvent)} is null, current pluginCondition is {pluginCondition}");
            }
            else
            {
                // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
                // between the check and the call.
                EventHandler<PluginCondition>? invocationList = NotificationPluginConditionEvent;
                // Passes CancellationToken.None, so dispatch is not tied to the startup token or
                // to disposal.
                invocationList?.AsyncFireAndForget(this, pluginCondition, CancellationToken.None, _log);
            }

            _log.Info($"Notified the plugin condition change {pluginCondition}");
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the dispose pattern correct for derived classes that add a
            // finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ignores sender and args; every change signal triggers a fresh fetch of the whole
        /// condition.
        /// </summary>
        private void NotificationPluginCondition_ConditionChangeHandler(object? sender, EventArgs e)
        {
            GetNotificationPluginCondition();
        }

        private void GetNotificationPluginCondition()
        {
            _log.Info("SystrayNotificationPluginController.GetNotificationPluginCondition started");

            // Runs the fetch on the thread pool and discards the task, so the constructor or
            // change handler returns at once.
            _ = Task.Run(async () =>
            {
                // The direct cast holds because this method is only reached after the
                // constructor's 'as' cast succeeded.
                _notificationPluginCurrentCondition = await ((IFrameworkPluginConditionNotification)_notificationPlugin).CurrentConditionAsync();

                lock (_lock)
                {
                    // Only PluginErrorCondition and PluginRunningCondition raise the event; any
                    // other condition, or null, is stored but not announced.
                    switch (_notificationPluginCurrentCondition)
                    {
                        case PluginErrorCondition:
                            {
                                _log.Info("GetNotificationPluginCondition plugin is in PluginErrorCondition, SystrayNotificationPluginController");
                                RaiseNotificationPluginStatusChange(_notificationPluginCurrentCondition);
                                break;
                            }

                        case PluginRunningCondition:
                            {
                                _log.Info("GetNotificationPluginCondition plugin is in PluginRunningCondition, SystrayNotificationPluginController");
                                RaiseNotificationPluginStatusChange(_notificationPluginCurrentCondition);
                                break;
                            }
                    }
                }
            });
        }

        /// <summary>
        /// Internal implementation of IDisposable.
        /// </summary>
        /// <param name="disposing">When true,it is called by the Dispose of the service component</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls no-ops; only the first call unsubscribes.
            if (_disposed)
            {
                return;
            }

            // Unsubscribing only on the disposing path avoids touching other objects from a
            // finalizer.
            if (disposing)
            {
                if (_notificationPluginConditionNotification is not null)
                {
                    // Stops the plugin from triggering new fetches; a fetch already running still
                    // completes and may raise the event.
                    _notificationPluginConditionNotification.PluginConditionChangeHandler -= NotificationPluginCondition_ConditionChangeHandler;
                }
            }

            _disposed = true;
        }
    }
}
