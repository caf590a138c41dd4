using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using static Torritix.Digital.Delivery.Core.ApplicationConstants;

namespace Torritix.Digital.Delivery.SvcPlugin.Notifications
{
    /// <summary>
    /// Checks on a timer whether entitlements are due for a notification (OOBE criteria met, snooze
    /// elapsed) and then pops the entitlement toast.
    /// </summary>
    public sealed class NotificationScheduler : INotificationScheduler, IDisposable
    {
        private readonly ID3Service _d3Service;
        private readonly IToastNotificationManager _toastNotificationManager;
        private readonly ILog _log;
        private readonly ITimer _timer;

        public NotificationScheduler(ITimerFactory timerFactory, ID3Service d3Service, IToastNotificationManager toastNotificationManager, ILog log)
        {
            _d3Service = d3Service;
            _toastNotificationManager = toastNotificationManager;
            _log = log;
            _timer = timerFactory.GetTimer(TimeSpan.FromMinutes(IntervalInMinutes).TotalMilliseconds);
            _timer.AutoReset = true;
            _timer.Elapsed += sender => _ = CheckAsync();
            _timer.Start();
        }

        /// <summary>The shortest snooze a user can pick.</summary>
        public double IntervalInMinutes => 15;

        private async Task CheckAsync()
        {
            try
            {
                if (await _d3Service.DoesItMeetOobeCriteriaAsync() && await _d3Service.HasEntitlementsToNotifyAsync())
                {
                    await _toastNotificationManager.PopEntitlementNotificationAsync(NotificationType.FirstEntitlementNotification);
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(NotificationScheduler)} - {nameof(CheckAsync)} failed: {ex.Message}");
            }
        }

        public void Dispose() => _timer.Dispose();
    }

    /// <summary>Which notification type each toast the notification manager accepted (by its id) was.</summary>
    public static class NotificationStore
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, NotificationType> Store = new();

        public static void Add(Guid notificationId, NotificationType notificationType) => Store[notificationId] = notificationType;

        public static NotificationType? Get(Guid notificationId) => Store.TryGetValue(notificationId, out var type) ? type : null;
    }
}
