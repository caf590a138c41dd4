using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    /// <summary>
    /// The notifications the telemetry plugin sends when the user turns telemetry on or off.
    /// </summary>
    public static class TelemetryEvent
    {
        public static readonly Guid OnEnable = new Guid("5132EC81-08CC-4EDA-96F2-C2349507203A");
        public static readonly Guid OnDisable = new Guid("001997E3-36E2-45BF-80E9-FFDCDD30E41E");
    }
}
