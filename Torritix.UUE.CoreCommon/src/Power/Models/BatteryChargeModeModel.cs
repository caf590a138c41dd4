/*
 * Lists battery charge modes; unknown is 0xFF, and 0 matches no member.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

public enum BatteryChargeModeModel
{
    ChargeModeUnknown = 0XFF,
    Standard = 1,
    ExpressCharge = 2,
    PrimarilyAC = 3,
    Adaptive = 4,
    Custom = 5,
    LongLifeWarranty = 6,
    Advanced = 7
}
