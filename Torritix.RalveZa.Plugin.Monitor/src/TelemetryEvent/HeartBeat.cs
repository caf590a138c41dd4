using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Heartbeat event data: the product version and the errors gathered since the last heartbeat.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class HeartBeat : IJsonEventData
    {
        public static JsonEvent CreateHeartBeatEvent()
        {
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            return new JsonEvent
            {
                Event = new JsonEventHeader()
                {
                    Name = "Heartbeat",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime()
                },
                Data = new HeartBeat()
            };
        }

        public string Version { get; } = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ErrorData> Errors { get; } = new List<ErrorData>();
    }
}
