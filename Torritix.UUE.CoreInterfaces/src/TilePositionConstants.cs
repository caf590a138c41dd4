/*
 * Integer positions for six tiles, ranging from 45 to 315 with uneven gaps between them.
 */
namespace Torritix.UUE.CoreInterfaces;

public static class TilePositionConstants
{
    public const int Collaboration = 45;

    public const int ConnectedDevices = 50;

    public const int Display = 65;

    public const int Power = 305;

    public const int PresenceDetection = 310;

    public const int PurchasedApp = 315;
}
