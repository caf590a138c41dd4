/*
 * Declares one asynchronous operation that takes a notification operation and yields either a
 * ResultType or null.
 */
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using System.Threading.Tasks;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface ICustomPopupOpController
    {
        Task<ResultType?> ProcessPopupOperationAsync(INotificationOperation op);
    }
}
