using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration
{
    public interface ISystemPowerConfiguration : IContract
    {
        Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift GetPeakShiftInformation();
        Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetPeakShiftInformation(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift peakshift);
        BatteryInfo GetBatteryInfo();
        System.Collections.Generic.IList<BatteryInfo> GetAllBatteryInfo();
        Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting);
        Torritix.Enterprise.Client.Framework.Contract.PowerManagement.FanFailureModesEnum GetFanFailureMode();
        AdvancedCharge GetAdvancedChargeInformation();
        Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetAdvancedChargeInformation(AdvancedCharge advancedCharge);
        bool RestoreBIOSAlerts(System.Collections.Generic.List<string> exceptionFriendlyNames);
        bool HideBIOSAlert(string friendlyName);
        System.Collections.Generic.List<string> GetAllDisabledBIOSAlerts();
    }

    public class AdvancedCharge
    {
    }

    public partial class BatteryInfo
    {
    }

    public partial class CustomChargeModeSettings
    {
    }
}
