/*
 * Forwards six IHapticTouchpad methods to CalleeContract, wrapping each call in the Proxy base's
 * BeforeMethod and AfterMethod pair. Each method first makes sure its static MethodInfo field is
 * filled, using GetMethodInfo with the interface type, the member name and the parameter types. It
 * then calls BeforeMethod with that MethodInfo, calls the callee inside try, and gives
 * BeforeMethod's result to AfterMethod in finally. The static fields are shared by every instance
 * of this class. Values such as the enable flag and the intensity level pass to the callee
 * untouched, and its answers return untouched.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class HapticTouchpadProxy : Proxy<HapticTouchpad.IHapticTouchpad>, HapticTouchpad.IHapticTouchpad
    {
        #pragma warning disable CS0649
        /// <summary>
        /// Each field is null until its method's first call; after that, the stored MethodInfo is
        /// reused by all instances.
        /// </summary>
        private static MethodInfo _EnableHapticFeedback8834801;
        private static MethodInfo _IsHapticFeedbackEnabled32928798;
        private static MethodInfo _SetHapticFeedbackIntensity29085133;
        private static MethodInfo _GetHapticFeedbackIntensity65027307;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public HapticTouchpadProxy(Type callerContractType, HapticTouchpad.IHapticTouchpad calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool EnableHapticFeedback(bool enable)
        {
            if (_EnableHapticFeedback8834801 == null)
            {
                // typeof(bool) picks the member taking a single bool. The enable flag itself is
                // not seen by BeforeMethod, which gets only the MethodInfo.
                _EnableHapticFeedback8834801 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "EnableHapticFeedback", new Type[] { typeof(bool) });
            }

            object request = BeforeMethod(_EnableHapticFeedback8834801);
            try
            {
                // The callee's bool is returned as is once AfterMethod has run; a false result
                // gets no special handling here.
                return CalleeContract.EnableHapticFeedback(enable);
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool IsHapticFeedbackEnabled()
        {
            if (_IsHapticFeedbackEnabled32928798 == null)
            {
                // Type.EmptyTypes is used because there are no parameters. The lookup happens only
                // while the static field is null, which means on the first call from any instance.
                _IsHapticFeedbackEnabled32928798 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "IsHapticFeedbackEnabled", Type.EmptyTypes);
            }

            object request = BeforeMethod(_IsHapticFeedbackEnabled32928798);
            try
            {
                return CalleeContract.IsHapticFeedbackEnabled();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool SetHapticFeedbackIntensity(IntensityLevel level)
        {
            if (_SetHapticFeedbackIntensity29085133 == null)
            {
                // IntensityLevel is named in the type array to match the one-parameter signature.
                // The level argument itself is forwarded unchanged.
                _SetHapticFeedbackIntensity29085133 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "SetHapticFeedbackIntensity", new Type[] { typeof(IntensityLevel) });
            }

            object request = BeforeMethod(_SetHapticFeedbackIntensity29085133);
            try
            {
                return CalleeContract.SetHapticFeedbackIntensity(level);
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public IntensityLevel GetHapticFeedbackIntensity()
        {
            if (_GetHapticFeedbackIntensity65027307 == null)
            {
                _GetHapticFeedbackIntensity65027307 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "GetHapticFeedbackIntensity", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetHapticFeedbackIntensity65027307);
            try
            {
                // The level returned by the callee passes through unchanged, after AfterMethod
                // runs in finally.
                return CalleeContract.GetHapticFeedbackIntensity();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            // BeforeMethod's result is kept only in this local and given back to AfterMethod, so
            // each call pairs its own before and after steps.
            object request = BeforeMethod(_OnUserAction27090548);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(HapticTouchpad.IHapticTouchpad), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                // A null PluginStateInfo from the callee is returned as null.
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(request);
            }
        }
    }
}
