using Torritix.UUE.CoreInterfaces.Telemetry.Providers;

namespace Torritix.UUE.CommonPlugins.Helpers
{
    /// <summary>
    /// Maps the device line-of-business model to a base image file name without extension.
    /// </summary>
    public class ImagePathHelper
    {
        public static string GetPlatformImageName(IDeviceInfoProvider deviceInfoProvider)
        {
            SystemModel lob = deviceInfoProvider.GetLOB();
            string platformImageName = string.Empty;

            // Several families share one image, so grouped cases must stay together with their
            // break. Every name here must have a matching ".png" in the asset folder, or the image
            // will not load.
            switch (lob)
            {
                case SystemModel.GeneralDesktopAIO:
                case SystemModel.GeneralDesktopMicroRack:
                    platformImageName = "ProMaxRack";
                    break;
                case SystemModel.GeneralDesktopSFF:
                case SystemModel.GeneralDesktopSlim:
                    platformImageName = "TorritixProMaxMicro";
                    break;
                // InspironDesktop
                case SystemModel.InspironSleekAndSmallDesktops:
                case SystemModel.InspironDesktopsSFF:
                case SystemModel.InspironDesktopsMiniTower:
                case SystemModel.InspironDesktopsRack:
                case SystemModel.OptiplexDesktopsSFF:
                case SystemModel.OptiplexDesktopsMicro:
                case SystemModel.PrecisionDesktops:
                case SystemModel.VosSleekAndSmallDesktops:
                case SystemModel.VosDesktopsMiniTower:
                case SystemModel.VosDesktopsSFF:
                case SystemModel.VosDesktopsMicro:

                    platformImageName = "InspironDesktop";
                    break;
                case SystemModel.GeneralDesktopMedium:
                case SystemModel.OptiplexDesktopsMT:
                    platformImageName = "TorritixTower";
                    break;
                case SystemModel.GeneralDesktopLarge:
                case SystemModel.GeneralDesktopMT:
                case SystemModel.XPSAndAlienwareDesktops:
                    platformImageName = "TorritixProMaxTower";
                    break;
                case SystemModel.GeneralDesktopMini:
                case SystemModel.GeneralDesktopSFFUnmanaged:
                case SystemModel.WtrProAvdSmall:
                case SystemModel.WtrProAvdSmallEOL:
                case SystemModel.VosConvertibles:
                    platformImageName = "TorritixProMaxSmall";
                    break;
                case SystemModel.NWPMedium:
                case SystemModel.NWPSmall:
                    platformImageName = "Kenai";
                    break;
                // ProMaxLaptops
                case SystemModel.GeneralLaptops:
                case SystemModel.ConvertibleLaptops:
                case SystemModel.XPSAndAlienwareLaptops:
                case SystemModel.ChromeLaptopAVDNonBusinessToPrecision:
                    platformImageName = "TorritixProMaxLaptops";
                    break;
                // PremiumLaptops
                case SystemModel.VosLaptops:
                case SystemModel.GeneralChromebooks:
                case SystemModel.XPSLaptops6:
                case SystemModel.PrecisionMobileWorkstation:
                case SystemModel.Precision5xx0_Rugged:
                    platformImageName = "TorritixPremiumLaptops";
                    break;
                case SystemModel.TetonLaptops:
                case SystemModel.Latitude5420_Rugged:
                    platformImageName = "TorritixProRuggedLaptops";
                    break;
                case SystemModel.TetonTablets:
                case SystemModel.TabletSpecial:
                    platformImageName = "TorritixProRuggedTablets";
                    break;
                case SystemModel.OptiplexAIO:
                case SystemModel.MonitorOptiplexAIO:
                case SystemModel.KahunaOptiplex:
                    platformImageName = "TorritixProAllinOne";
                    break;
                case SystemModel.InspironAIODesktops:
                case SystemModel.PrecisionVertAIO:
                case SystemModel.PrecisionAIO:
                    platformImageName = "TorritixAIO";
                    break;
                case SystemModel.OptiplexAIOSFF:
                case SystemModel.OptiplexAIOMicro:
                case SystemModel.OptiplexAIOSlim:
                case SystemModel.OptiplexAIOMini:
                    platformImageName = "OptiplexTower";
                    break;
                case SystemModel.PrecisionTowerMicro:
                case SystemModel.PrecisionTowerMini:
                case SystemModel.PrecisionTowerSmall:
                    platformImageName = "TorritixProTowers";
                    break;
                // An unlisted or new SystemModel value falls back to the generic family image
                // instead of producing an empty name.
                default:
                    platformImageName = "DefaultFamilyImage";
                    break;
            }

            return platformImageName;
        }
    }
}
