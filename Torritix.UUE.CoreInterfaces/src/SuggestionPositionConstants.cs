/*
 * Fixed integer positions for suggestion entries, spaced 20 apart from 101 to 161.
 */
namespace Torritix.UUE.CoreInterfaces;

public static class SuggestionPositionConstants
{
    public const int PurchasedApp = 101;

    public const int PowerBattery = 121;

    public const int Display = 141;

    public const int PowerThermal = 161;
}
