/*
 * Builds the telemetry event for a factory install. CreateFactoryInstallEvent reads the OOBE and
 * first-service-start times into a header named "Factory install" and attaches a new instance as
 * the payload. The property initializers run during that construction, so the payload captures
 * these values at that moment: the executing assembly's version, the install mode, the
 * command-line flags and the module states from the registry, all read through
 * InstallTelemetryUtils. Errors starts empty. The payload matches InstallEvent except that it has
 * no uninstalled-applications list.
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
    /// Factory Install event data.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class FactoryInstallEvent : IJsonEventData
    {
        /// <summary>
        /// Creates factory install event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateFactoryInstallEvent()
        {
            // GetOobeTimeForTelemetry signals "no OOBE time" with DateTime.MinValue, and the
            // header below turns that value into null instead of sending a year-one timestamp.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            // The first service start time goes into the header unchanged, with no MinValue check.
            var firstServiceStart = TelemetryUtility.GetFirstServiceStartUTCTime();

            // The header and payload are created together here, so every registry and config read
            // in the payload's initializers happens at this call, not at serialization.
            return new JsonEvent
            {
                Event = new JsonEventHeader()
                {
                    Name = "Factory install",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = firstServiceStart
                },
                Data = new FactoryInstallEvent()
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
