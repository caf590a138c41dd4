/*
 * Holds fixed values shared by the telemetry plugin: registry names, a sub-agent registration id,
 * the client app id and the required product name.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    internal static class Constants
    {
        public const string TelemetryRegKey = @"SOFTWARE\Torritix\DCFShared\Telemetry";
        public const string ConsentConfirmedRegValue = "ConsentConfirmed";
        public static readonly Guid BelvedorManagerRegistrationId = new Guid("{45BD6892-AF9D-43D1-BDDB-ABDC62DE5521}");
        public static readonly string ClientAppId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// InitClientSdkAsync rejects any agent whose ProductName differs from this value.
        /// </summary>
        public static readonly string AppName = "RalveZa";
    }
}
