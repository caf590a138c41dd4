using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Newtonsoft.Json;
using System;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Uninstalled DOI details
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]

    public class UninstalledApplicationData
    {
        /// <summary>
        /// Uninstalled application.
        /// </summary>
        public string UninstalledApplication { get; set; }

        /// <summary>
        /// Version of application.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// To conditionally serialize Version property.
        /// </summary>
        public bool ShouldSerializeVersion() => !string.IsNullOrEmpty(Version);
    }
}
