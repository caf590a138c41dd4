/*
 * Byte-sized battery location; Primary is 0, so an unset value reads as Primary.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

public enum BatteryLocationModel : byte
{
    Primary = 0,
    BatterySlice,
    ModuleBay,
    Unknown = 0xFF
};
