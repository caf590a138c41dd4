/*
 * Carries a battery's charge level, AC and charging flags, and whether its health counts as
 * operational.
 */
namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models
{
    public class BatteryInfoChargeState
    {
        public int ChargeLevel { get; set; }
        public bool IsPluggedIn { get; set; }
        public bool IsCharging { get; set; }
        public bool IsOperational { get; set; }
    }
}
