#pragma warning disable CSI1302

using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>
    /// Utility methods for getting device power status.
    /// </summary>
    public class PowerStatusHelper
    {
        /// <summary>Unknown error or AC connected</summary>
        public const int UnknownErrorOrACConnected = -1;

        /// <summary>
        /// This is a single shared instance, and it is created when the type is first used.
        /// </summary>
        private static IPowerStatusHelper _implement = new PowerStatusHelperImplement();

        /// <summary>
        /// return the battery life time.
        /// If the system is connected to an AC power source, if no system battery is present or if there is an error, the BatteryLifeTime member is (int) UnknownErrorOrACConnected.
        /// </summary>
        /// <returns></returns>
        public static int GetBatteryLifeTime()
        {
            // The value is in seconds, and -1 covers the error, AC-connected and no-battery cases
            // alike.
            return _implement.GetBatteryLifeTimeInSecond();
        }

        /// <summary>
        /// return the current power status.
        /// </summary>
        /// <returns></returns>
        public static PowerStatus GetCurrentPowerStatus()
        {
            return _implement.GetCurrentPowerStatus();
        }
    }
}
