using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZa.Cli.RalveZaReport
{
    /// <summary>
    /// The gains report: the header, the period it covers and one entry per gain.
    /// </summary>
    public class RalveZaGainsReport : BaseRalveZaReport
    {
        [JsonProperty(PropertyName = "gains-schema-version")]
        public string GainsSchemaVersion { get; }

        [JsonProperty(PropertyName = "start-date")]
        public DateTime StartDate { get; }

        [JsonProperty(PropertyName = "end-date")]
        public DateTime EndDate { get; }

        [JsonProperty(PropertyName = "gains")]
        public List<GainsItem> Gains { get; } = new List<GainsItem>();

        public RalveZaGainsReport(string title, string schemaFormat, string schemaVersion, DateTime startDate, DateTime endDate) : base(title, schemaFormat)
        {
            GainsSchemaVersion = schemaVersion;
            StartDate = startDate;
            EndDate = endDate;
        }
    }

    /// <summary>
    /// One gain: its dotted name, value and unit.
    /// </summary>
    public class GainsItem
    {
        public GainsItem(string name, string value, string units)
        {
            Name = name;
            Value = value;
            Units = units;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; }

        [JsonProperty(PropertyName = "units")]
        public string Units { get; }
    }
}
