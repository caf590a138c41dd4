/*
 * Declares a public wrapper contract over toast notifications. The creation methods for plain,
 * button, progress-bar and XML-payload toasts report success as a bool. Progress-bar and metadata
 * updates return a NotificationUpdateResult, and removal is done by notification Guid.
 */
using System;
using System.Collections.Generic;
using BELVEDOR.Manager.Interfaces;
using Windows.UI.Notifications;

namespace BELVEDOR.Systray.NotificationPlugin
{
    public interface IToasterNotificationWrapper
    {
        bool NewNotification(INotificationOperation op, bool removeToastOnAppExit = false);

        bool NewNotificationWithButtons(INotificationOperation op, bool removeToastOnAppExit = false);

        bool NewProgressBar(INotificationOperation op, bool removeToastOnAppExit = false);

        bool NewProgressBarWithButtons(INotificationOperation op, bool removeToastOnAppExit = false);

        NotificationUpdateResult UpdateProgressBar(INotificationOperation op);

        /// <summary>
        /// bindValues may be null, and every creation method defaults removeToastOnAppExit to
        /// false.
        /// </summary>
        bool NewNotificationFromMetaData(INotificationOperation op, string xmlPayload, Dictionary<string, string>? bindValues = null, bool removeToastOnAppExit = false);

        NotificationUpdateResult UpdateFromMetaData(Guid notificationId, Dictionary<string, string> bindValues);

        void RemoveNotification(Guid notificationId);
    }
}
