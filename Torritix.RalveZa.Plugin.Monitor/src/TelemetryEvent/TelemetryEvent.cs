/*
 * Defines telemetry payload and event types: the AppOpen record list and its JsonEvent factory, a
 * preset SettingData tree for collaboration settings, a command-line parameter record and a policy
 * event. AppOpen and CommandLineParameterData are serialized by Json.NET with camel-case names.
 * ConfigPolicyEvent flattens its three policy values into key/value text pairs.
 */
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using LorveVan;
using LorveVan.ConfigPolicy;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace  RalveZa.Plugin.Monitor.TelemetryEvent
{
    #region App opens

    /// <summary>
    /// OptOut serializes every public member not marked JsonIgnore, including the computed Count,
    /// under camel-case names such as opens and count.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut, ItemNullValueHandling = NullValueHandling.Include,
           NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [Serializable]
    public sealed class AppOpen : IJsonEventData
    {
        /// <summary>
        /// Replace makes the deserializer assign a new list instead of adding items into the one
        /// created by the initializer.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<AppOpenData> Opens { get; set; } = new List<AppOpenData>();

        public int Count => Opens.Count;

        [JsonIgnore]
        public const string Tag = "appOpens";
        [JsonIgnore]
        public const string Name = "App opens";

        [JsonIgnore]
        public const int MaxRecord = 20;

        /// <summary>
        /// Builds an event header with the OOBE and first service start times. It carries a new,
        /// empty AppOpen whose Opens list the caller fills.
        /// </summary>
        public static JsonEvent CreateJsonEvent()
        {
            DateTime? oobeTime = TelemetryUtility.GetOobeTimeForTelemetry();

            // send null OOBE time to cloud if it has default value
            if (DateTime.MinValue == oobeTime)
            {
                oobeTime = null;
            }

            return new JsonEvent
            {
                Event = new JsonEventHeader
                {
                    Name = AppOpen.Name,
                    OobeTime = oobeTime,
                    FirstServiceStartTime = TelemetryUtility.GetFirstServiceStartUTCTime(),
                },
                Data = new AppOpen()
            };
        }
    }

    #endregion

    #region Collaboration events

    /// <summary>
    /// Presets a two-level SettingData tree: a CollaborationTouchpad root with one
    /// CollaborationIcons child. This is the same nested shape that SettingDataJsonRepository walks
    /// by name.
    /// </summary>
    public class CollaborationSettings : SettingData
    {
        public CollaborationSettings()
        {
            Name = "CollaborationTouchpad";
            SubSettings = new List<SettingData>(1)
            {
                // icon is a leaf node
                new SettingData(){Name ="CollaborationIcons"}
            };
        }
    }

    #endregion

    #region Commandline Parameter

    /// <summary>
    /// Serialized as parameter and value under the camel-case naming strategy.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut, ItemNullValueHandling = NullValueHandling.Include,
           NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [Serializable]
    public class CommandLineParameterData
    {
        public string Parameter { get; set; }
        public bool Value { get; set; }
    }

    #endregion

    #region Admin Config Policy Telemetry

    internal sealed class ConfigPolicyEvent : ComplexEvent
    {
        public ConfigPolicyValue HeadlessMode { get; }
        public ConfigPolicyValue TelemetryConsent { get; }
        public ConfigPolicyValue GlobalNotification { get; }
        /// <summary>
        /// The base receives an empty list, and the constructor appends three pairs in a fixed
        /// order: HeadlessMode, TelemetryConsent, GlobalNotification. Each value is stored as its
        /// ToString text.
        /// </summary>
        public ConfigPolicyEvent(ConfigPolicyValue headlessMode, ConfigPolicyValue telemetryConsent, ConfigPolicyValue globalNotification)
            : base(new EventTag("UUE-Policy"), new List<KeyValuePair<string, string>>())
        {
            HeadlessMode = headlessMode;
            TelemetryConsent = telemetryConsent;
            GlobalNotification = globalNotification;
            KeyValuePairs.Add(new KeyValuePair<string, string>("HeadlessMode", HeadlessMode.ToString()));
            KeyValuePairs.Add(new KeyValuePair<string, string>("TelemetryConsent", TelemetryConsent.ToString()));
            KeyValuePairs.Add(new KeyValuePair<string, string>("GlobalNotification", GlobalNotification.ToString()));
        }
    }

    #endregion
}
