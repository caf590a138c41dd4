using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Installer telemetry of a upgrade (install mode "upgrade"), with the same installer data as the modify event.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class UpdateEvent : IJsonEventData
    {
        public static JsonEvent CreateUpdateEvent()
        {
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            return new JsonEvent
            {
                Event = new JsonEventHeader()
                {
                    Name = "Update",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime()
                },
                Data = new UpdateEvent()
            };
        }

        public string version { get; } = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString();

        public InstallMode mode { get; } = InstallTelemetryUtils.GetInstallMode();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<CommandLineParameterData> CommandLineParameters { get; } = InstallTelemetryUtils.GetCommandLineParameters();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<InstallerModuleData> Modules { get; } = InstallTelemetryUtils.GetModules();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ErrorData> Errors { get; } = new List<ErrorData>();
    }
}
