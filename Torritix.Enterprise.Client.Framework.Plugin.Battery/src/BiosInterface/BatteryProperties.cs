using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Holds the charging properties of a battery.
    /// </summary>
    /// ------------------------------------------------------------------------
    public class BatteryProperties
    {
        #region Members

        /// ------------------------------------------------------------------------
        /// <summary>
        /// The charging mode.
        /// </summary>
        public ChargingModes ChargingMode;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Charging started when the AC reaches below this percentage and charging
        /// will be stopped when limit reached.
        /// </summary>
        public byte CurrentStartChargeLimit;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// The percentage at which charging is stopped
        /// </summary>
        public byte CurrentStopChargeLimit;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Charging capability enum
        /// </summary>
        public BatteryCapability ChargingCapability;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Contains the minimum allowed value of the startCharge limit
        /// </summary>
        public byte AllowStartRangeLimit;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// The minimum allowed value for stop charge limit
        /// </summary>
        public byte AllowStopRangeLimit;

        /// ------------------------------------------------------------------------
        /// <summary>
        ///  The minimum difference required between the start and stop charging percentages
        /// </summary>
        public byte DeadBandGranularity;

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Locator for the selected battery
        /// </summary>
        public byte BatteryLocation;

        #endregion
    }
}
