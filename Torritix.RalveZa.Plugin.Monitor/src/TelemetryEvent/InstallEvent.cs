using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Install event data.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class InstallEvent : IJsonEventData
    {
        /// <summary>
        /// Create install event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateInstallEvent()
        {
            // Building the InstallEvent runs every property initializer, including the registry
            // reads for modules and legacy apps.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            var firstServiceStart = TelemetryUtility.GetFirstServiceStartUTCTime();

            // DateTime.MinValue from the OOBE lookup means no value, so the header carries null in
            // its place.
            return new JsonEvent
            {
                Event = new JsonEventHeader()
                {
                    Name = "Install",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = firstServiceStart
                },
                Data = new InstallEvent()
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

        /// <summary>
        /// List of uninstalled applications as a result of install
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<UninstalledApplicationData> UninstalledApplications { get; } = InstallTelemetryUtils.GetUninstalledApplicationData();

        /// <summary>
        /// To conditionally serialize UninstalledApplications property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeUninstalledApplications() => UninstalledApplications.Count > 0;
    }
}
