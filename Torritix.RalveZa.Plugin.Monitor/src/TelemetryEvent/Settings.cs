using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Settings update for telemetry
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptOut, NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy),
            ItemNullValueHandling = NullValueHandling.Include)]
    public class Settings : IJsonEventData
    {
        /// <summary>
        /// Create settings event.
        /// </summary>
        /// <returns></returns>
        public static JsonEvent CreateSettingsEvent(Settings settings = null)
        {
            // When no settings object is passed, an empty one is sent with only the version filled
            // in.
            var oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();
            return new JsonEvent()
            {
                Event = new JsonEventHeader()
                {
                    Name = "Settings",
                    OobeTime = oobeTime == DateTime.MinValue ? null : (DateTime?)oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime()
                },
                Data = settings ?? new Settings()
            };
        }

        /// <summary>
        /// Version of the settings
        /// </summary>
        public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// List of app config settings
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<SettingData> AppConfig { get; set; } = new List<SettingData>();

        /// <summary>
        /// List of app settings
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<SettingData> AppSettings { get; set; } = new List<SettingData>();

        /// <summary>
        /// List of module settings
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<SettingData> ModuleSettings { get; set; } = new List<SettingData>();

        /// <summary>
        /// Gets or creates module setting for given module name
        /// </summary>
        /// <param name="moduleName">Module name</param>
        /// <returns>Setting object to fill with event details</returns>
        public SettingData GetOrCreateModuleSetting(string moduleName)
        {
            // Lookup ignores case, but the switch below matches exact spellings only.
            var moduleSetting = ModuleSettings.Find(s => s.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase));
            if (moduleSetting == null)
            {
                // Only these three spellings create a typed setting; any other name, or a
                // different casing, leaves moduleSetting null.
                switch (moduleName)
                {
                    case "Power":
                        {
                            moduleSetting = new PowerSettings();
                            break;
                        }
                    // This spelling must match exactly what callers pass for the collaboration
                    // module.
                    case "Collaboratoin":
                        {
                            moduleSetting = new CollaborationSettings();
                            break;
                        }
                    case "PresenceDetection":
                        {
                            moduleSetting = new PresenceDetectionSettings();
                            break;
                        }
                }

                // Nothing is added when the name is not recognised, so ModuleSettings holds
                // no nulls for later lookups to call Name on.
                if (moduleSetting != null)
                {
                    ModuleSettings.Add(moduleSetting);
                }
            }

            return moduleSetting;
        }

        /// <summary>
        /// Gets or creates app setting for given setting name
        /// </summary>
        /// <param name="appSettingName">App setting name</param>
        /// <returns>Setting object to fill with event details</returns>
        public SettingData GetOrCreateAppSetting(string appSettingName)
        {
            // Names are matched ignoring case, so "Theme" and "theme" share one entry.
            var appSetting = AppSettings.Find(s => s.Name.Equals(appSettingName, StringComparison.OrdinalIgnoreCase));
            if (appSetting == null)
            {
                // The first spelling used becomes the stored name.
                appSetting = new SettingData
                {
                    Name = appSettingName
                };

                AppSettings.Add(appSetting);
            }

            return appSetting;
        }
    }
}
