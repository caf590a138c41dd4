/*
 * Declares a registry contract keyed by notification Guid that stores a plugin Guid and a popup
 * for each entry, with add, remove, membership and nullable data lookup.
 */
using System;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface IOpenNotifications
    {
        bool Add(Guid notificationId, Guid pluginId, IUXPopup popup);

        bool Remove(Guid notificationId);

        bool ContainsKey(Guid notificationId);

        NotificationData? GetNotificationData(Guid notificationId);
    }
}
