using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// PopupResponseHandler provides:
    /// HandlePopupInteraction() : for Popup response from user
    /// HandleClosePopup(): for Popup close trigger
    /// The operations must be atomic and re - entrant.
    /// </summary>
    internal class PopupResponseHandler : IPopupResponseHandler
    {
        /// <summary>
        /// Console logging instance
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The Event handlers for each plugin will send all Popup interaction events to this
        /// systrayNotificationPluginController: to import/export notification manager instance
        /// </summary>
        private readonly ISystrayNotificationPluginController _systrayNotificationPluginController;

        /// <summary>
        /// The Notification Plugin is responsible receiving the toast activation and passing it either to application or dashboard
        /// </summary>
        private readonly INotificationSystray _notificationPlugin;

        /// <summary>
        /// Stores the OpenNotifications instance
        /// </summary>
        private readonly IOpenNotifications _openNotifications;

        /// <summary>
        /// Initializes a new instance of the PopupResponseHandler class. This subscribes to the PopupInteraction events to handle user response for all plugins custom popups.
        /// [See the Arguments section of the acOnActivated page](http://msdn.microsoft.com/en-us/library/windows/desktop/dd405516#acOnActivated)
        /// shows all of the ActivationType cases and the related information passed back to the NotificationEventHandler.OnActivated
        /// delegate. The NotificationEventHandlers.OnActivated implementations are supposed to do the specific behavior for each notification based on the toast response
        /// </summary>
        /// <param name="log">log instance</param>
        /// <param name="customPopupPluginContainer">Custom Popup Plugin Container</param>
        /// <param name="systrayNotificationPluginController">Systray Notification Plugin Controller</param>
        /// <param name="notificationPlugin">Notification Plugin</param>
        /// <param name="openNotifications">Open Notifications dictionary</param>
        public PopupResponseHandler(
            ILog log,
            ICustomPopupPluginContainer customPopupPluginContainer,
            ISystrayNotificationPluginController systrayNotificationPluginController,
            INotificationSystray notificationPlugin,
            IOpenNotifications openNotifications)
        {
            Microsoft.Requires.NotNull(log, nameof(log));
            Microsoft.Requires.NotNull(customPopupPluginContainer, nameof(customPopupPluginContainer));
            Microsoft.Requires.NotNull(systrayNotificationPluginController, nameof(systrayNotificationPluginController));
            Microsoft.Requires.NotNull(notificationPlugin, nameof(notificationPlugin));
            Microsoft.Requires.NotNull(openNotifications, nameof(openNotifications));

            _log = log;
            _systrayNotificationPluginController = systrayNotificationPluginController;
            _notificationPlugin = notificationPlugin;
            _openNotifications = openNotifications;

            // Handlers are attached once, to the plugins present at construction; plugins added to
            // the container later are never subscribed.
            foreach (ICustomPopupPlugin plugin in customPopupPluginContainer.GetAllPlugins())
            {
                plugin.PopupInteraction += HandlePopupInteraction;
            }
        }

        /// <summary>
        /// Method for handling PopupInteraction event on UserAction
        /// </summary>
        /// <param name="sender">sender of the object</param>
        /// <param name="pid">pid object containing useraction info for Popup</param>
        public async void HandlePopupInteraction(object sender, PopupInteractionData pid)
        {
            try
            {
                Microsoft.Requires.NotNull(pid, nameof(pid));
                _log.Info($"HandlePopupInteraction started");

                // If the open notifications dictionary did not contain the same notification ID, then we move right out.
                // This is to avoid timing issues where the user clicked the same popup twice in a superfast succession.
                // First Click will result in Popup close and open notifications dictionary removal and the second Interaction event will remove the timer
                // because of the notification ID mismatch, which event leak & crash the systray
                if (!_openNotifications.ContainsKey(pid.NotificationId))
                {
                    _log.Info($"{pid.NotificationId} Popup is not found");
                    return;
                }

                // UX popup application may return system generated notification id null or empty string (empty guid). Handle it and return
                Guid? pluginId = _openNotifications.GetNotificationData(pid.NotificationId)?.PluginId;

                // Each GetNotificationData call looks the id up again, so the plugin id and the
                // popup can come from different moments if the entry is removed in between.
                var popup = _openNotifications.GetNotificationData(pid.NotificationId)?.UxPopup;
                if (popup != null)
                {
                    // Unhooking before Close stops HandleClosePopup from running for this popup,
                    // so the dictionary entry is removed only once, on the next line.
                    popup.Closed -= HandleClosePopup;
                    popup.Close();
                }

                _openNotifications.Remove(pid.NotificationId);

                // Send the Action to NotificationManager only if the pluginId still exists
                if (pluginId != null)
                {
                    var notificationId = pid.NotificationId;
                    var webHandle = SystrayNotificationPlugin.Sid;
                    var activationData = pid.ActivationData;

                    var notificationUserAction = new UserAction(pluginId.Value, notificationId, webHandle, activationData);

                    // Throwing here skips forwarding during shutdown; the exception is caught and
                    // logged below rather than escaping the async void method.
                    _systrayNotificationPluginController.StartupCancellationToken.ThrowIfCancellationRequested();

                    if (_systrayNotificationPluginController.IsNotificationPluginAvailable())
                    {
                        _log.Debug($"Sending User action on Popup on {notificationUserAction.NotificationId}");
                        // This is async void, so any exception after this await must be caught
                        // here; an uncaught one would surface on the synchronization context and
                        // could end the process.
                        await _notificationPlugin.NotificationActivatedAsync(notificationUserAction, _systrayNotificationPluginController.StartupCancellationToken);
                    }
                    else
                    {
                        _log.Error("Notification Plugin does not exist");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation and a null pid, is logged and swallowed so
                // one bad event cannot bring down the event source.
                var errMsg = $"HandlePopupInteraction failed: {ex.Message}";
                _log.Error(ex, errMsg);
            }
        }

        /// <summary>
        /// Method for handling PopupInteraction event of Closed type on Popup Window
        /// </summary>
        /// <param name="sender">sender of the object</param>
        /// <param name="e">e object containing the event Arch</param>
        public void HandleClosePopup(object sender, EventArgs e)
        {
            _log.Info("HandleClosePopup started");
            try
            {
                if (sender is not IUXPopup popup)
                {
                    _log.Error("HandleClosePopup:Sender object is null or it's not IUXPopup");
                    return;
                }

                // The popup Tag must hold the notification id as a Guid string; a null or
                // malformed Tag throws here and is logged by the catch below.
                var notificationId = new Guid(popup.Tag);

                Guid? pluginId = _openNotifications.GetNotificationData(notificationId)?.PluginId;

                // notificationId might not exist in open notification. Handle it.
                if (pluginId == null)
                {
                    _log.Error($"{notificationId} notification, PluginId is not found in OpenNotifications");
                    return;
                }

                if (popup.UserClosed)
                {
                    _log.Trace($"User closed the popup, notificationId: {notificationId}");
                }
                else
                {
                    // Popup got auto closed
                    _log.Trace($"Popup got auto closed, notificationId: {notificationId}");
                }

                // Removing the entry marks the popup as no longer open, so a late
                // HandlePopupInteraction for the same id returns early instead of forwarding a
                // response.
                _openNotifications.Remove(notificationId);
            }
            catch (Exception ex)
            {
                var errMsg = $"HandleClosePopup failed: {ex.Message}";
                _log.Error(ex, errMsg);
            }
        }
    }
}
