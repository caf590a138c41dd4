/*
 * Carries out add, update and remove requests for custom popups that belong to registered popup
 * plugins. ProcessPopupOperationAsync picks a branch by the operation's source type. Each branch
 * finds the plugin by the systray plugin id, lets it build or update content on the UI dispatcher,
 * and records shown popups in the open-notifications store, keyed by notification id. When a step
 * fails, the helper sends the failure acknowledgement itself and returns null, which the caller
 * passes on as a null result. Otherwise the caller gets a ResultType for the finished step.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;
using Microsoft;
using BELVEDOR.Common.Extensions;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;
using System;
using System.Threading.Tasks;

namespace BELVEDOR.Systray.NotificationPlugin
{

    // CustomPopupOpController Class
    internal class CustomPopupOpController : ICustomPopupOpController
    {
        /// <summary>
        /// Private data member
        /// </summary>
        private readonly ICustomPopupPluginContainer _customPopupPluginContainer;
        /// <summary>
        /// Shared record of shown popups: the add path fills it, update and remove need an entry
        /// for the notification id, and remove deletes that entry.
        /// </summary>
        private readonly IOpenNotifications _openNotifications;
        private readonly ILog _log;
        private readonly INotificationOpResponseHandler _notificationOpResponseHandler;
        /// <summary>
        /// Its HandleClosePopup is attached to each popup when it is created and detached before a
        /// close made by the remove path.
        /// </summary>
        private readonly IPopupResponseHandler _popupResponseHandler;
        private readonly IPopupMgr _popupMgr;
        /// <summary>
        /// Every plugin call, and every popup creation, display and close, goes through this
        /// wrapper's Invoke.
        /// </summary>
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        /// <param name="notificationOpResponseHandler"></param>
        /// <param name="customPopupPluginContainer"></param>
        /// <param name="popupResponseHandler"></param>
        /// <param name="openNotifications"></param>
        /// <param name="popupMgr"></param>
        /// <param name="dispatcherWrapper"></param>
        public CustomPopupOpController(ILog log, INotificationOpResponseHandler notificationOpResponseHandler,
            ICustomPopupPluginContainer customPopupPluginContainer, IPopupResponseHandler popupResponseHandler, IOpenNotifications openNotifications,
            IPopupMgr popupMgr, IDispatcherWrapper dispatcherWrapper)
        {
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(notificationOpResponseHandler, nameof(notificationOpResponseHandler));
            Requires.NotNull(customPopupPluginContainer, nameof(customPopupPluginContainer));
            Requires.NotNull(popupResponseHandler, nameof(popupResponseHandler));
            Requires.NotNull(openNotifications, nameof(openNotifications));
            Requires.NotNull(popupMgr, nameof(popupMgr));
            Requires.NotNull(dispatcherWrapper, nameof(dispatcherWrapper));
            _log = log;
            _notificationOpResponseHandler = notificationOpResponseHandler;
            _customPopupPluginContainer = customPopupPluginContainer;
            _popupResponseHandler = popupResponseHandler;
            _openNotifications = openNotifications;
            _popupMgr = popupMgr;
            _dispatcherWrapper = dispatcherWrapper;
        }

        // Methods

        /// <summary>
        /// Process Popup Operation
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public async Task<ResultType?> ProcessPopupOperationAsync(INotificationOperation op)
        {
            Requires.NotNull(op, nameof(op));
            _log.Info("ProcessPopupOperationAsync started");
            // Stays at the enum's zero value for any source type other than the three handled
            // below, and that value is what gets returned.
            var opResultType = default(ResultType);
            switch (op.NotificationSourceType)
            {
                case NotificationSourceType.AddCustomPopup:
                    var customPopupMetaData = await GetCustomPopupMetaDataAsync(op);
                    // A null here means the helper has already sent the failure acknowledgement,
                    // and the method returns null instead of a ResultType.
                    if (customPopupMetaData is null)
                    {
                        return null;
                    }
                    // opResultType is assigned inside this delegate, so the value returned after
                    // the switch reflects the popup only if the delegate has run by the time
                    // Invoke returns.
                    _dispatcherWrapper.Invoke(() =>
                    {
                        var uxPopup = AddPopupOperation(customPopupMetaData);
                        if (uxPopup != null)
                        {
                            // The popup's Tag holds the notification id as text, and the store
                            // entry links that id to the sender's plugin id and to the popup
                            // control.
                            uxPopup.Tag = $"{op.NotificationParameters.NotificationId}";
                            _openNotifications.Add(op.NotificationParameters.NotificationId, op.NotificationParameters.PluginId, uxPopup);
                            _log.Trace($"Added in _openNotifications NotificationId: {op.NotificationParameters.NotificationId}, SysTrayPluginId: {op.SysTrayPluginId.GetValueOrDefault()} ");
                            // The close handler is attached before Show, so it is already in place
                            // for any close of the shown popup.
                            uxPopup.Closed += _popupResponseHandler.HandleClosePopup;
                            uxPopup.Show();
                            opResultType = ResultType.Success;
                        }
                        else
                        {
                            // A null popup from the popup manager counts as a failure, and nothing
                            // is added to the open-notifications store in that case.
                            opResultType = ResultType.CustomTextPopupFailure;
                        }
                    });
                    break;

                case NotificationSourceType.UpdateCustomPopup:
                    var updPopup = await UpdateCustomPopupMetaDataAsync(op);
                    if (!updPopup.HasValue)
                    {
                        return null;
                    }
                    // As in the remove branch, a non-null helper result maps true to Success and
                    // false to CustomTextPopupFailure.
                    opResultType = updPopup.Value ? ResultType.Success : ResultType.CustomTextPopupFailure;
                    break;

                case NotificationSourceType.RemoveCustomPopup:
                    var remPopup = await RemoveCustomPopupAsync(op);
                    if (!remPopup.HasValue)
                    {
                        return null;
                    }
                    opResultType = remPopup.Value ? ResultType.Success : ResultType.CustomTextPopupFailure;
                    break;
            }
            return opResultType;
        }

        /// <summary>
        /// Get Operation Result
        /// </summary>
        /// <param name="op"></param>
        /// <param name="resultType"></param>
        /// <returns></returns>
        private static OperationResult GetOperationResult(INotificationOperation op, ResultType resultType)
        {
            // Builds the acknowledgement payload from the operation's plugin and notification ids,
            // this plugin's Sid, the operation type and the chosen result.
            return new OperationResult(op.NotificationParameters.PluginId, op.NotificationParameters.NotificationId, SystrayNotificationPlugin.Sid,
                op.NotificationOperationType, resultType);
        }

        /// <summary>
        /// Get Custom Popup Meta Data Async
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private async Task<CustomPopupMetaData?> GetCustomPopupMetaDataAsync(INotificationOperation op)
        {
            _log.Info("GetCustomPopupMetaDataAsync started");
            // A missing SysTrayPluginId is looked up as Guid.Empty; the lookup uses the systray
            // plugin id, while the log line below reports the parameters' PluginId.
            var customPopupPlugin = _customPopupPluginContainer.GetCustomPopupPlugin(op.SysTrayPluginId.GetValueOrDefault());
            if (customPopupPlugin is null)
            {
                _log.Trace($"Custom Popup plugin: {op.NotificationParameters.PluginId} plugin is not found");
                var notFound = GetOperationResult(op, ResultType.CustomTextPopupApiPluginNotFound);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(notFound);
                return null;
            }

            _log.Trace($"Inside GetCustomPopupMetaDataAsync Thread: {System.Threading.Thread.CurrentThread.GetApartmentState()}");
            // Declared outside the delegate so that the result of NewPopup, which is made on the
            // dispatcher, can be read after Invoke returns.
            CustomPopupMetaData? popupMetaData = null;

            // Keeping the entire functionality on Dispatcher - breaks the call when there is await
            _dispatcherWrapper.Invoke(() =>
            {
                _log.Trace($"Inside dispatcher Thread: {System.Threading.Thread.CurrentThread.GetApartmentState()}");
                // NewPopup receives the notification id and the operation's custom notification,
                // and the metadata it returns is the only content used to build the popup.
                popupMetaData = customPopupPlugin.NewPopup(op.NotificationParameters.NotificationId, op.CustomNotification.RequiresNotNull(nameof(op.CustomNotification)));
            });

            _log.Trace($"After dispatcher Thread: {System.Threading.Thread.CurrentThread.GetApartmentState()}");

            // There are three outcomes. Metadata with content is returned for display. Null
            // metadata sends CustomTextPopupDataNull, and metadata without CustomContent sends
            // CustomTextPopupMsgIdNull; both of these failure cases return null.
            if (popupMetaData?.CustomContent != null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} returned PopupMetaData/CustomContent");
                return popupMetaData;
            }

            else if (popupMetaData == null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} popupMetaData is null");
                var popupNull = GetOperationResult(op, ResultType.CustomTextPopupDataNull);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(popupNull);
            }
            else
            {
                _log.Info($"{op.NotificationParameters.PluginId} xmlPayload is null");
                var xmlNull = GetOperationResult(op, ResultType.CustomTextPopupMsgIdNull);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(xmlNull);
            }
            return null;
        }

        /// <summary>
        /// Update Custom Popup Meta Data Async
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private async Task<bool?> UpdateCustomPopupMetaDataAsync(INotificationOperation op)
        {
            _log.Info("UpdateCustomPopupMetaDataAsync started");
            // Only popups that the add branch created and that have not yet been removed can be
            // updated; otherwise CustomTextPopupNotFoundToUpdate is acknowledged and null is
            // returned.
            if (!_openNotifications.ContainsKey(op.NotificationParameters.NotificationId))
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Popup is not found");
                var notFoundToUpdate = GetOperationResult(op, ResultType.CustomTextPopupNotFoundToUpdate);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(notFoundToUpdate);
                return null;
            }

            var customPopupPlugin = _customPopupPluginContainer.GetCustomPopupPlugin(op.SysTrayPluginId.GetValueOrDefault());
            if (customPopupPlugin is null)
            {
                _log.Trace($"{op.NotificationParameters.PluginId} plugin is not found");
                var notFound = GetOperationResult(op, ResultType.CustomTextPopupApiPluginNotFound);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(notFound);
                return null;
            }

            _log.Info($"{op.NotificationParameters.PluginId} plugin found for Update Notification.");

            // The plugin updates its popup content by notification id on the dispatcher; the
            // stored popup control itself is not touched here.
            _dispatcherWrapper.Invoke(() =>
            {
                customPopupPlugin.UpdatePopup(op.NotificationParameters.NotificationId, op.CustomNotification.RequiresNotNull(nameof(op.CustomNotification)));
            });

            // True is returned once the update call has been made, so the caller reports Success.
            return true;
        }

        /// <summary>
        /// Remove Custom Popup Async
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private async Task<bool?> RemoveCustomPopupAsync(INotificationOperation op)
        {
            _log.Info("RemoveCustomPopupAsync started");
            // Removal uses the same not-found check, and the same CustomTextPopupNotFoundToUpdate
            // result, as the update path.
            if (!_openNotifications.ContainsKey(op.NotificationParameters.NotificationId))
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Popup is not found");
                var notFoundToRemove = GetOperationResult(op, ResultType.CustomTextPopupNotFoundToUpdate);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(notFoundToRemove);
                return null;
            }

            _log.Info($"{op.NotificationParameters.NotificationId} found in OpenNotification list for Removal.");
            var popup = _openNotifications.GetNotificationData(op.NotificationParameters.NotificationId)?.UxPopup;

            if (popup is not null)
            {
                _dispatcherWrapper.Invoke(() =>
                {
                    // Detaching the handler first means that closing the popup here does not run
                    // HandleClosePopup, so this close is handled only by the remove path.
                    popup.Closed -= _popupResponseHandler.HandleClosePopup;
                    popup.Close();
                });
            }
            else
            {
                _log.Debug($"{op.NotificationParameters.NotificationId} found in OpenNotification, but Popup control is null.");
            }

            // The store entry is dropped whether or not a popup control was present, so a later
            // update or remove of this id gets the not-found acknowledgement.
            _openNotifications.Remove(op.NotificationParameters.NotificationId);
            return true;
        }

        /// <summary>
        /// Add Popup Operation method to Create Popup control
        /// </summary>
        /// <param name="customPopupMetaData"></param>
        private IUXPopup? AddPopupOperation(CustomPopupMetaData customPopupMetaData)
        {
            _log.Info("AddPopupOperation started");

            // The null-forgiving operator relies on GetCustomPopupMetaDataAsync returning metadata
            // only when CustomContent is non-null.
            var msgBody = customPopupMetaData.CustomContent!;
            // Center puts the popup in the middle of the screen; any other location, including unset
            // values, at the bottom left.
            PopupMode popupMode = customPopupMetaData.PopupLocation == PopupLocation.Center ? PopupMode.Center : PopupMode.BottomLeft;

            // Returns whatever the popup manager produces; a null result makes the add branch
            // report CustomTextPopupFailure.
            return _popupMgr.AddPopup(popupMode, customPopupMetaData.Title, msgBody, customPopupMetaData.ShowCloseButton,
                                        customPopupMetaData.StayOpen, customPopupMetaData.TimeoutValue);
        }
    }
}
