/*
 * Describes one setting change for telemetry and converts implicitly into a string dictionary with
 * seven keys. ClientName and ClientVersion are fixed in the constructor, so every instance reports
 * the same client.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry.Core
{
    [ExcludeFromCodeCoverage]
    public class TelemetryData
    {
        /// <summary>
        /// For example, new TelemetryData("Network", "ModuleEnabled", true, false, "success")
        /// converts to ValueFrom "True" and ValueTo "False", because bool.ToString capitalizes its
        /// result.
        /// </summary>
        public TelemetryData(string pluginName, string propertyName, object valueFrom, object valueTo, string result)
        {
            ClientName = "RalveZa";
            ClientVersion = "3.3.0";
            PropertyName = propertyName;
            PluginName = pluginName;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
            Result = result;
        }

        public string ClientName { get;}
        public string ClientVersion { get; }
        public string PropertyName { get; }
        public string PluginName { get; }
        public object ValueFrom { get; }
        public object ValueTo { get; }
        public string Result { get; }

        /// <summary>
        /// ValueFrom and ValueTo are converted with ToString(), so non-strings such as a boxed bool
        /// are accepted; null passes through as null.
        /// </summary>
        public static implicit operator Dictionary<string, string>(TelemetryData data) => new Dictionary<string, string>()
        {
            {"PluginName", data.PluginName},
            {"PropertyName", data.PropertyName},
            {"ValueFrom", data.ValueFrom?.ToString()},
            {"ValueTo", data.ValueTo?.ToString()},
            {"ClientName", data.ClientName},
            {"ClientVersion", data.ClientVersion},
            {"Result", data.Result},
        };
    }
}
