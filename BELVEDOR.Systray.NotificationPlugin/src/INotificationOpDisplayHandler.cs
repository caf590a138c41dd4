/*
 * Declares a handler contract that displays, updates and removes notification operations, each
 * returning a ResultType. It has separate display and update methods that also take results
 * produced by custom notification plugins.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface INotificationOpDisplayHandler
    {
        ResultType DisplayNotificationOperation(INotificationOperation op);

        /// <summary>
        /// Takes the result of a custom plugin's new-notification step together with the operation
        /// being displayed.
        /// </summary>
        ResultType DisplayCustomNotificationOperation(INotificationOperation op, NewCustomNotificationResult customOpResult);

        ResultType UpdateNotificationOperation(INotificationOperation op);

        ResultType UpdateCustomNotificationOperation(INotificationOperation op, UpdateCustomNotificationResult updateOpResult);

        ResultType RemoveNotificationOperation(INotificationOperation op);

        bool NotificationsAllowed { get; }
    }
}
