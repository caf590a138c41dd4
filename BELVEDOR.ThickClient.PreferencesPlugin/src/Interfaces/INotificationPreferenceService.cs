using System;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;

/// <summary>
/// Interface of the Notification Preference service
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin.Interfaces
{
    /// <summary>
    /// This class manages collecting data from the <see cref="BELVEDOR.Client.INotificationPreferenceUnelevated"/> plugin
    /// </summary>
    public interface INotificationPreferenceService : IDisposable
    {
        /// <summary>
        /// Gets the notification preference.
        /// </summary>
        /// <param name="systrayId">system tray id/ the device identifier</param>
        /// <param name="priority">Priority</param>
        /// <returns>True if Torritix SupportAssist Preferred; false otherwise</returns>
        Task<bool> GetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority);

        /// <summary>
        /// Sets the Unelevated aspect of notification preference.
        /// </summary>
        /// <param name="systrayId">system tray id/ the device identifier</param>
        /// <param name="priority">Priority</param>
        /// <param name="allowNotifications">allow Notifications; true if allowing notifications from BELVEDOR; false otherwise</param> 
        Task SetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority, bool allowNotifications);

        /// <summary>
        /// Checks if the notification preference exists for the given system tray id.
        /// </summary>
        /// <param name="systrayId">system tray id/ the device identifier</param>
        /// <param name="priority">Priority</param>
        /// <returns>True if notification preference exists; false otherwise.</returns>
        Task<bool> NotificationPreferenceExistsAsync(Guid systrayId, NotificationPriority priority);
    }
}
