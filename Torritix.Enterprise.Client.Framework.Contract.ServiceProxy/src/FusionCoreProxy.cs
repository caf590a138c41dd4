/*
 * Routes three IFusionCore methods through to CalleeContract, surrounding each forwarded call with
 * BeforeMethod and AfterMethod from the Proxy base. Each method resolves its interface MethodInfo
 * with GetMethodInfo only while its static field is still null, then reuses it across all
 * instances of this class. BeforeMethod gets just that MethodInfo, and its return value is the
 * token handed to AfterMethod in finally. Arguments and results flow through unchanged.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.FusionCore;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class FusionCoreProxy : Proxy<FusionCore.IFusionCore>, FusionCore.IFusionCore
    {
        #pragma warning disable CS0649
        /// <summary>
        /// There is one cached MethodInfo per method this class forwards, and each is filled lazily
        /// by its own method.
        /// </summary>
        private static MethodInfo _GetServiceVersion21784834;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public FusionCoreProxy(Type callerContractType, FusionCore.IFusionCore calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public Version GetServiceVersion()
        {
            if (_GetServiceVersion21784834 == null)
            {
                _GetServiceVersion21784834 = GetMethodInfo(typeof(FusionCore.IFusionCore), "GetServiceVersion", Type.EmptyTypes);
            }

            // If BeforeMethod throws, control never enters the try, so the callee is not called
            // and AfterMethod is skipped.
            object request = BeforeMethod(_GetServiceVersion21784834);
            try
            {
                // The Version object comes straight from the callee; the proxy neither copies nor
                // checks it.
                return CalleeContract.GetServiceVersion();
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
                // The ActionInfo entry in the type array selects the one-parameter OnUserAction
                // member for the lookup.
                _OnUserAction27090548 = GetMethodInfo(typeof(FusionCore.IFusionCore), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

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
                _GetPluginState48239842 = GetMethodInfo(typeof(FusionCore.IFusionCore), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                // AfterMethod runs here after the callee's result is computed. If the callee
                // threw, the exception resumes once AfterMethod finishes.
                AfterMethod(request);
            }
        }
    }
}
