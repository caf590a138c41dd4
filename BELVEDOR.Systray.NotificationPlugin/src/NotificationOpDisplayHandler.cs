/*
 * Turns notification operations into calls on the toaster notification wrapper and reports each
 * outcome as a ResultType. Each public method accepts only the source types it supports and throws
 * InvalidOperationException for any other type. The wrapper's boolean status is mapped to Success
 * or Failed, and update outcomes are translated by GetResultType. NotificationsAllowed reads
 * straight through to the toaster notification object.
 */
using Windows.UI.Notifications;
using Torritix.Client.Framework.Common;
using BELVEDOR.Common.Extensions;
using BELVEDOR.Manager.Interfaces;
using Microsoft;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    #region NotificationOpDisplayHandler
    /// <summary>
    /// NotificationOpDisplayHandler Class
    /// </summary>
    internal class NotificationOpDisplayHandler : INotificationOpDisplayHandler
    {
        #region Private members
        private readonly ILog _log;
        private readonly IToasterNotification _toasterNotification;
        private readonly IToasterNotificationWrapper _toasterNotificationWrapper;
        #endregion Private members

        #region c'tor
        /// <summary>
        /// log and toasterNotification are checked with Requires.NotNull, which throws
        /// ArgumentNullException when either is null.
        /// </summary>
        public NotificationOpDisplayHandler(ILog log, IToasterNotification toasterNotification, IToasterNotificationWrapper toasterNotificationWrapper)
        {
            Requires.NotNull(log, nameof(log));
            Requires.NotNull(toasterNotification, nameof(toasterNotification));
            _log = log;
            _toasterNotification = toasterNotification;
            _toasterNotificationWrapper = toasterNotificationWrapper;
        }
        #endregion c'tor

        #region INotificationOpDisplayHandler Members

        /// <summary>
        /// Gets a value whether notifications are allowed or not
        /// </summary>
        public bool NotificationsAllowed
        {
            // Read from the toaster on every access rather than cached, so the controller sees the
            // current setting for each operation.
            get
            {
                return _toasterNotification.NotificationsAllowed;
            }
        }

        /// <summary>
        /// DisplayToast
        /// </summary>
        public ResultType DisplayNotificationOperation(INotificationOperation op)
        {
            Requires.NotNull(op, nameof(op));
            _log.Info($"{nameof(DisplayNotificationOperation)} {op.NotificationParameters.NotificationId}");
            bool status;

            // Only the five creation types are handled. Any other type throws, and the controller
            // acknowledges that exception as Failed.
            switch (op.NotificationSourceType)
            {
                case NotificationSourceType.ToastNotificationSource:
                    status = _toasterNotificationWrapper.NewNotification(op);
                    break;

                case NotificationSourceType.ToastWithButtonNotificationSource:
                    status = _toasterNotificationWrapper.NewNotificationWithButtons(op);
                    break;

                case NotificationSourceType.ProgressBarNotificationSource:
                    status = _toasterNotificationWrapper.NewProgressBar(op);
                    break;

                case NotificationSourceType.ProgressBarWithButtonNotificationSource:
                    status = _toasterNotificationWrapper.NewProgressBarWithButtons(op);
                    break;

                case NotificationSourceType.MetaDataNotificationSource:
                    // Metadata toasts require the operation's own XmlPayload. Attributes are added
                    // to it through HandlerHelpers, and the result is shown together with the
                    // operation's BindValues.
                    string payload = HandlerHelpers.AddAttributesToXmlPayload(op, op.XmlPayload.RequiresNotNull(nameof(op.XmlPayload)), _log);

                    status = _toasterNotificationWrapper.NewNotificationFromMetaData(op, payload.RequiresNotNull(nameof(payload)),
                        op.BindValues);
                    break;

                default:
                    throw new InvalidOperationException("Unknown NotificationSourceType");
            }

            // A false status from the wrapper becomes Failed; no other detail is reported.
            if (!status)
            {
                return ResultType.Failed;
            }

            return ResultType.Success;
        }
        /// <summary>
        /// DisplayCustomNotificationOperation
        /// </summary>
        public ResultType DisplayCustomNotificationOperation(INotificationOperation op, NewCustomNotificationResult customOpResult)
        {
            Requires.NotNull(op, nameof(op));
            Requires.NotNull(customOpResult, nameof(customOpResult));
            _log.Info($"{nameof(DisplayCustomNotificationOperation)} {op.NotificationParameters.NotificationId}");
           
            // The XML comes from the custom plugin's result, not from the operation. After
            // attributes are added it must not be null or whitespace, and it is shown with the
            // plugin's bind values.
            string payload = HandlerHelpers.AddAttributesToXmlPayload(op, customOpResult.XmlPayload.RequiresNotNull(nameof(customOpResult.XmlPayload)), _log);
           
            bool status = _toasterNotificationWrapper.NewNotificationFromMetaData(op, payload.RequiresNotNullOrWhiteSpace(nameof(payload)), customOpResult.BindValues);

            if (!status)
            {
                return ResultType.Failed;
            }
            return ResultType.Success;
        }
        /// <summary>
        /// UpdateNotificationOperation
        /// </summary>
        public ResultType UpdateNotificationOperation(INotificationOperation op)
        {
            Requires.NotNull(op, nameof(op));
            _log.Info($"{nameof(UpdateNotificationOperation)} {op.NotificationParameters.NotificationId}");

            NotificationUpdateResult notificationUpdateResult;

            // Only progress-bar updates and metadata updates are handled; metadata updates require
            // non-null BindValues.
            switch (op.NotificationSourceType)
            {
                case NotificationSourceType.UpdateProgressBarNotificationSource:
                    notificationUpdateResult = _toasterNotificationWrapper.UpdateProgressBar(op);
                    break;
                
                case NotificationSourceType.MetaDataUpdateNotificationSource:
                    notificationUpdateResult = _toasterNotificationWrapper.UpdateFromMetaData(op.NotificationParameters.NotificationId, op.BindValues.RequiresNotNull(nameof(op.BindValues)));
                    break;

                default:
                    throw new InvalidOperationException("Unknown NotificationSourceType");

            }
            return GetResultType(notificationUpdateResult);
        }
        /// <summary>
        /// UpdateCustomNotificationOperation
        /// </summary>
        public ResultType UpdateCustomNotificationOperation(INotificationOperation op, UpdateCustomNotificationResult updateOpResult)
        {
            Requires.NotNull(op, nameof(op));
            Requires.NotNull(updateOpResult, nameof(updateOpResult));
            _log.Info($"{nameof(UpdateCustomNotificationOperation)} {op.NotificationParameters.NotificationId}");
           
            // Applies the plugin-supplied bind values to the toast identified by the operation's
            // notification id.
            var notificationUpdateResult = _toasterNotificationWrapper.UpdateFromMetaData(op.NotificationParameters.NotificationId, updateOpResult.BindValues.RequiresNotNull(nameof(updateOpResult.BindValues)));
            
            return GetResultType(notificationUpdateResult);
        }
        /// <summary>
        /// RemoveNotificationOperation
        /// </summary>
        public ResultType RemoveNotificationOperation(INotificationOperation op)
        {
            Requires.NotNull(op, nameof(op));

            _log.Info($"{nameof(RemoveNotificationOperation)} {op.NotificationParameters.NotificationId}");

            // The wrapper's removal call returns nothing that is checked, so Success is reported
            // unless it throws.
            if (op.NotificationSourceType == NotificationSourceType.RemoveNotificationSource)
            {
                _toasterNotificationWrapper.RemoveNotification(op.NotificationParameters.NotificationId);
            }
            else
            {
                throw new InvalidOperationException("Unknown NotificationSourceType");
            }

            return ResultType.Success;
        }

        #endregion INotificationOpDisplayHandler Members

        #region Private Methods
        /// <summary>
        /// GetResultType
        /// </summary>
        private static ResultType GetResultType(NotificationUpdateResult notificationUpdateResult)
        {
            // Pending is the fallback: any NotificationUpdateResult other than the three listed
            // maps to Pending. For example, NotificationNotFound becomes
            // UpdateNotificationNotFound.
            ResultType resultType = ResultType.Pending;
            switch (notificationUpdateResult)
            {
                case NotificationUpdateResult.Succeeded:
                    resultType = ResultType.Success;
                    break;
                case NotificationUpdateResult.Failed:
                    resultType = ResultType.Failed;
                    break;
                case NotificationUpdateResult.NotificationNotFound:
                    resultType = ResultType.UpdateNotificationNotFound;
                    break;
            }

            return resultType;
        }
        #endregion Private Methods
    }

    #endregion NotificationOpDisplayHandler
}
