/*
 * Creates the telemetry event for UI interactions. The factory builds a header named "UI events"
 * with the OOBE and first-service-start times and attaches a new UiEvent. Its UiEvents list starts
 * empty, and callers add UiEventData entries to it before the event is serialized.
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
    /// Telemetry UI event.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class UiEvent : IJsonEventData
    {
        /// <summary>
        /// Create UI event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateUiEvent()
        {
            // A DateTime.MinValue result is sent as a null OobeTime, not as a timestamp.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            // The first service start time is read when the header is built.
            return new JsonEvent()
            {
                Event = new JsonEventHeader()
                {
                    Name = "UI events",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime()
                },
                Data = new UiEvent()
            };
        }

        /// <summary>
        /// Gets UI events list.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<UiEventData> UiEvents { get; } = new List<UiEventData>();
    }
}
