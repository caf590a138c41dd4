using System.Management;

using Torritix.Client.Framework.Common;

namespace Torritix.UUE.CoreInterfaces.Telemetry.Providers
{
    /// <summary>
    /// System model families a system can be classified as.
    /// </summary>
    public enum SystemModel
    {
        /// <summary>
        /// Unknown is 0, so it is also the default value of an unassigned SystemModel.
        /// </summary>
        Unknown,
        TorritixChromebooks,
        TorritixLaptops,
        TorritixDesktops,
        TorritixProLaptops,
        TorritixProDesktops,
        TorritixProMaxLaptops,
        TorritixProMaxDesktops,
        TorritixProRuggedLaptops,
        TorritixPremiumLaptops,
        TorritixProMaxRack,
        TorritixProMaxMicro,
        TorritixProMaxTower,
        TorritixProMaxSmall,
        TorritixTower,
        TorritixSmall,
        TorritixProRuggedTablets,
        TorritixProAllinOne,
        TorritixProSmall,
        TorritixProTowers,
        NPITorritixProMicro,
        TorritixAIO,
        OptiPlex,
        OptiplexAio,
        OptiplexAllinOne,
        Optiplex,
        OptiplexMicro,
        OptiplexSmall,
        OptiplexTower,
        OptiplexTowerFamily,
        OptiplexNPITowerFamily,
        Latitude,
        LatitudeDetachable,
        Latitude7350t,
        Latitude147450,
        Latitude7330t,
        Precision,
        PrecisionTower,
        PrecisionCompactFormFactor,
        PrecisionCompactFormFactors,
        Precision3660,
        Precision5860,
        Precision3260,
        Precision7865,
        Precision7960,
        Precisionr7920,
        Xps,
        XPSDesktops,
        Inspiron,
        InspironAio,
        InspironAllinOne,
        InspironDesktops,
        InspironSmall,
        Inspiron3020,
        Vostro,
        VostroTowers,
        VostroSmall,
        Venue,
        Alienware,
        Kenai,
        Detachable,
        RuggedExtreme,
        RuggedExtremeTablet,
        Matterhorn
    }

    /// <summary>
    /// Interface of sys info provider
    /// </summary>
    public interface IDeviceInfoProvider
    {
        /// <summary>
        /// LOB (Line of business — used to classify a system by category, such as laptops, consumer desktops, etc.)
        /// </summary>
        SystemModel GetLOB();

        /// <summary>
        /// Platform: vendor name + platform identifier
        /// </summary>
        /// <returns></returns>
        string GetPlatformName();

        /// <summary>
        /// Service tag
        /// </summary>
        /// <returns></returns>
        string GetServiceTag();

        /// <summary>
        /// Checks the format of a given service tag and returns true when it is valid.
        /// </summary>
        bool ValidateServiceTag(string serviceTag);

        /// <summary>
        /// a value that identifies a particular computer model that a computer system manufacturer or dealer sells
        /// </summary>
        /// <param name="log"></param>
        /// <returns>SystemModel</returns>
        string GetComputerSystemModel(ILog log);

        /// <summary>
        /// Gets the model id.
        /// </summary>
        /// <param name="log"></param>
        /// <returns>Model ID </returns>
        string GetModelId(ILog log);

    }
}
