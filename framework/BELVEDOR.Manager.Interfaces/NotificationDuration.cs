using System;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// How long a notification shows, and when it expires (null: it does not).
    /// </summary>
    [Serializable]
    public class NotificationDuration
    {
        public NotificationDuration(DateTimeOffset displayDuration, DateTimeOffset? expirationTime)
        {
            DisplayDuration = displayDuration;
            ExpirationTime = expirationTime;
        }

        public DateTimeOffset DisplayDuration { get; }

        public DateTimeOffset? ExpirationTime { get; }
    }

    /// <summary>
    /// The order in which the notification manager hands queued notifications to the systray.
    /// </summary>
    public enum NotificationPriority
    {
        Low,
        Normal,
        High
    }
}
