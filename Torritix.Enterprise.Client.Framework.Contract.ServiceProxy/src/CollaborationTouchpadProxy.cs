/*
 * Stands between a caller and an ICollaborationTouchpad implementation, forwarding six methods to
 * CalleeContract with the same arguments and returning its results unchanged. Every method has one
 * shape: fill its static MethodInfo field on first use through GetMethodInfo, call BeforeMethod
 * with it, invoke the callee inside try, and pass BeforeMethod's result to AfterMethod in finally.
 * The six static fields are shared by all instances of this class and are separate from the
 * same-named fields in other proxy classes. Calls need no particular order, since each one is
 * self-contained.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class CollaborationTouchpadProxy : Proxy<CollaborationTouchpad.ICollaborationTouchpad>, CollaborationTouchpad.ICollaborationTouchpad
    {
        #pragma warning disable CS0649
        /// <summary>
        /// Each field stays null until its method is first called; after that, every later call on
        /// any instance skips the lookup.
        /// </summary>
        private static MethodInfo _GetCurrentState28525430;
        private static MethodInfo _IsSupportBiDirectionSwipe24276273;
        private static MethodInfo _IsCTPPresent13605848;
        private static MethodInfo _SetCtpGuiPageLaunched18874900;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        /// <summary>
        /// All three arguments go to the Proxy base unchanged, and the class adds no per-instance
        /// state of its own.
        /// </summary>
        public CollaborationTouchpadProxy(Type callerContractType, CollaborationTouchpad.ICollaborationTouchpad calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public State GetCurrentState()
        {
            if (_GetCurrentState28525430 == null)
            {
                // Type.EmptyTypes is passed because GetCurrentState takes no parameters. The name
                // is a plain string the compiler does not check, so renaming the interface member
                // leaves this lookup using the old name.
                _GetCurrentState28525430 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "GetCurrentState", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetCurrentState28525430);
            try
            {
                // The return value is evaluated here, then finally runs AfterMethod, and only then
                // does the value reach the caller. If the callee throws, AfterMethod still runs
                // before the exception propagates.
                return CalleeContract.GetCurrentState();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool IsSupportBiDirectionSwipe()
        {
            if (_IsSupportBiDirectionSwipe24276273 == null)
            {
                _IsSupportBiDirectionSwipe24276273 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "IsSupportBiDirectionSwipe", Type.EmptyTypes);
            }

            object request = BeforeMethod(_IsSupportBiDirectionSwipe24276273);
            try
            {
                return CalleeContract.IsSupportBiDirectionSwipe();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool IsCTPPresent()
        {
            if (_IsCTPPresent13605848 == null)
            {
                _IsCTPPresent13605848 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "IsCTPPresent", Type.EmptyTypes);
            }

            // The request object is opaque here: whatever BeforeMethod returns is handed back to
            // AfterMethod untouched, which pairs the two calls.
            object request = BeforeMethod(_IsCTPPresent13605848);
            try
            {
                return CalleeContract.IsCTPPresent();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public void SetCtpGuiPageLaunched()
        {
            if (_SetCtpGuiPageLaunched18874900 == null)
            {
                _SetCtpGuiPageLaunched18874900 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "SetCtpGuiPageLaunched", Type.EmptyTypes);
            }

            object request = BeforeMethod(_SetCtpGuiPageLaunched18874900);
            try
            {
                // This is a void call, but AfterMethod still runs once the callee returns or
                // throws.
                CalleeContract.SetCtpGuiPageLaunched();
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
                // The single-element type array names ActionInfo, so the lookup matches the
                // one-parameter OnUserAction signature.
                _OnUserAction27090548 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "OnUserAction", new Type[] { typeof(ActionInfo) });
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
                _GetPluginState48239842 = GetMethodInfo(typeof(CollaborationTouchpad.ICollaborationTouchpad), "GetPluginState", Type.EmptyTypes);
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
