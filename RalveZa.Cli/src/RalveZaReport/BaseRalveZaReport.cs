using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.RalveZaReport
{
    /// <summary>
    /// This is the bases of all Torritix Optimizer reports. It gets the header that all reports need, and will be extended
    /// for different Torritix Optimizer commands
    /// </summary>
    public abstract class BaseRalveZaReport
    {
        /// <summary>
        /// Order int.MinValue puts these header fields before any property with a default order.
        /// </summary>
        [JsonProperty(PropertyName = "$schema", Order = int.MinValue)]
        public string Schema { get; } = "http://json-schema.org/draft-04/schema#";

        [JsonProperty(PropertyName = "type", Order = int.MinValue)]
        public string Type { get; } = "object";

        [JsonProperty(PropertyName = "title", Order = int.MinValue)]
        public string Title {
            get;
        }

        [JsonProperty(PropertyName = "schema-format", Order = int.MinValue)]
        public string SchemaFormat {
            get;
        }

        [JsonProperty(PropertyName = "computer-name", Order = int.MinValue)]
        public string ComputerName {
            get;
        }

        [JsonProperty(PropertyName = "device-id", Order = int.MinValue)]
        public string DeviceId {
            get;
        }

        [JsonProperty(PropertyName = "creation-date", Order = int.MinValue)]
        public DateTime CreationDate {
            get;
        }

        /// <summary>
        /// No Order is given, so this follows the header fields.
        /// </summary>
        [JsonProperty(PropertyName = "created-by-version")]
        public string CreatedByVersion {
            get;
        }

        protected BaseRalveZaReport(string title, string schemaFormat, bool ignoreDeviceId = false, bool ignoreComputerName = false)
        {
            // Setting default initialized fields of the object
            Title = title;
            SchemaFormat = schemaFormat;
            // Local time, not UTC, so the stamp depends on the machine's time zone.
            CreationDate = DateTime.Now;

            // The user can opt out of including some information
            if (!ignoreComputerName)
            {
                // A skipped field stays null.
                ComputerName = Environment.MachineName;
            }

            if (!ignoreDeviceId)
            {
                // A skipped field stays null.
                DeviceId = ReportUtility.GetDeviceId();
            }

            CreatedByVersion = ReportUtility.GetCliVersion();
        }
    }

    /// <summary>
    /// This holds information for settings reports; besides the fields the Torritix Optimizer
    /// report holds, it adds the settings schema version.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class BaseRalveZaSettingsReport : BaseRalveZaReport
    {
        /// <summary>
        /// Fixed at "1"; change it only when the settings layout changes.
        /// </summary>
        [JsonProperty(PropertyName = "settings-schema-version")]
        public string SettingsSchemaVersion { get; } = "1";

        protected BaseRalveZaSettingsReport(string title, string schemeFormat, bool ignoreDeviceId = false, bool ignoreComputerName = false) : base(title, schemeFormat, ignoreDeviceId, ignoreComputerName) {
        }
    }
} //namespace
