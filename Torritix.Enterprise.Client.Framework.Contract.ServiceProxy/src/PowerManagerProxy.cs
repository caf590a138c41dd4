/*
 * Wraps an IPowerManager implementation in the same call pattern as the other contract proxies.
 * Each method caches its interface MethodInfo in a static field on first use, brackets the
 * forwarded call with BeforeMethod and AfterMethod, and returns the callee's result unchanged.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Reflection;
    using Serialize.Linq.Serializers;
 
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

    internal sealed class PowerManagerProxy : Proxy<IPowerManager>, IPowerManager, IContract
    {
        /// <summary>
        /// The constructor forwards all three arguments to Proxy&lt;IPowerManager&gt; and adds
        /// nothing of its own.
        /// </summary>
        public PowerManagerProxy(Type callerContractType, IPowerManager calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
    
        private static MethodInfo _GetPowerPlanGuidByName5358257;
        public System.Guid GetPowerPlanGuidByName(System.String powerPlanName)
        {
            if (_GetPowerPlanGuidByName5358257 == null)
            {
                // The single typeof(System.String) matches GetPowerPlanGuidByName(string) and must
                // be kept in step with the interface signature.
                _GetPowerPlanGuidByName5358257 = GetMethodInfo(typeof(IPowerManager), "GetPowerPlanGuidByName", typeof(System.String));
            }
            object token = BeforeMethod(_GetPowerPlanGuidByName5358257);
            try
            {
                // powerPlanName is forwarded as given, null or empty included, and the Guid the
                // callee returns goes back unchanged.
                return this.CalleeContract.GetPowerPlanGuidByName(powerPlanName);
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _OnUserAction27090548;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(IPowerManager), "OnUserAction", typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo));
            }
            object token = BeforeMethod(_OnUserAction27090548);
            try
            {
                this.CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                // AfterMethod runs in finally, so it receives the token even when the callee
                // throws.
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetPluginState48239842;
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IPowerManager), "GetPluginState");
            }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                return this.CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    }
}
