/*
 * Holds the stored record of one notification, serialized with Newtonsoft.Json. It keeps the
 * notification id, cache duration value, creation time, systray id and priority.
 */
using Microsoft;
using Newtonsoft.Json;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.NotificationPlugin
{
    internal class NotificationDetail
    {
        [JsonProperty]
        public Guid NotificationId { get; private set; }
        [JsonProperty]
        public DateTimeOffset CacheDuration { get; private set; }
        [JsonProperty]
        public DateTime CreateDateTime { get; private set; }
        [JsonProperty]
        public Guid SystrayId { get; set; }
        [JsonProperty]
        public NotificationPriority NotificationPriority { get; set; }
        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing. It skips the checks of the
        /// public constructor, and the [JsonProperty] attributes let the private setters be filled.
        /// </summary>
        [JsonConstructor]
        protected NotificationDetail()
        {
        }

        /// <summary>
        /// Requires rejects an empty notification or systray id, and a default cache duration or
        /// creation time, before any property is assigned.
        /// </summary>
        public NotificationDetail(Guid notificationId, DateTimeOffset cacheDuration, DateTime createDateTime, Guid systrayId, NotificationPriority notificationPriority)
        {
            Requires.NotEmpty(notificationId, "notificationId");
            Requires.NotDefault(cacheDuration, "cacheDuration");
            Requires.NotDefault(createDateTime, "createDateTime");
            Requires.NotEmpty(systrayId, "systrayId");

            this.NotificationId = notificationId;
            this.CacheDuration = cacheDuration;
            this.CreateDateTime = createDateTime;
            this.SystrayId = systrayId;
            this.NotificationPriority = notificationPriority;  
        }
    }
}
