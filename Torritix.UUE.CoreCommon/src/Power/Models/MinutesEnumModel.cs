/*
 * Byte-backed quarter-hour steps numbered 0 to 3, not minute counts.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

// Enum for Minutes(MCZ-2416)
public enum MinutesEnumModel : byte
{
    Zero = 0,
    Fifteen,
    Thirty,
    FortyFive,
}
