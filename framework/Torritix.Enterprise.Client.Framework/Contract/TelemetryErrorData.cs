using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents
{
    /// <summary>
    /// How often an error was seen, and when first and last.
    /// </summary>
    public partial class ErrorData
    {
        public int Count { get; set; }

        public DateTime FirstTime { get; set; }

        public DateTime LastTime { get; set; }
    }
}
