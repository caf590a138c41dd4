using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// The notification manager's requests for service plugins: new, update and remove notifications, progress
    /// bars, custom notifications and popups, for one user (SID) or all, shown by the systray of
    /// <c>systrayAppId</c>. A new request returns the id of the notification. Custom notifications, popups and
    /// removals default to the normal priority.
    /// </summary>
    public interface ISystraySpecificNotificationRequest : IFrameworkPlugin
    {
        Task<Guid> NewNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewNotificationAsync(Guid pluginId, Guid systrayAppId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewNotificationWithButtonsForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewNotificationWithButtonsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewProgressBarNotificationAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewProgressBarNotificationWithButtonsForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewProgressBarNotificationWithButtonsAsync(Guid pluginId, Guid systrayAppId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateProgressBarNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task RemoveNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, NotificationPriority priority, CancellationToken cancellationToken);

        Task RemoveNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, string sid, NotificationPriority priority = NotificationPriority.Normal, CancellationToken cancellationToken = default);

        Task<Guid> NewNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewNotificationFromMetaDataAsync(Guid pluginId, Guid systrayAppId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateNotificationFromMetaDataAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewCustomNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewCustomNotificationAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, NotificationPriority priority = NotificationPriority.Normal, CancellationToken cancellationToken = default);

        Task UpdateCustomNotificationForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateCustomNotificationAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, NotificationPriority priority, CancellationToken cancellationToken);

        Task<Guid> NewCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, NotificationPriority priority = NotificationPriority.Normal, CancellationToken cancellationToken = default);

        Task UpdateCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, NotificationPriority priority, CancellationToken cancellationToken);

        Task UpdateCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, NotificationPriority priority, CancellationToken cancellationToken);

        Task RemoveCustomPopupForAllSidsAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, NotificationPriority priority, CancellationToken cancellationToken);

        Task RemoveCustomPopupAsync(Guid pluginId, Guid systrayAppId, Guid notificationId, string sid, NotificationPriority priority = NotificationPriority.Normal, CancellationToken cancellationToken = default);
    }
}
