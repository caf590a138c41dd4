/*
 * Implements ISystemPowerConfiguration by forwarding each member by string name to the inherited
 * Execute. The setters for peak shift, custom charge mode and advanced charge return the ErrorEnum
 * that Execute yields, while the BIOS alert members return a bool or a list of names. Nothing is
 * validated or cached in this class.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class SystemPowerConfigurationProxy : Proxy<ISystemPowerConfiguration>, ISystemPowerConfiguration, IContract
    {
        public SystemPowerConfigurationProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        { }

        public PeakShift GetPeakShiftInformation()
        {
            return Execute<PeakShift>("GetPeakShiftInformation");
        }
        public ErrorEnum SetPeakShiftInformation(PeakShift peakshift)
        {
            // The PeakShift object is passed as given, and the ErrorEnum from Execute<ErrorEnum>
            // is returned unchanged, so the caller must check it to learn the outcome.
            return Execute<ErrorEnum>("SetPeakShiftInformation", peakshift);
        }

        public BatteryInfo GetBatteryInfo()
        {
            return Execute<BatteryInfo>("GetBatteryInfo");
        }

        public IList<BatteryInfo> GetAllBatteryInfo()
        {
            // Returns the IList<BatteryInfo> from Execute as is, whereas GetBatteryInfo above asks
            // for a single BatteryInfo.
            return Execute<IList<BatteryInfo>>("GetAllBatteryInfo");
        }

        public ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting)
        {
            return Execute<ErrorEnum>("SetBatteryCustomChargeMode", customSetting);
        }

        public FanFailureModesEnum GetFanFailureMode()
        {
            return Execute<FanFailureModesEnum>("GetFanFailureMode");
        }

        public AdvancedCharge GetAdvancedChargeInformation()
        {
            return Execute<AdvancedCharge>("GetAdvancedChargeInformation");
        }
        public ErrorEnum SetAdvancedChargeInformation(AdvancedCharge advancedCharge)
        {
            return Execute<ErrorEnum>("SetAdvancedChargeInformation", advancedCharge);
        }

        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames)
        {
            // exceptionFriendlyNames is forwarded as one list argument; this proxy does not check
            // it for null or empty.
            return Execute<bool>("RestoreBIOSAlerts", exceptionFriendlyNames);
        }
        public bool HideBIOSAlert(string friendlyName)
        {
            return Execute<bool>("HideBIOSAlert", friendlyName);
        }
        public List<string> GetAllDisabledBIOSAlerts()
        {
            return Execute<List<string>>("GetAllDisabledBIOSAlerts");
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute("OnUserAction", actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>("GetPluginState");
        }
    }
}
