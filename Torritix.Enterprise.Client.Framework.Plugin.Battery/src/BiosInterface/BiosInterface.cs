using System;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BiosInterface
{
    /// <summary>
    /// The primary battery through BiosBatteryInterface, in the form BatteryController calls it.
    /// </summary>
    public class BiosInterface : IBiosInterface
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BiosInterface));

        /// <summary>
        /// Location of the primary (system) battery.
        /// </summary>
        private const byte PRIMARY_BATTERY = 1;

        private readonly BiosBatteryInterface _Battery = BiosBatteryInterface.Instance;

        public bool Initialize()
        {
            try
            {
                _Battery.Initalize();
                return true;
            }
            catch (BiosBatteryInterfaceException ex)
            {
                _Logger.Warn("BiosInterface: " + ex.Message);
                return false;
            }
        }

        public void Uninitalize() => _Battery.Uninitalize();

        public bool BatteryCheckForAnalytics() => _Battery.BatteryCheckForAnalytics(PRIMARY_BATTERY);

        public byte[] BatteryGetAnalyticsInfo() => _Battery.BatteryGetAnalyticsInfo(PRIMARY_BATTERY);

        public string Location() => PRIMARY_BATTERY.ToString();

        public string BatteryEPPID() => BiosDiagnostics.Instance.BatteryGetEPPID(PRIMARY_BATTERY, out string eppid) ? eppid : string.Empty;
    }
}
