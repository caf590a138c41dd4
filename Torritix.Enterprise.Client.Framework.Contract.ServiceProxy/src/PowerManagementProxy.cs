/*
 * Wraps an IPowerManagement implementation so that every call on the contract is bracketed by the
 * base proxy's BeforeMethod and AfterMethod hooks and then forwarded unchanged. Each member
 * follows one pattern. It looks up the interface's MethodInfo once and caches it in a static
 * field. It passes that MethodInfo to BeforeMethod to get a token, calls the same method on
 * CalleeContract with the same arguments, and hands the token to AfterMethod in a finally block.
 * Arguments and results, ErrorEnum codes included, pass through untouched, and the class keeps no
 * per-instance state beyond what Proxy<IPowerManagement> holds.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Reflection;
    using Serialize.Linq.Serializers;
 
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

    /// <summary>
    /// The class implements IPowerManagement itself, so a caller holding the contract type can use
    /// the proxy directly. Each interface member is written out here in the same lookup,
    /// BeforeMethod, forward, AfterMethod shape, with its own cached MethodInfo field.
    /// </summary>
    internal sealed class PowerManagementProxy : Proxy<IPowerManagement>, IPowerManagement, IContract
    {
        /// <summary>
        /// All three arguments go straight to the base constructor. This class declares no instance
        /// fields, only the static MethodInfo caches, so there is no further setup.
        /// </summary>
        public PowerManagementProxy(Type callerContractType, IPowerManagement calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
    
        /// <summary>
        /// The field is static, so the lookup result is shared by every PowerManagementProxy
        /// instance. It stays null until the first GetAllBatteryInformation call and is then reused
        /// by every later call.
        /// </summary>
        private static MethodInfo _GetAllBatteryInformation56039908;
        public System.Collections.Generic.IList<BatteryInformation> GetAllBatteryInformation()
        {
            // The lookup is lazy: reflection runs only on the first call, and later calls go
            // straight to BeforeMethod.
            if (_GetAllBatteryInformation56039908 == null)
            {
                // No parameter types are passed because the interface method takes none. The
                // wrappers below list one typeof per parameter.
                _GetAllBatteryInformation56039908 = GetMethodInfo(typeof(IPowerManagement), "GetAllBatteryInformation");
            }
            // BeforeMethod runs outside the try, so if it throws, the callee is not called and
            // AfterMethod is not run for this call.
            object token = BeforeMethod(_GetAllBatteryInformation56039908);
            try
            {
                // The list reference from the callee is returned directly; the proxy neither
                // copies nor inspects it.
                return this.CalleeContract.GetAllBatteryInformation();
            }
            finally
            {
                // Because this is in finally, AfterMethod receives the token whether the callee
                // returns or throws. An exception from the callee still propagates to the caller
                // after this runs.
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetBatteryHealthInformation13281129;
        public BatteryHealth GetBatteryHealthInformation(System.Int32 systemIndex)
        {
            if (_GetBatteryHealthInformation13281129 == null)
            {
                // typeof(System.Int32) selects the GetBatteryHealthInformation(int) signature. The
                // type list must stay in step with the interface's parameter list, in the same
                // order.
                _GetBatteryHealthInformation13281129 = GetMethodInfo(typeof(IPowerManagement), "GetBatteryHealthInformation", typeof(System.Int32));
            }
            object token = BeforeMethod(_GetBatteryHealthInformation13281129);
            try
            {
                // systemIndex is forwarded without a range check, so any bounds handling is left
                // to the callee.
                return this.CalleeContract.GetBatteryHealthInformation(systemIndex);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetBatteryProperty35800173;
        public BatteryProperty GetBatteryProperty(System.Int32 systemIndex)
        {
            if (_GetBatteryProperty35800173 == null)
            {
                _GetBatteryProperty35800173 = GetMethodInfo(typeof(IPowerManagement), "GetBatteryProperty", typeof(System.Int32));
            }
            object token = BeforeMethod(_GetBatteryProperty35800173);
            try
            {
                return this.CalleeContract.GetBatteryProperty(systemIndex);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetBatteryReport31176802;
        public BatteryReport GetBatteryReport(System.Int32 systemIndex)
        {
            if (_GetBatteryReport31176802 == null)
            {
                _GetBatteryReport31176802 = GetMethodInfo(typeof(IPowerManagement), "GetBatteryReport", typeof(System.Int32));
            }
            object token = BeforeMethod(_GetBatteryReport31176802);
            try
            {
                return this.CalleeContract.GetBatteryReport(systemIndex);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _IsSystemPluggedIn60978306;
        public System.Boolean IsSystemPluggedIn()
        {
            if (_IsSystemPluggedIn60978306 == null)
            {
                _IsSystemPluggedIn60978306 = GetMethodInfo(typeof(IPowerManagement), "IsSystemPluggedIn");
            }
            object token = BeforeMethod(_IsSystemPluggedIn60978306);
            try
            {
                return this.CalleeContract.IsSystemPluggedIn();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _EnableAdvancedCharge632466;
        public ErrorEnum EnableAdvancedCharge(System.Boolean enabled)
        {
            if (_EnableAdvancedCharge632466 == null)
            {
                _EnableAdvancedCharge632466 = GetMethodInfo(typeof(IPowerManagement), "EnableAdvancedCharge", typeof(System.Boolean));
            }
            object token = BeforeMethod(_EnableAdvancedCharge632466);
            try
            {
                // The ErrorEnum from the callee is returned unchanged. A failure reported this way
                // raises no exception here, so AfterMethod runs on the normal return path.
                return this.CalleeContract.EnableAdvancedCharge(enabled);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _SetBatteryAdvancedChargeMode57920924;
        public ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode)
        {
            if (_SetBatteryAdvancedChargeMode57920924 == null)
            {
                _SetBatteryAdvancedChargeMode57920924 = GetMethodInfo(typeof(IPowerManagement), "SetBatteryAdvancedChargeMode", typeof(AdvancedChargeMode));
            }
            object token = BeforeMethod(_SetBatteryAdvancedChargeMode57920924);
            try
            {
                // advancedChargeMode is forwarded as given; the proxy checks no values and maps no
                // modes.
                return this.CalleeContract.SetBatteryAdvancedChargeMode(advancedChargeMode);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _SetBatteryChargingMode46530740;
        public ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, System.Int32 systemIndex)
        {
            if (_SetBatteryChargingMode46530740 == null)
            {
                // The two parameter types appear in the same order as the method's parameters,
                // mode first and then systemIndex. Swapping them here would describe a signature
                // other than the one being forwarded.
                _SetBatteryChargingMode46530740 = GetMethodInfo(typeof(IPowerManagement), "SetBatteryChargingMode", typeof(BatteryChargeModeEnum), typeof(System.Int32));
            }
            object token = BeforeMethod(_SetBatteryChargingMode46530740);
            try
            {
                return this.CalleeContract.SetBatteryChargingMode(mode, systemIndex);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _SetBatteryCustomChargingMode29988787;
        public ErrorEnum SetBatteryCustomChargingMode(System.Int32 systemIndex, System.Int32 startChargingLimit, System.Int32 stopChargingLimit)
        {
            if (_SetBatteryCustomChargingMode29988787 == null)
            {
                _SetBatteryCustomChargingMode29988787 = GetMethodInfo(typeof(IPowerManagement), "SetBatteryCustomChargingMode", typeof(System.Int32), typeof(System.Int32), typeof(System.Int32));
            }
            object token = BeforeMethod(_SetBatteryCustomChargingMode29988787);
            try
            {
                // The proxy does not compare startChargingLimit with stopChargingLimit or check
                // their range. For example, 40 and 80, or 80 and 40, both reach the callee exactly
                // as given.
                return this.CalleeContract.SetBatteryCustomChargingMode(systemIndex, startChargingLimit, stopChargingLimit);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetUsttInformation21980669;
        public ThermalTables GetUsttInformation()
        {
            if (_GetUsttInformation21980669 == null)
            {
                _GetUsttInformation21980669 = GetMethodInfo(typeof(IPowerManagement), "GetUsttInformation");
            }
            object token = BeforeMethod(_GetUsttInformation21980669);
            try
            {
                return this.CalleeContract.GetUsttInformation();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _SetUsttInformation6567742;
        public ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue)
        {
            if (_SetUsttInformation6567742 == null)
            {
                // Both parameters are ThermalModeEnum, so the lookup passes the same type twice,
                // once for each parameter.
                _SetUsttInformation6567742 = GetMethodInfo(typeof(IPowerManagement), "SetUsttInformation", typeof(ThermalModeEnum), typeof(ThermalModeEnum));
            }
            object token = BeforeMethod(_SetUsttInformation6567742);
            try
            {
                return this.CalleeContract.SetUsttInformation(newValue, aacValue);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetPeakShiftInformation21937703;
        public PeakShift GetPeakShiftInformation()
        {
            if (_GetPeakShiftInformation21937703 == null)
            {
                _GetPeakShiftInformation21937703 = GetMethodInfo(typeof(IPowerManagement), "GetPeakShiftInformation");
            }
            object token = BeforeMethod(_GetPeakShiftInformation21937703);
            try
            {
                return this.CalleeContract.GetPeakShiftInformation();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _SetPeakShiftInformation12821813;
        public ErrorEnum SetPeakShiftInformation(PeakShift newValue)
        {
            if (_SetPeakShiftInformation12821813 == null)
            {
                _SetPeakShiftInformation12821813 = GetMethodInfo(typeof(IPowerManagement), "SetPeakShiftInformation", typeof(PeakShift));
            }
            object token = BeforeMethod(_SetPeakShiftInformation12821813);
            try
            {
                return this.CalleeContract.SetPeakShiftInformation(newValue);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetScreenTimeStatistics48034154;
        public System.Collections.Generic.IList<ScreenTimeStatistic> GetScreenTimeStatistics(System.Int32 durationInDays)
        {
            if (_GetScreenTimeStatistics48034154 == null)
            {
                _GetScreenTimeStatistics48034154 = GetMethodInfo(typeof(IPowerManagement), "GetScreenTimeStatistics", typeof(System.Int32));
            }
            object token = BeforeMethod(_GetScreenTimeStatistics48034154);
            try
            {
                // durationInDays is passed through unchecked, so zero or negative values are left
                // to the callee to handle.
                return this.CalleeContract.GetScreenTimeStatistics(durationInDays);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        private static MethodInfo _GetKeyboardIlluminationFeatureInformation943889;
        public KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation()
        {
            if (_GetKeyboardIlluminationFeatureInformation943889 == null)
            {
                _GetKeyboardIlluminationFeatureInformation943889 = GetMethodInfo(typeof(IPowerManagement), "GetKeyboardIlluminationFeatureInformation");
            }
            object token = BeforeMethod(_GetKeyboardIlluminationFeatureInformation943889);
            try
            {
                return this.CalleeContract.GetKeyboardIlluminationFeatureInformation();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        
        private static MethodInfo _GetKeyboardIlluminationCurrentState27861117;
        public KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState()
        {
            if (_GetKeyboardIlluminationCurrentState27861117 == null)
            {
                _GetKeyboardIlluminationCurrentState27861117 = GetMethodInfo(typeof(IPowerManagement), "GetKeyboardIlluminationCurrentState");
            }
            object token = BeforeMethod(_GetKeyboardIlluminationCurrentState27861117);
            try
            {
                return this.CalleeContract.GetKeyboardIlluminationCurrentState();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Fields named _OnUserAction27090548 and _GetPluginState48239842 also appear in
        /// PowerManagerProxy and PrivacyProxy. Static fields belong to their declaring type, so
        /// each class has its own copy, holding the MethodInfo looked up on that class's own
        /// interface.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                // The parameter type is written with global:: and its full namespace, the same
                // form the method signature above uses.
                _OnUserAction27090548 = GetMethodInfo(typeof(IPowerManagement), "OnUserAction", typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo));
            }
            object token = BeforeMethod(_OnUserAction27090548);
            try
            {
                // There is no result to return, so the try block only forwards the call;
                // AfterMethod still runs in finally.
                this.CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetPluginState48239842;
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IPowerManagement), "GetPluginState");
            }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                // The plugin state object is returned exactly as the callee produced it.
                return this.CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    }
}
