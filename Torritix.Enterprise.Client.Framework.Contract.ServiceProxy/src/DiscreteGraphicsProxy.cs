/*
 * Forwards two IDiscreteGraphics methods, OnUserAction and GetPluginState, to CalleeContract and
 * brackets each call with the base class's BeforeMethod and AfterMethod. Each method caches its
 * interface MethodInfo in a static field on first use, so the lookup runs once per class rather
 * than on every call. The object that BeforeMethod returns is the one AfterMethod receives.
 * AfterMethod sits in a finally block, so it runs even when the callee throws.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class DiscreteGraphicsProxy : Proxy<DiscreteGraphics.IDiscreteGraphics>, DiscreteGraphics.IDiscreteGraphics
    {
        #pragma warning disable CS0649
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        public DiscreteGraphicsProxy(Type callerContractType, DiscreteGraphics.IDiscreteGraphics calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                // The lookup uses the interface type, the member name and the parameter types. The
                // string literal has to be kept in step with the interface by hand.
                _OnUserAction27090548 = GetMethodInfo(typeof(DiscreteGraphics.IDiscreteGraphics), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            // If BeforeMethod throws, control never enters the try, so the callee is skipped and
            // so is AfterMethod.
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
                _GetPluginState48239842 = GetMethodInfo(typeof(DiscreteGraphics.IDiscreteGraphics), "GetPluginState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                // Whatever the callee returns, null included, is passed back as is.
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(request);
            }
        }
    }
}
