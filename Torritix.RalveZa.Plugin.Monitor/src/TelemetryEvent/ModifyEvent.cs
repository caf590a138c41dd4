/*
 * Builds the telemetry event for a modify operation. CreateModifyEvent puts the OOBE and
 * first-service-start times into a header named "Modify" and attaches a new ModifyEvent as its
 * data. Constructing that instance runs the property initializers, which read the assembly
 * version, the install mode, the command-line flags and the per-module before and after presence
 * through InstallTelemetryUtils. Errors starts as an empty list for the caller to fill. The
 * payload has the same shape as the factory install payload.
 */
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Modify event data.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class ModifyEvent : IJsonEventData
    {
        /// <summary>
        /// Create modify event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateModifyEvent()
        {
            // A MinValue result means no OOBE time is known, and the header records it as null.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            // This value is stored as returned, even when it is a default.
            var firstServiceStart = TelemetryUtility.GetFirstServiceStartUTCTime();

            // The header and payload are created at the same moment, so both reflect the same
            // registry and config reads.
            return new JsonEvent
            {
                Event = new JsonEventHeader()
                {
                    Name = "Modify",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = firstServiceStart
                },
                Data = new ModifyEvent()
            };
        }

        /// <summary>
        /// Installer version.
        /// </summary>
        public string version { get; } = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();

        /// <summary>
        /// Install mode.
        /// </summary>
        public InstallMode mode { get; } = InstallTelemetryUtils.GetInstallMode();

        /// <summary>
        /// Command-line parameter input to installer.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<CommandLineParameterData> CommandLineParameters { get; } = InstallTelemetryUtils.GetCommandLineParameters();

        /// <summary>
        /// Features and their presence.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<InstallerModuleData> Modules { get; } = InstallTelemetryUtils.GetModules();

        /// <summary>
        /// Errors encountered during install.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ErrorData> Errors { get; } = new List<ErrorData>();
    }
}
