using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreInterfaces.Telemetry
{
    /// <summary>
    /// This class contains the list of  constant data that are used to telemetry
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TelemetryConstantData
    {
        /// <summary>
        /// The release setting monthly interval in days 
        /// </summary>
        public const int MonthlySettingIntervelForRelease = 30;

        /// <summary>
        /// The debug setting monthly interval in days 
        /// </summary>
        public const int MonthlySettingIntervelForDebug = 30;
    }
}
