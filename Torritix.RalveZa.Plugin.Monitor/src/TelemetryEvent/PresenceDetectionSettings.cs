using Torritix.Enterprise.Client.Framework.Contract.Monitor;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Presence Detection setting update for telemetry
    /// </summary>
    public class PresenceDetectionSettings : SettingData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PresenceDetectionSettings()
        {
            // This name is the key GetOrCreateModuleSetting matches on.
            Name = "PresenceDetection";
        }   
    }
}
