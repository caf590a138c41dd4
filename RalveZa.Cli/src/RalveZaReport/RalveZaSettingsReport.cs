using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZa.Cli.RalveZaReport
{
    /// <summary>
    /// The settings report: the header and one entry per setting.
    /// </summary>
    public class RalveZaSettingsReport : BaseRalveZaSettingsReport
    {
        [JsonProperty(PropertyName = "settings")]
        public List<RalveZaSetting> Settings { get; } = new List<RalveZaSetting>();

        public RalveZaSettingsReport() : base("Torritix Optimizer Settings Report", "settings")
        {
        }
    }

    /// <summary>
    /// One setting of the settings report; description and supported values only in help mode.
    /// </summary>
    public class RalveZaSetting
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "readonly")]
        public bool IsReadonly { get; set; }

        [JsonProperty(PropertyName = "description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "supported-values", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SupportedValues { get; set; }
    }
}
