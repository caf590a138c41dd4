/*
 * Relays two IMemoryPerformance methods to CalleeContract, calling the Proxy base's BeforeMethod
 * before each call and AfterMethod after it. Each method caches its interface MethodInfo in a
 * static field the first time it runs, so later calls on any instance reuse it. The object
 * BeforeMethod returns travels in a local to AfterMethod inside finally, so it is passed back
 * whether the callee returns normally or throws.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class MemoryPerformanceProxy : Proxy<MemoryPerformance.IMemoryPerformance>, MemoryPerformance.IMemoryPerformance
    {
        #pragma warning disable CS0649
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public MemoryPerformanceProxy(Type callerContractType, MemoryPerformance.IMemoryPerformance calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                // The lookup is keyed on the interface type, the method name and the ActionInfo
                // parameter type. Renaming the interface member does not update this string.
                _OnUserAction27090548 = GetMethodInfo(typeof(MemoryPerformance.IMemoryPerformance), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            // BeforeMethod is outside the try: an exception from it skips both the callee and
            // AfterMethod.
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
                _GetPluginState48239842 = GetMethodInfo(typeof(MemoryPerformance.IMemoryPerformance), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                // The callee's PluginStateInfo, null included, is returned without change.
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(request);
            }
        }
    }
}
