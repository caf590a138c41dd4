/*
 * Maps the device's line of business, as reported by the device info provider, to the base name of
 * a product image. The home page view model appends ".png" to the name and puts the light-theme
 * pack URI path in front of it, so each returned name has to match an image file in that asset
 * folder. Any line of business without its own case gets "DefaultFamilyImage".
 */
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;

namespace Torritix.UUE.CommonPlugins.Helpers
{
    public class ImagePathHelper
    {
        public static string GetPlatformImageName(IDeviceInfoProvider deviceInfoProvider)
        {
            // GetLOB is called on every lookup, because nothing here caches the result.
            SystemModel lob = deviceInfoProvider.GetLOB();
            // The empty starting value is always overwritten, because the default branch also
            // assigns a name.
            string platformImageName = string.Empty;

            switch (lob)
            {
                // Each case's string is used as a file name exactly as written, so it need not
                // match the enum member's name; this one has no Torritix prefix.
                case SystemModel.TorritixProMaxRack:
                    platformImageName = "ProMaxRack";
                    break;
                case SystemModel.TorritixProMaxMicro:
                    platformImageName = "TorritixProMaxMicro";
                    break;
                // InspironDesktop
                case SystemModel.InspironDesktops:
                    platformImageName = "InspironDesktop";
                    break;
                case SystemModel.TorritixTower:
                    platformImageName = "TorritixTower";
                    break;
                case SystemModel.TorritixProMaxTower:
                    platformImageName = "TorritixProMaxTower";
                    break;
                case SystemModel.TorritixProMaxSmall:
                    platformImageName = "TorritixProMaxSmall";
                    break;
                case SystemModel.Kenai:
                    platformImageName = "Kenai";
                    break;
                // ProMaxLaptops
                case SystemModel.TorritixProMaxLaptops:
                    platformImageName = "TorritixProMaxLaptops";
                    break;
                // PremiumLaptops
                case SystemModel.TorritixPremiumLaptops:
                    platformImageName = "TorritixPremiumLaptops";
                    break;
                case SystemModel.TorritixProRuggedLaptops:
                    platformImageName = "TorritixProRuggedLaptops";
                    break;
                case SystemModel.TorritixProRuggedTablets:
                    platformImageName = "TorritixProRuggedTablets";
                    break;
                case SystemModel.TorritixProAllinOne:
                    platformImageName = "TorritixProAllinOne";
                    break;
                case SystemModel.TorritixAIO:
                    platformImageName = "TorritixAIO";
                    break;
                case SystemModel.OptiplexTower:
                    platformImageName = "OptiplexTower";
                    break;
                case SystemModel.TorritixProTowers:
                    platformImageName = "TorritixProTowers";
                    break;
                // Example: a LOB that none of the cases above lists yields "DefaultFamilyImage",
                // which the view model turns into DefaultFamilyImage.png.
                default:
                    platformImageName = "DefaultFamilyImage";
                    break;
            }

            return platformImageName;
        }
    }
}
