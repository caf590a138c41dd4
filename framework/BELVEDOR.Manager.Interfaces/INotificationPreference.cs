using System;
using System.Threading.Tasks;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// A user's choice to take or refuse notifications of a priority from a systray.
    /// </summary>
    public interface INotificationPreference
    {
        Task<bool> NotificationPreferenceExistsAsync(string userSid, Guid systrayId, NotificationPriority priority);

        Task<bool> GetNotificationPreferenceAsync(string userSid, Guid systrayId, NotificationPriority priority);

        Task SetNotificationPreferenceAsync(string userSid, Guid systrayId, NotificationPriority priority, bool allowNotifications);
    }
}
