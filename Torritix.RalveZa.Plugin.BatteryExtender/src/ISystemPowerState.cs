/*
 * Contract with one boolean query for whether the system runs on AC power.
 */
namespace RalveZa.Plugin.BatteryExtender
{
    public interface ISystemPowerState
    {
        bool IsSystemOnAC();
    }
}
