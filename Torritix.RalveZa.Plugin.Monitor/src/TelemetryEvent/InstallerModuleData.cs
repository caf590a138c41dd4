using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Newtonsoft.Json;
using System;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Installer module data.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]

    public class InstallerModuleData
    {
        /// <summary>
        /// Module of DOI
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// Module supported.
        /// </summary>
        public bool Supported { get; set; }

        /// <summary>
        /// Module present before operation.
        /// </summary>
        public bool? PresentBefore { get; set; }

        /// <summary>
        /// Module present after operation.
        /// </summary>
        public bool PresentAfter { get; set; }

        /// <summary>
        /// To conditionally serialize PresentBefore property.
        /// </summary>
        public bool ShouldSerializePresentBefore() => PresentBefore != null;
    }
}
