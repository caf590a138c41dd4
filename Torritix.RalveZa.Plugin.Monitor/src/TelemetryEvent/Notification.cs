/*
 * Creates the telemetry event that carries notification records. The factory builds a header named
 * "Notifications" with the OOBE and first-service-start times and attaches an empty Notifications
 * list. Callers add NotificationData entries to that list after creation and before the event is
 * serialized.
 */
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Telemetry notification event.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class Notification : IJsonEventData
    {
        /// <summary>
        /// Create notification event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateNotificationEvent()
        {
            // If GetOobeTimeForTelemetry returns DateTime.MinValue, the header gets null for
            // OobeTime.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            // The first service start time is read inline here and is not checked for MinValue.
            return new JsonEvent()
            {
                Event = new JsonEventHeader()
                {
                    Name = "Notifications",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime()
                },
                Data = new Notification()
            };
        }

        /// <summary>
        /// Gets notifications list.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<NotificationData> Notifications { get; } = new List<NotificationData>();
    }
}
