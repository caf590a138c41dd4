/*
 * Declares a disposable controller contract that subscribes to notification operations, raises an
 * event for the next operation, processes operations asynchronously and exposes a systray Guid.
 */
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Threading.Tasks;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface INotificationOpController : IDisposable
    {
        void SubscribeToNotificationOperation();
        event EventHandler ProcessNextOperation;
        Task<bool> GetNextAndProcessOperation();
        Task ProcessNotificationOperationAsync(INotificationOperation op);
        Guid SystrayId { get; }
    }
}
