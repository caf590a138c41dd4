/*
 * Forwards each ISystemPowerConfiguration call, plus OnUserAction and GetPluginState, to a wrapped
 * callee. Every call runs between the BeforeMethod and AfterMethod hooks of the Proxy base. On
 * first use of a member, the MethodInfo is resolved by name and parameter types and stored in a
 * static field, so later calls from any instance skip the lookup. Each call takes a token from
 * BeforeMethod, forwards the arguments to CalleeContract inside a try, and passes the token to
 * AfterMethod in a finally. Status values, lists and other results come back exactly as the callee
 * returned them. The proxy does not check them or turn them into exceptions.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Implements both ISystemPowerConfiguration and IContract, so either view of the object goes
    /// through the hooks.
    /// </summary>
    internal sealed class SystemPowerConfigurationProxy : Proxy<ISystemPowerConfiguration>, ISystemPowerConfiguration, IContract
    {
        /// <summary>
        /// There is one lazily filled, static MethodInfo per forwarded member, shared by every
        /// instance. Each stays null until the first call of its method.
        /// </summary>
        private static MethodInfo _GetPeakShiftInformation21775038;
        private static MethodInfo _SetPeakShiftInformation36170285;
        private static MethodInfo _GetBatteryInfo3301038;
        private static MethodInfo _GetAllBatteryInfo45728891;
        private static MethodInfo _SetBatteryCustomChargeMode40617047;
        private static MethodInfo _GetFanFailureMode60809293;
        private static MethodInfo _GetAdvancedChargeInformation57637488;
        private static MethodInfo _SetAdvancedChargeInformation28196251;
        private static MethodInfo _RestoreBIOSAlerts8788018;
        private static MethodInfo _HideBIOSAlert3569886;
        private static MethodInfo _GetAllDisabledBIOSAlerts56556884;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// Passes the caller type, the callee and the activation callback unchanged to the Proxy
        /// base, which supplies CalleeContract and the hooks.
        /// </summary>
        public SystemPowerConfigurationProxy(Type callerContractType, ISystemPowerConfiguration calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift GetPeakShiftInformation()
        {
            if (_GetPeakShiftInformation21775038 == null)
            {
                // Type.EmptyTypes makes the lookup target the parameterless overload.
                _GetPeakShiftInformation21775038 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetPeakShiftInformation", Type.EmptyTypes);
            }
            // The token is obtained outside the try. A throw from BeforeMethod therefore skips
            // both the callee and AfterMethod.
            var token = BeforeMethod(_GetPeakShiftInformation21775038);
            try
            {
                return CalleeContract.GetPeakShiftInformation();
            }
            finally
            {
                // The finally pairs every obtained token with one AfterMethod, whether the callee
                // returns or throws.
                AfterMethod(token);
            }
        }

        /// <summary>
        /// The ErrorEnum result from the callee is returned unchanged. The proxy neither checks it
        /// nor turns a failure value into an exception.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetPeakShiftInformation(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift peakshift)
        {
            if (_SetPeakShiftInformation36170285 == null)
            {
                // The PeakShift type in the array must match the interface parameter exactly for
                // the lookup to find this member.
                _SetPeakShiftInformation36170285 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetPeakShiftInformation", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift) });
            }
            var token = BeforeMethod(_SetPeakShiftInformation36170285);
            try
            {
                return CalleeContract.SetPeakShiftInformation(peakshift);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.BatteryInfo GetBatteryInfo()
        {
            if (_GetBatteryInfo3301038 == null)
            {
                _GetBatteryInfo3301038 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetBatteryInfo", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetBatteryInfo3301038);
            try
            {
                return CalleeContract.GetBatteryInfo();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public System.Collections.Generic.IList<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.BatteryInfo> GetAllBatteryInfo()
        {
            if (_GetAllBatteryInfo45728891 == null)
            {
                _GetAllBatteryInfo45728891 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAllBatteryInfo", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetAllBatteryInfo45728891);
            try
            {
                // The proxy returns the same list reference it receives. Any change the caller
                // makes to that list is made to the object the callee handed out.
                return CalleeContract.GetAllBatteryInfo();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Like SetPeakShiftInformation, this passes the status from the callee straight back to
        /// the caller.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryCustomChargeMode(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.CustomChargeModeSettings customSetting)
        {
            if (_SetBatteryCustomChargeMode40617047 == null)
            {
                _SetBatteryCustomChargeMode40617047 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetBatteryCustomChargeMode", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.CustomChargeModeSettings) });
            }
            var token = BeforeMethod(_SetBatteryCustomChargeMode40617047);
            try
            {
                return CalleeContract.SetBatteryCustomChargeMode(customSetting);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.FanFailureModesEnum GetFanFailureMode()
        {
            if (_GetFanFailureMode60809293 == null)
            {
                _GetFanFailureMode60809293 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetFanFailureMode", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetFanFailureMode60809293);
            try
            {
                return CalleeContract.GetFanFailureMode();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge GetAdvancedChargeInformation()
        {
            if (_GetAdvancedChargeInformation57637488 == null)
            {
                _GetAdvancedChargeInformation57637488 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAdvancedChargeInformation", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetAdvancedChargeInformation57637488);
            try
            {
                return CalleeContract.GetAdvancedChargeInformation();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// The AdvancedCharge object goes to the callee by reference, so any change the callee
        /// makes to it is visible to the caller afterwards.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetAdvancedChargeInformation(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge advancedCharge)
        {
            if (_SetAdvancedChargeInformation28196251 == null)
            {
                _SetAdvancedChargeInformation28196251 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetAdvancedChargeInformation", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge) });
            }
            var token = BeforeMethod(_SetAdvancedChargeInformation28196251);
            try
            {
                return CalleeContract.SetAdvancedChargeInformation(advancedCharge);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool RestoreBIOSAlerts(System.Collections.Generic.List<string> exceptionFriendlyNames)
        {
            if (_RestoreBIOSAlerts8788018 == null)
            {
                // The lookup names the concrete List<string> type. Changing the interface
                // parameter to IList or IEnumerable would require changing this array as well.
                _RestoreBIOSAlerts8788018 = GetMethodInfo(typeof(ISystemPowerConfiguration), "RestoreBIOSAlerts", new Type[] { typeof(System.Collections.Generic.List<string>) });
            }
            var token = BeforeMethod(_RestoreBIOSAlerts8788018);
            try
            {
                // The caller's list is passed by reference. The proxy neither copies it nor checks
                // it for null.
                return CalleeContract.RestoreBIOSAlerts(exceptionFriendlyNames);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool HideBIOSAlert(string friendlyName)
        {
            if (_HideBIOSAlert3569886 == null)
            {
                _HideBIOSAlert3569886 = GetMethodInfo(typeof(ISystemPowerConfiguration), "HideBIOSAlert", new Type[] { typeof(string) });
            }
            var token = BeforeMethod(_HideBIOSAlert3569886);
            try
            {
                // The name is forwarded without any check. The callee alone decides how unknown,
                // null or empty names are handled.
                return CalleeContract.HideBIOSAlert(friendlyName);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public System.Collections.Generic.List<string> GetAllDisabledBIOSAlerts()
        {
            if (_GetAllDisabledBIOSAlerts56556884 == null)
            {
                _GetAllDisabledBIOSAlerts56556884 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAllDisabledBIOSAlerts", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetAllDisabledBIOSAlerts56556884);
            try
            {
                // The list reference comes back exactly as the callee returned it. The proxy does
                // not take a copy.
                return CalleeContract.GetAllDisabledBIOSAlerts();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Calls the member through an IContract cast while the lookup uses
        /// ISystemPowerConfiguration. If the callee lacks IContract, the cast throws inside the try
        /// and AfterMethod still runs.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(ISystemPowerConfiguration), "OnUserAction", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var token = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Uses the same cast-and-forward steps as OnUserAction and returns the PluginStateInfo
        /// unchanged.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetPluginState", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetPluginState48239842);
            try
            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // This releases the token on every path, including a failed cast or an exception
                // from the callee.
                AfterMethod(token);
            }
        }
    }
}
