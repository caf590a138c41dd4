using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.Notification;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Notifications;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Responsible for performing operations when querying the NotificationManager
    /// </summary>
    public class ToasterNotificationWrapper : IToasterNotificationWrapper
    {
        /// <summary>
        /// Console logging instance
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Toaster notification instance
        /// </summary>
        private readonly IToasterNotification _toasterNotification;

        /// <summary>
        /// Initializes a new instance of the ToasterNotificationWrapper class
        /// </summary>
        /// <param name="log">log instance</param>
        /// <param name="toasterNotification">toaster notification instance</param>
        public ToasterNotificationWrapper(ILog log, IToasterNotification toasterNotification)
        {
            Microsoft.Requires.NotNull(log, "log");
            Microsoft.Requires.NotNull(toasterNotification, nameof(toasterNotification));

            _log = log;
            _toasterNotification = toasterNotification;
        }

        #region Public Methods

        /// <summary>
        /// Create a Toast notification to show message by calling NewNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="removeToastOnAppExit">flag to keep/remove the toast notification on application exit</param>
        /// <returns>returns true if the new toast is created or else return false</returns>
        public bool NewNotification(INotificationOperation op, bool removeToastOnAppExit = false)
        {
            _log.Info($"NewNotification started");
            // The body is built first and throws ArgumentException when Title or Body is empty, so
            // no toast is requested for an invalid operation.
            var metaData = ToasterNotificationMetaDataFactory.CreateForNewNotification(
                CreateToastNotificationBody(op),
                op.NotificationParameters.NotificationId,
                SystrayNotificationPlugin.StrategyId, op.NotificationDuration.DisplayDuration, removeToastOnAppExit);

            return _toasterNotification.NewNotificationFromMetaData(
                metaData);
        }

        /// <summary>
        /// Create a Toast notification with buttons to show message by calling NewNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="removeToastOnAppExit">flag to keep/remove the toast notification on application exit</param>
        /// <returns>returns true if the new toast is created or else return false</returns>
        public bool NewNotificationWithButtons(INotificationOperation op, bool removeToastOnAppExit = false)
        {
            _log.Info($"NewNotificationWithButtons started");

            // Both button parameters are mandatory; CreateToastNotificationButtonList throws when
            // either is null, so this path always shows exactly two buttons.
            var metaData = ToasterNotificationMetaDataFactory.CreateForNewNotificationWithButtons(
                CreateToastNotificationBody(op),
                CreateToastNotificationButtonList(op),
                op.NotificationParameters.NotificationId,
                SystrayNotificationPlugin.StrategyId, op.NotificationDuration.DisplayDuration, removeToastOnAppExit);

             return _toasterNotification.NewNotificationFromMetaData(
                 metaData);
        }

        /// <summary>
        /// Create a progresBar Toast notification to show message by calling NewNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="removeToastOnAppExit">flag to keep/remove the toast notification on application exit</param>
        /// <returns>returns true if the new toast is created or else return false</returns>
        public bool NewProgressBar(INotificationOperation op, bool removeToastOnAppExit = false)
        {
            _log.Info("NewProgressBar started");
            var metaData = ToasterNotificationMetaDataFactory.CreateForNewProgressBar(
                CreateToastNotificationBody(op),
                CreateToastNotificationProgressBar(op),
                    op.NotificationParameters.NotificationId,
                    SystrayNotificationPlugin.StrategyId, op.NotificationDuration.DisplayDuration, removeToastOnAppExit);

            return _toasterNotification.NewNotificationFromMetaData(
                metaData);
        }

        /// <summary>
        /// Create a progresBar Toast notification WIth buttons to show message by calling NewNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="removeToastOnAppExit">flag to keep/remove the toast notification on application exit</param>
        /// <returns>returns true if the new toast is created or else return false</returns>
        public bool NewProgressBarWithButtons(INotificationOperation op, bool removeToastOnAppExit = false)
        {
            _log.Info("NewProgressBarWithButtons started");
            var metaData = ToasterNotificationMetaDataFactory.CreateForNewProgressBarWithButtons(
                CreateToastNotificationBody(op),
                CreateToastNotificationButtonList(op),
                CreateToastNotificationProgressBar(op),
                    op.NotificationParameters.NotificationId,
                    SystrayNotificationPlugin.StrategyId,
                    op.NotificationDuration.DisplayDuration,
                    removeToastOnAppExit);

            return _toasterNotification.NewNotificationFromMetaData(
                metaData);
        }

        /// <summary>
        /// Update progresBar Toast notification to show progress by calling UpdateNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <returns>returns Windows.UI.Notifications.NotificationUpdateResult which is 0 by default on success
        /// </returns>
        public NotificationUpdateResult UpdateProgressBar(INotificationOperation op)
        {
            _log.Info("UpdateProgressBar started");
            // A null Progress is sent as the default value 0.
            var metaData = UpdateToasterNotificationMetaDataFactory.CreateForUpdateProgressBar(
                    op.Progress.GetValueOrDefault(),
                    op.NotificationParameters.NotificationId,
                    SystrayNotificationPlugin.StrategyId,
                    op.ValueStringOverride);

            return _toasterNotification.UpdateNotificationFromMetaData(metaData);
        }

        /// <summary>
        /// Create a Toast notification by calling NewNotificationFromMetaData from toast provider with custom meta data
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="xmlPayload">custom meta data for Toast notification</param>
        /// <param name="bindValues">bind values for the Toast notification if custom meta data has any bindean data field</param>
        /// <param name="removeToastOnAppExit">flag to keep/remove the toast notification on application exit</param>
        /// <returns>returns true if the new toast is created or else return false</returns>
        public bool NewNotificationFromMetaData(INotificationOperation op, string xmlPayload, Dictionary<string, string> bindValues = null, bool removeToastOnAppExit = false)
        {
            _log.Info($"NewNotificationFromMetaData started");

            var metaData = new ToasterNotificationMetaData(
                    op.NotificationParameters.NotificationId,
                    SystrayNotificationPlugin.StrategyId,
                    xmlPayload.RequiresNotNullOrWhiteSpace(nameof(xmlPayload)), // Verify xml payload is not null or empty.
                    bindValues,
                    removeToastOnAppExit)
            {
                ToastExpirationTime = op.NotificationDuration.DisplayDuration, // Display the toast with given time duration.
            };

            // The full custom payload is written to the trace log, so its size and content end up
            // in the log file.
            _log.Trace($"{xmlPayload} is the custom meta data sent to {nameof(NewNotificationFromMetaData)}");
            return _toasterNotification.NewNotificationFromMetaData(
                metaData);
        }

        /// <summary>
        /// Update Toast notification by calling UpdateNotificationFromMetaData from toast provider
        /// </summary>
        /// <param name="notificationId">notification operation</param>
        /// <param name="bindValues">bind values for the Toast notification to update</param>
        /// <returns>returns Windows.UI.Notifications.NotificationUpdateResult which is 0 by default on success</returns>
        public NotificationUpdateResult UpdateFromMetaData(Guid notificationId, Dictionary<string, string> bindValues)
        {
            _log.Info($"UpdateFromMetaData started");
            // Every bind value must be non-null and the collection non-empty; a null dictionary
            // fails on reading Values before this check can report it.
            Microsoft.Requires.NotNullEmptyOrNullElements(values: bindValues.Values, parameterName: nameof(bindValues));

            var metaData = new UpdateToasterNotificationMetaData(bindValues, notificationId, SystrayNotificationPlugin.StrategyId);

            _log.Trace($"{bindValues} is the custom meta data update sent to {nameof(UpdateFromMetaData)}");
            return _toasterNotification.UpdateNotificationFromMetaData(metaData);
        }

        /// <summary>
        /// Remove the Toast notification by calling RemoveToastNotificationToastGuid from toast provider
        /// </summary>
        /// <param name="notificationId">notification operation</param>
        public void RemoveNotification(Guid notificationId)
        {
            _log.Info($"RemoveNotification started");
            _toasterNotification.RemoveToastNotificationToastGuid(notificationId, SystrayNotificationPlugin.StrategyId);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Create a Toast notification body with INotificationOperation operation
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <returns>returns ToastNotificationBody</returns>
        /// <exception cref="ArgumentException">Throws exception when InvalidOperation</exception>
        private ToastNotificationBody CreateToastNotificationBody(INotificationOperation op)
        {
            _log.Info($"CreateToastNotificationBody started");

            var bodyParameters = op.BodyParameter.RequiresNotNull(nameof(op.BodyParameter));

            if (bodyParameters.Arguments != null)
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Added pluginid to NotificationBody arguments");
                // This changes the caller's Arguments dictionary, and Add throws if a "pluginid"
                // key already exists, so reusing the same body parameters for a second toast
                // fails.
                bodyParameters.Arguments.Add("pluginid", op.NotificationParameters.PluginId.ToString());

                return new ToastNotificationBody(
                    bodyParameters.Title.RequiresNotNullOrWhiteSpace(nameof(bodyParameters.Title)),
                    bodyParameters.Body.RequiresNotNullOrWhiteSpace(nameof(bodyParameters.Body)),
                    bodyParameters.Arguments);
            }
            else // Launch the Arguments
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Added protocolUri to the NotificationBody");
                // With no Arguments the toast launches through ProtocolUri, and no plugin id is
                // attached.
                return new ToastNotificationBody(
                bodyParameters.Title.RequiresNotNullOrWhiteSpace(nameof(bodyParameters.Title)),
                bodyParameters.Body.RequiresNotNullOrWhiteSpace(nameof(bodyParameters.Body)),
                bodyParameters.ProtocolUri);
            }
        }

        /// <summary>
        /// Create a Toast notification Progress Bar with INotificationOperation operation
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <returns>returns ToastNotificationProgressBar</returns>
        /// <exception cref="ArgumentException">Throws exception when Status is null or white space</exception>
        private static ToastNotificationProgressBar CreateToastNotificationProgressBar(INotificationOperation op)
        {
            // With no override text the progress bar gets only status and value; a null Progress
            // is shown as 0.
            if (string.IsNullOrWhiteSpace(op.ValueStringOverride))
            {
                return new ToastNotificationProgressBar(
                    op.Status.RequiresNotNullOrWhiteSpace(nameof(op.Status)),
                    op.Progress.GetValueOrDefault());
            }
            else
            {
                return new ToastNotificationProgressBar(
                  op.Status.RequiresNotNullOrWhiteSpace(nameof(op.Status)),
                  op.ValueStringOverride,
                  op.Progress.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Create a Toast notification button list with INotificationOperation operation
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <returns>returns IEnumerable<ToastNotificationButton></ToastNotificationButton></returns>
        private IEnumerable<ToastNotificationButton> CreateToastNotificationButtonList(INotificationOperation op)
        {
            _log.Info($"CreateToastNotificationButtonList started");
            var buttonParameter1 = op.Button1Parameter.RequiresNotNull(nameof(op.Button1Parameter));

            var buttonParameter2 = op.Button2Parameter.RequiresNotNull(nameof(op.Button2Parameter));

            // Order is kept: Button1 becomes the first button on the toast, Button2 the second.
            List<ToastNotificationButton> buttons = [GetToastNotificationButton(op, buttonParameter1),
                GetToastNotificationButton(op, buttonParameter2)];

            return buttons;
        }

        /// <summary>
        /// Create a Toast notification button with provided INotificationOperation operation and ButtonParameters
        /// </summary>
        /// <param name="op">notification operation</param>
        /// <param name="buttonParams">notification button paramsnotification operation</param>
        /// <returns>returns ToastNotificationButton</returns>
        private ToastNotificationButton GetToastNotificationButton(INotificationOperation op, IButtonParameters buttonParams)
        {
            _log.Info($"GetToastNotificationButton started");
            ToastNotificationButton button;
            if (buttonParams.Arguments != null)
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Added pluginid to ToastNotificationButton arguments");
                // As with the body, this changes the caller's Arguments dictionary, and a repeated
                // call with the same button parameters throws on the duplicate key.
                buttonParams.Arguments.Add("pluginid", op.NotificationParameters.PluginId.ToString());

                button = new ToastNotificationButton(
                    buttonParams.Text.RequiresNotNullOrWhiteSpace(nameof(buttonParams.Text)),
                    buttonParams.Name,
                    buttonParams.Arguments);
            }
            else // Launch the Arguments
            {
                _log.Trace($"{op.NotificationParameters.NotificationId} Added protocolUri to ToastNotificationButton");
                button = new ToastNotificationButton(
                   buttonParams.Text.RequiresNotNullOrWhiteSpace(nameof(buttonParams.Text)),
                   buttonParams.ProtocolUri);
            }

            return button;
        }

        #endregion Private Methods
    }
}
