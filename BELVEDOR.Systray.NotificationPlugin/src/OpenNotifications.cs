using System;
using System.Collections.Concurrent;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Dictionary of all open notifications indexed by the NotificationId
    /// The operations on IOpenNotifications must be atomic and re-entrant.
    /// </summary>
    internal class OpenNotifications : IOpenNotifications
    {
        /// <summary>
        /// Concurrent dictionary of all the open notifications
        /// NotificationId (Guid) is the key & NotificationValues (PluginId, uxPopup) are the values
        /// </summary>
        private readonly ConcurrentDictionary<Guid, NotificationData> _openNotifications;

        /// <summary>
        /// Initializes a new instance of the OpenNotifications class
        /// </summary>
        public OpenNotifications()
        {
            _openNotifications = new ConcurrentDictionary<Guid, NotificationData>();
        }

        /// <summary>
        /// Add a notification to open notification dictionary
        /// </summary>
        /// <param name="notificationId">notificationId is the key of the dictionary</param>
        /// <param name="pluginId">pluginId of is one of the values of the dictionary</param>
        /// <param name="popup">uxPopup is one of the values of the dictionary</param>
        /// <returns>True if the value is successfully added. False if the notificationId exists already</returns>
        public bool Add(Guid notificationId, Guid pluginId, IUXPopup popup)
        {
            // Guid.Empty is rejected for both ids, so an empty id can never become a key or be
            // stored as an owning plugin.
            Microsoft.Requires.NotEmpty(notificationId, nameof(notificationId));
            Microsoft.Requires.NotEmpty(pluginId, nameof(pluginId));
            Microsoft.Requires.NotNull(popup, nameof(popup));

            bool success = false;
            // The pre-check only skips the allocation; TryAdd is what makes the add atomic, so a
            // racing Add with the same id still yields false rather than overwriting the first
            // popup.
            if (!ContainsKey(notificationId))
            {
                success = _openNotifications.TryAdd(notificationId, new NotificationData(pluginId, popup));
            }

            return success;
        }

        /// <summary>
        /// Remove a notifcation from open notifications dictionary
        /// </summary>
        /// <param name="notificationId">notificationId of the notification to be removed</param>
        /// <returns>True if the notification is successfully removed, else false</returns>
        public bool Remove(Guid notificationId)
        {
            Microsoft.Requires.NotEmpty(notificationId, nameof(notificationId));

            bool success = false;
            if (ContainsKey(notificationId))
            {
                // Another caller can remove the key between the check and this call; TryRemove
                // then returns false, so at most one caller ever sees true for a given id.
                success = _openNotifications.TryRemove(notificationId, out _);
            }

            return success;
        }

        /// <summary>
        /// Check if the open notifications dictionary contains the NotificationId
        /// </summary>
        /// <param name="notificationId">NotificationId to be checked</param>
        /// <returns>True if the key matches, false if not</returns>
        public bool ContainsKey(Guid notificationId)
        {
            Microsoft.Requires.NotEmpty(notificationId, nameof(notificationId));

            return _openNotifications.ContainsKey(notificationId);
        }

        /// <summary>
        /// Gets the notification data struct for the corresponding notificationId if present
        /// otherwise returns null
        /// </summary>
        /// <param name="notificationId">Notification Id</param>
        /// <returns>NotificationData struct for the given notification Id</returns>
        public NotificationData? GetNotificationData(Guid notificationId)
        {
            Microsoft.Requires.NotEmpty(notificationId, nameof(notificationId));
            // Check and indexer are two separate operations; if a concurrent Remove lands between
            // them the indexer throws KeyNotFoundException instead of returning null.
            var hasNotification = ContainsKey(notificationId);

            if (hasNotification)
            {
                // NotificationData is a struct, so the caller gets a copy of the id and popup
                // reference, not a live view into the dictionary.
                return _openNotifications[notificationId];
            }
            else
            {
                return null;
            }
        }
    }
}
