/*
 * Wraps a Collaboration.ICollaboration callee so that each of its two forwarded calls runs between
 * BeforeMethod and AfterMethod from the Proxy base. Each method looks up its interface MethodInfo
 * once and keeps it in a static field shared by all instances. It hands that MethodInfo to
 * BeforeMethod, forwards the call and its arguments to CalleeContract unchanged, and gives
 * BeforeMethod's returned object to AfterMethod in a finally block.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Collaboration;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class CollaborationProxy : Proxy<Collaboration.ICollaboration>, Collaboration.ICollaboration
    {
        #pragma warning disable CS0649
        /// <summary>
        /// Static, so one lookup serves every CollaborationProxy instance; it stays null until the
        /// first OnUserAction call.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public CollaborationProxy(Type callerContractType, Collaboration.ICollaboration calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Collaboration.ICollaboration), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            // BeforeMethod sits outside the try, so if it throws, neither the callee nor
            // AfterMethod runs.
            object request = BeforeMethod(_OnUserAction27090548);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                // If AfterMethod itself throws, that exception replaces any exception coming from
                // the callee.
                AfterMethod(request);
            }
        }

        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(Collaboration.ICollaboration), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(request);
            }
        }
    }
}
