/*
 * Telemetry string constants extending TelemetryConstantData: lowercase result values, a text
 * prefix that ends with a comma and a space for joining, and feature names grouped as monthly
 * event arguments.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CoreInterfaces.Telemetry;

namespace Torritix.UUE.CoreCommon.Telemetry
{
    [ExcludeFromCodeCoverage]
    public class TelemetryConstants : TelemetryConstantData
    {
        public const string TelemetryResultValueSuccess = "success";
        public const string TelemetryResultValueFail = "fail";
        public const string TelemetryResultsOfChangeRequestText = "results of change request, ";

        #region Monthly event constants arguments     
        public const string PowerTelemetryMonthlySettings = "Power";
        public const string PresenceDetectionTelemetryMonthlySettings = "PresenceDetection";
        #endregion

    }
}
