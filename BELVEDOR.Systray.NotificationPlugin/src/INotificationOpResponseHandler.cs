/*
 * Declares a disposable contract that sends acknowledgement and activation messages asynchronously
 * and returns the lists of pending acknowledgements and pending user actions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface INotificationOpResponseHandler : IDisposable
    {
        Task SendNotificationOperationAcknowledgedAsync(OperationResult operationResult);

        Task SendNotificationOperationActivatedAsync(UserAction userAction);

        IList<OperationResult> GetPendingUserAckList();

        IList<UserAction> GetPendingUserActionList();
    }
}
