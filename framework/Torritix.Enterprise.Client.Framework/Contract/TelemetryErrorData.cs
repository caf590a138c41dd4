using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents
{
    /// <summary>
    /// How often an error was seen, and when first and last.
    /// </summary>
    public partial class ErrorData
    {
        public string Type { get; set; }

        public string Severity { get; set; }

        public string Source { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public int Count { get; set; }

        public DateTime FirstTime { get; set; }

        public DateTime LastTime { get; set; }
    }
}
