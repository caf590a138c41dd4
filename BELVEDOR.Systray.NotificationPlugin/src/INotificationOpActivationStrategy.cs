/*
 * Extends the toast notification strategy contract with an event that hands a UserAction to its
 * subscribers.
 */
using System;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface INotificationOpActivationStrategy : IToastNotificationStrategy
    {
        event EventHandler<UserAction> NotificationClicked;
    }
}
