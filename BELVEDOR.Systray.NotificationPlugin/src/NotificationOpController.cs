/*
 * Subscribes to the notification plugin's new-operation event and raises ProcessNextOperation when
 * an event is addressed to this instance's SystrayId or carries no id. GetNextAndProcessOperation
 * pulls the next operation under the startup cancellation token and hands it to
 * ProcessNotificationOperationAsync. That method routes the operation by source type to the
 * display handler, to a custom notification plugin, or to the popup controller. Most outcomes are
 * then acknowledged through the response handler. SubscribeToNotificationOperation must be called
 * before any events arrive, and Dispose detaches the handler again.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Extensions;
using BELVEDOR.Common.Extensions;
using BELVEDOR.Manager.Interfaces;
using Microsoft;
using BELVEDOR.Systray.Interfaces;
using System.Globalization;

namespace BELVEDOR.Systray.NotificationPlugin
{
    #region NotificationOpController

    /// <summary>
    /// NotificationOpController - Subscribe to NewNotificationOperation Event , Manage Notification Operations
    /// </summary>
    internal class NotificationOpController : INotificationOpController, IDisposable
    {
        #region private members

        private readonly INotificationSystray _notificationPlugin;
        private readonly ICustomNotificationPluginContainer _customNotificationPluginContainer;
        private readonly INotificationOpDisplayHandler _displayNotificationHandler;
        private readonly ISystrayNotificationPluginController _systrayNotificationPluginController;
        private readonly ILog _log;
        private readonly INotificationOpResponseHandler _notificationOpResponseHandler;
        private readonly ICustomPopupOpController _popupController;

        /// <summary>
        /// Operation types that are blocked while notifications are disallowed. The three popup and
        /// modal types are not listed, so they are still processed when toast notifications are
        /// turned off.
        /// </summary>
        private readonly List<NotificationSourceType> WacNotificationTypes = new()
        {
            NotificationSourceType.ToastNotificationSource,
            NotificationSourceType.ToastWithButtonNotificationSource,
            NotificationSourceType.ProgressBarNotificationSource,
            NotificationSourceType.ProgressBarWithButtonNotificationSource,
            NotificationSourceType.UpdateProgressBarNotificationSource,
            NotificationSourceType.RemoveNotificationSource,
            NotificationSourceType.MetaDataNotificationSource,
            NotificationSourceType.MetaDataUpdateNotificationSource,
            NotificationSourceType.CustomNotificationSource,
            NotificationSourceType.UpdateCustomNotificationSource
        };

        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _disposed;

        #endregion private members

        /// <summary>
        /// Identifies this controller; new-operation events carrying a different non-empty id are
        /// ignored.
        /// </summary>
        public Guid SystrayId { get; }
        #region INotificationController events

        /// <summary>
        /// ProcessNextOperation
        /// </summary>
        public event EventHandler ProcessNextOperation;

        #endregion INotificationController events

        #region c'tor

        /// <summary>
        /// Every dependency must be non-null, and Requires.NotNull throws ArgumentNullException
        /// otherwise; systrayId is stored unchecked, so Guid.Empty is accepted.
        /// </summary>
        public NotificationOpController(ILog log, ISystrayNotificationPluginController systrayNotificationPluginController, INotificationSystray notificationPlugin,
            INotificationOpDisplayHandler displayNotificationHandler, INotificationOpResponseHandler notificationOpResponseHandler,
            ICustomNotificationPluginContainer customNotificationPluginContainer, ICustomPopupOpController popupController,Guid systrayId)
        {
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(systrayNotificationPluginController, nameof(systrayNotificationPluginController));
            Requires.NotNull(notificationPlugin, nameof(notificationPlugin));
            Requires.NotNull(displayNotificationHandler, nameof(displayNotificationHandler));
            Requires.NotNull(notificationOpResponseHandler, nameof(notificationOpResponseHandler));
            Requires.NotNull(customNotificationPluginContainer, nameof(customNotificationPluginContainer));
            Requires.NotNull(popupController, nameof(popupController));

            _log = log;
            _systrayNotificationPluginController = systrayNotificationPluginController;
            _notificationPlugin = notificationPlugin;
            _displayNotificationHandler = displayNotificationHandler;
            _notificationOpResponseHandler = notificationOpResponseHandler;
            _customNotificationPluginContainer = customNotificationPluginContainer;
            _popupController = popupController;
            SystrayId = systrayId;
        }

        #endregion c'tor

        #region INotificationController methods

        /// <summary>
        /// SubscribeToNotificationOperation
        /// </summary>
        public void SubscribeToNotificationOperation()
        {
            _log.Info("SubscribeToNotificationOperation started");
            // Each call adds the handler again, so calling this twice would raise
            // ProcessNextOperation twice per event.
            _notificationPlugin.NewNotificationOperation += NotificationPlugin_NewNotificationOperation;
        }

        /// <summary>
        /// GetNextAndProcessOperation
        /// </summary>

        public async Task<bool> GetNextAndProcessOperation()
        {
            _log.Info("GetNextAndProcessOperation started");
            bool shouldGetNext = false;
            try
            {
                // The calling thread's UI culture is read before the await and passed to the
                // plugin along with the fetch request.
                CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
                var operation = await _notificationPlugin.GetNextNotificationOperationAsync(cultureInfo, _systrayNotificationPluginController.StartupCancellationToken);
                // An operation fetched while startup is being cancelled is dropped unprocessed,
                // and false is returned so the caller stops asking for more.
                if (_systrayNotificationPluginController.StartupCancellationToken.IsCancellationRequested)
                {
                    _log.Info("GetNextAndProcessOperation Did not process the operation because StartupCancellationToken is cancelled");
                    return shouldGetNext;
                }
                if (operation != null)
                {
                    await ProcessNotificationOperationAsync(operation);
                }
                else
                {
                    _log.Trace("Notification plugin returned null");
                }
                // True whenever an operation was dequeued, even if processing it failed, because
                // ProcessNotificationOperationAsync catches its own errors; a null operation means
                // nothing is queued and yields false.
                shouldGetNext = operation != null;
                _log.Trace("Exit GetNextAndProcessOperation..");
            }
            catch (NotificationPluginException exc)
            {
                // Every failure, including cancellation of the token during the fetch, is only
                // logged, and the method falls through to return false rather than throwing.
                string message = "GetNextAndProcessOperation failed: " + exc.Message;
                _log.Error(exc, message);
            }
            catch (OperationCanceledException ocexc)
            {
                string message = "GetNextAndProcessOperation failed: " + ocexc.Message;
                _log.Error(ocexc, message);
            }
            catch (Exception exc)
            {
                string message = "GetNextAndProcessOperation failed: " + exc.Message;
                _log.Error(exc, message);
            }
            return shouldGetNext;
        }

        #endregion INotificationController methods
        #region IDisposable

        /// <summary>
        /// The only resource released is the event subscription, detached in Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
        #region Private methods

        /// <summary>
        /// ProcessNotificationOperationAsync
        /// </summary>
        public async Task ProcessNotificationOperationAsync(INotificationOperation op)
        {
            OperationResult opResult = default;
            // Stays Pending if the source type matches none of the switch cases, and Pending is
            // then what gets acknowledged.
            var result = ResultType.Pending;

            try
            {
                // The null check sits inside the try, so a null op lands in the
                // ArgumentNullException handler, which logs but sends no acknowledgement; building
                // one would need op's parameters.
                Requires.NotNull(op, nameof(op));
                _log.Info($"{nameof(ProcessNotificationOperationAsync)} {op.NotificationParameters.NotificationId}, Type : {op.NotificationOperationType}");

                // With notifications disallowed, toast, progress, metadata and custom operations
                // are acknowledged as NotificationsAllowedSettingDisabled and never reach the
                // display handler.
                if (!_displayNotificationHandler.NotificationsAllowed && WacNotificationTypes.Contains(op.NotificationSourceType))
                {
                    _log.Info("WAC Notifications are disabled");
                    opResult = GetOperationResult(op, ResultType.NotificationsAllowedSettingDisabled);
                    await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
                    return;
                }

                switch (op.NotificationSourceType)
                {
                    case NotificationSourceType.ToastNotificationSource:
                    case NotificationSourceType.ToastWithButtonNotificationSource:
                    case NotificationSourceType.ProgressBarNotificationSource:
                    case NotificationSourceType.ProgressBarWithButtonNotificationSource:
                    case NotificationSourceType.MetaDataNotificationSource:
                        result = _displayNotificationHandler.DisplayNotificationOperation(op);
                        break;

                    case NotificationSourceType.UpdateProgressBarNotificationSource:
                    case NotificationSourceType.MetaDataUpdateNotificationSource:
                        result = _displayNotificationHandler.UpdateNotificationOperation(op);
                        break;

                    case NotificationSourceType.RemoveNotificationSource:
                        result = _displayNotificationHandler.RemoveNotificationOperation(op);
                        break;

                    case NotificationSourceType.CustomNotificationSource:
                        // The custom-data helpers send their own failure acknowledgement before
                        // returning null, so returning here prevents a second acknowledgement for
                        // the same operation.
                        var customOpResult = await GetNewCustomNotificationToastDataAsync(op);
                        if (customOpResult == null)
                        {
                            return;
                        }
                        result = _displayNotificationHandler.DisplayCustomNotificationOperation(op, customOpResult);
                        break;

                    case NotificationSourceType.UpdateCustomNotificationSource:
                        var updateOpResult = await GetUpdateCustomNotificationToastDataAsync(op);
                        if (updateOpResult == null)
                        {
                            return;
                        }
                        result = _displayNotificationHandler.UpdateCustomNotificationOperation(op, updateOpResult);
                        break;

                    case NotificationSourceType.PopupWithButtonNotificationSource:
                    case NotificationSourceType.PopupConsentWithButtonNotificationSource:
                    case NotificationSourceType.ModalConsentWithButtonNotificationSource:
                        // A null popup result ends processing without sending an acknowledgement
                        // from this method.
                        var resultValue = await _popupController.ProcessPopupOperationAsync(op);
                        if (resultValue == null)
                        {
                            return;
                        }
                        result = resultValue.Value;
                        break;
                }

                // On the normal path, the handler's ResultType is wrapped with the operation's ids
                // and sent as the acknowledgement.
                opResult = GetOperationResult(op, result);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
            catch (ArgumentNullException ex)
            {
                string message = "ProcessNotificationOperationAsync failed: " + ex.Message;
                _log.Error(ex, message);
            }
            catch (Exception ex)
            {
                // Any other failure, including InvalidOperationException from the display handler
                // for an unexpected type, is acknowledged as Failed. If the acknowledgement itself
                // throws, the exception leaves this method and is logged by
                // GetNextAndProcessOperation.
                string message = "ProcessNotificationOperationAsync failed: " + ex.Message;
                _log.Error(ex, message);
                opResult = GetOperationResult(op, ResultType.Failed);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
        }

        /// <summary>
        /// Create OperationResult
        /// </summary>
        private OperationResult GetOperationResult(INotificationOperation op, ResultType resultType)
        {
            // Dereferences op, so it must not be called with a null operation. The result combines
            // the operation's plugin and notification ids with this plugin's Sid, the operation
            // type and the given result type.
            _log.Info($"{nameof(GetOperationResult)} {op.NotificationParameters.NotificationId}, " +
                $"NotificationSourceType : {op.NotificationSourceType}, resultType : {resultType}");
            return new OperationResult(op.NotificationParameters.PluginId, op.NotificationParameters.NotificationId,
                SystrayNotificationPlugin.Sid, op.NotificationOperationType, resultType);
        }

        /// <summary>
        /// Get Toast XML and Bind values using plugin callback
        /// </summary>
        private async Task<NewCustomNotificationResult?> GetNewCustomNotificationToastDataAsync(INotificationOperation op)
        {
            _log.Info($"{nameof(GetNewCustomNotificationToastDataAsync)} started");

            // A missing SysTrayPluginId is replaced by its type's default value before the plugin
            // lookup.
            var plugin = _customNotificationPluginContainer.GetCustomNotificationPlugin(op.SysTrayPluginId.GetValueOrDefault());

            if (plugin == null)
            {
                _log.Trace($"{op.NotificationParameters.PluginId} plugin is not found");
                // An unknown plugin is acknowledged as OperationFailedNotificationPluginNotFound
                // here, and null tells the caller to stop without acknowledging again.
                var opResult = GetOperationResult(op, ResultType.OperationFailedNotificationPluginNotFound);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
                return null;
            }

            var culture = Thread.CurrentThread.CurrentUICulture;
            // The plugin call is synchronous and receives the notification id, the operation's
            // CustomNotification (checked before the call) and the current UI culture.
            var result = plugin.NewCustomNotification(op.NotificationParameters.NotificationId,
                op.CustomNotification.RequiresNotNull(nameof(op.CustomNotification)), culture);

            // There are three outcomes. A result with an XmlPayload is returned for display. A
            // null result is acknowledged as CustomNotificationOperationFailed. A result without a
            // payload is acknowledged as CustomNotificationXMLInvalid. Both failure cases return
            // null.
            if (result?.XmlPayload != null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} returned customToastData/XmlPayload");
                return result;
            }

            if (result == null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} customToastData is null");
                var opResult = GetOperationResult(op, ResultType.CustomNotificationOperationFailed);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
            else
            {
                _log.Info($"{op.NotificationParameters.PluginId} xmlPayload is null");
                var opResult = GetOperationResult(op, ResultType.CustomNotificationXMLInvalid);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
            return null;
        }

        /// <summary>
        /// Get Update Toast Bind values using plugin callback
        /// </summary>
        private async Task<UpdateCustomNotificationResult?> GetUpdateCustomNotificationToastDataAsync(INotificationOperation op)
        {
            _log.Info($"{nameof(GetUpdateCustomNotificationToastDataAsync)} started");
            // Same plugin lookup and not-found acknowledgement as the new-notification path.
            var plugin = _customNotificationPluginContainer.GetCustomNotificationPlugin(op.SysTrayPluginId.GetValueOrDefault());

            if (plugin == null)
            {
                _log.Trace($"{op.NotificationParameters.PluginId} plugin is not found");
                var opResult = GetOperationResult(op, ResultType.OperationFailedNotificationPluginNotFound);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
                return null;
            }

            // Unlike the new-notification path, this passes the plugin id rather than the
            // notification id, and no culture is passed.
            var result = plugin.UpdateCustomNotification(op.NotificationParameters.PluginId, op.CustomNotification.RequiresNotNullOrWhiteSpace(nameof(op.CustomNotification)));

            // The update succeeds only when BindValues is present. A null result and a result
            // without BindValues are acknowledged with the same two failure codes as the
            // new-notification path, and null is returned.
            if (result?.BindValues != null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} returned BindValues");
                return result;
            }

            if (result == null)
            {
                _log.Info($"{op.NotificationParameters.PluginId} customToastData is null");
                var opResult = GetOperationResult(op, ResultType.CustomNotificationOperationFailed);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
            else
            {
                _log.Info($"{op.NotificationParameters.PluginId} updateValues is null");
                var opResult = GetOperationResult(op, ResultType.CustomNotificationXMLInvalid);
                await _notificationOpResponseHandler.SendNotificationOperationAcknowledgedAsync(opResult);
            }
            return null;
        }

        /// <summary>
        /// Event for new operation
        /// </summary>
        private void NotificationPlugin_NewNotificationOperation(object sender, NewNotificationOperationEventArgs args)
        {
            _log.Info($"{nameof(NotificationPlugin_NewNotificationOperation)} started");
            // An event with no SystrayId still triggers processing, as for a broadcast, but is
            // logged as an error. Only an exactly matching id triggers it otherwise.
            if (args.SystrayId == null || args.SystrayId == Guid.Empty)
            {
                // The event is raised through AsyncFireAndForget with CancellationToken.None, so
                // this handler does not wait for processing to finish.
                ProcessNextOperation?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
                _log.Error($"{nameof(NotificationPlugin_NewNotificationOperation)} SystrayId is empty");
                return;
            }
            if (args.SystrayId == SystrayId)
            {
                _log.Info($"{nameof(NotificationPlugin_NewNotificationOperation)} SystrayId is {args.SystrayId}");
                ProcessNextOperation?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
            }
            
        }

        /// <summary>
        /// When disposing is true, the handler is detached so the plugin stops calling into this
        /// instance. _disposed is set in both cases, so a repeat call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _notificationPlugin.NewNotificationOperation -= NotificationPlugin_NewNotificationOperation;
            }

            _disposed = true;
        }
        #endregion Private methods
    }

    #endregion NotificationOpController
}
