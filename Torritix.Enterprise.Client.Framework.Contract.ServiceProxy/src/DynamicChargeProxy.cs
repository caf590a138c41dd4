/*
 * Passes calls on an IDynamicCharge contract through to CalleeContract, with the Proxy base's
 * BeforeMethod before each call and AfterMethod after it. Both methods fill a static MethodInfo
 * field on their first use and reuse it afterwards for every instance of this class. The value
 * returned by BeforeMethod is kept in a local and given back to AfterMethod in finally, so the
 * after step runs on both normal return and exception.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.DynamicCharge;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class DynamicChargeProxy : Proxy<DynamicCharge.IDynamicCharge>, DynamicCharge.IDynamicCharge
    {
        #pragma warning disable CS0649
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public DynamicChargeProxy(Type callerContractType, DynamicCharge.IDynamicCharge calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            // This field is null only before the first call on any DynamicChargeProxy; from then
            // on it holds the lookup for the whole class.
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(DynamicCharge.IDynamicCharge), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            object request = BeforeMethod(_OnUserAction27090548);
            try
            {
                // actionInfo is passed through without checks, so a null argument reaches the
                // callee as null.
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
                _GetPluginState48239842 = GetMethodInfo(typeof(DynamicCharge.IDynamicCharge), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                // If AfterMethod throws, that exception replaces this return value.
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(request);
            }
        }
    }
}
