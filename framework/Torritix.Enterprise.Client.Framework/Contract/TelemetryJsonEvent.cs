using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents
{
    /// <summary>
    /// The data part of a JSON telemetry event (app opens, UI events, settings, install ...).
    /// </summary>
    public interface IJsonEventData
    {
    }

    /// <summary>
    /// The header of a JSON telemetry event: its name and the device's OOBE and first service start times.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy), ItemNullValueHandling = NullValueHandling.Include)]
    public class JsonEventHeader
    {
        public string Name { get; set; }

        public DateTime? OobeTime { get; set; }

        public DateTime? FirstServiceStartTime { get; set; }
    }

    /// <summary>
    /// A telemetry event sent as JSON text (the value of a ScalarEvent): header and data.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy), ItemNullValueHandling = NullValueHandling.Include)]
    public class JsonEvent
    {
        public JsonEventHeader Event { get; set; }

        public IJsonEventData Data { get; set; }

        public string Serialize(bool indented)
        {
            return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
