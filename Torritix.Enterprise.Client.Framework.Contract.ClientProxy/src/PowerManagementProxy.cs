/*
 * Implements IPowerManagement by forwarding each call through the Proxy base to the command
 * router. The method's own name is the command, and its parameters form the argument array in
 * declaration order. Results come back as object and are cast to the declared return type, so the
 * implementation behind the router supplies the actual data.
 */
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class PowerManagementProxy : Proxy<IPowerManagement>, IPowerManagement
    {
        public PowerManagementProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public IList<BatteryInformation> GetAllBatteryInformation()
        {
            // No extra arguments, so the params array is empty rather than null.
            return Execute<IList<BatteryInformation>>(nameof(GetAllBatteryInformation));
        }

        public BatteryHealth GetBatteryHealthInformation(int systemIndex)
        {
            // systemIndex is boxed as the single element of the argument array.
            return Execute<BatteryHealth>(nameof(GetBatteryHealthInformation), systemIndex);
        }

        public BatteryProperty GetBatteryProperty(int systemIndex)
        {
            return Execute<BatteryProperty>(nameof(GetBatteryProperty), systemIndex);
        }

        public BatteryReport GetBatteryReport(int systemIndex)
        {
            return Execute<BatteryReport>(nameof(GetBatteryReport), systemIndex);
        }

        public bool IsSystemPluggedIn()
        {
            // The router must return a boxed bool; null or another type makes the cast throw.
            return Execute<bool>(nameof(IsSystemPluggedIn));
        }

        public ErrorEnum EnableAdvancedCharge(bool enabled)
        {
            return Execute<ErrorEnum>(nameof(EnableAdvancedCharge), enabled);
        }

        public ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode)
        {
            return Execute<ErrorEnum>(nameof(SetBatteryAdvancedChargeMode), advancedChargeMode);
        }

        public ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, int systemIndex)
        {
            // Sent as [mode, systemIndex], so systemIndex is second here, not first.
            return Execute<ErrorEnum>(nameof(SetBatteryChargingMode), mode, systemIndex);
        }

        public ErrorEnum SetBatteryCustomChargingMode(int systemIndex, int startChargingLimit, int stopChargingLimit)
        {
            // Three elements in parameter order: for example (0, 40, 80) is sent as [0, 40, 80].
            return Execute<ErrorEnum>(nameof(SetBatteryCustomChargingMode), systemIndex, startChargingLimit, stopChargingLimit);
        }

        public ThermalTables GetUsttInformation()
        {
            return Execute<ThermalTables>(nameof(GetUsttInformation));
        }

        public ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue)
        {
            // Both thermal values are sent, newValue first and aacValue second.
            return Execute<ErrorEnum>(nameof(SetUsttInformation), newValue, aacValue);
        }

        public PeakShift GetPeakShiftInformation()
        {
            return Execute<PeakShift>(nameof(GetPeakShiftInformation));
        }

        public ErrorEnum SetPeakShiftInformation(PeakShift newValue)
        {
            // The PeakShift instance is placed in the array as given; what happens to it next is
            // up to the router.
            return Execute<ErrorEnum>(nameof(SetPeakShiftInformation), newValue);
        }

        public IList<ScreenTimeStatistic> GetScreenTimeStatistics(int durationInDays)
        {
            // durationInDays is not range-checked here; a zero or negative value is forwarded
            // unchanged.
            return Execute<IList<ScreenTimeStatistic>>(nameof(GetScreenTimeStatistics), durationInDays);
        }

        public KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation()
        {
            return Execute<KeyboardIlluminationFeatureInformation>(nameof(GetKeyboardIlluminationFeatureInformation));
        }

        public KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState()
        {
            return Execute<KeyboardIlluminationCurrentState>(nameof(GetKeyboardIlluminationCurrentState));
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            // Uses the void Execute, so any value the router returns is discarded.
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}
