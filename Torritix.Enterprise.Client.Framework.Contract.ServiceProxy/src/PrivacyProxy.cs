/*
 * Wraps an IPrivacy implementation so that each call passes through the base proxy's BeforeMethod
 * and AfterMethod hooks. Every method follows one sequence: fetch and cache the interface's
 * MethodInfo on first use, call BeforeMethod with it, forward to CalleeContract with the same
 * arguments, and pass the token to AfterMethod in finally. The boolean support checks and the
 * capability list are returned exactly as the callee produced them.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Reflection;
    using Serialize.Linq.Serializers;
 
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.Privacy;

    internal sealed class PrivacyProxy : Proxy<IPrivacy>, IPrivacy, IContract
    {
        /// <summary>
        /// The arguments pass straight to Proxy&lt;IPrivacy&gt;, and no extra state is set up here.
        /// </summary>
        public PrivacyProxy(Type callerContractType, IPrivacy calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
    
        /// <summary>
        /// This field is shared by all PrivacyProxy instances and stays null until the first
        /// IsCameraOrMicrophonePrivacySupported call.
        /// </summary>
        private static MethodInfo _IsCameraOrMicrophonePrivacySupported39484143;
        public System.Boolean IsCameraOrMicrophonePrivacySupported()
        {
            if (_IsCameraOrMicrophonePrivacySupported39484143 == null)
            {
                _IsCameraOrMicrophonePrivacySupported39484143 = GetMethodInfo(typeof(IPrivacy), "IsCameraOrMicrophonePrivacySupported");
            }
            // The call sits before the try, so if BeforeMethod throws, neither the callee nor
            // AfterMethod is reached.
            object token = BeforeMethod(_IsCameraOrMicrophonePrivacySupported39484143);
            try
            {
                return this.CalleeContract.IsCameraOrMicrophonePrivacySupported();
            }
            finally
            {
                // This runs on both the return path and the exception path; a callee exception
                // still reaches the caller afterward.
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _IsSafeScreenSupported61321271;
        public System.Boolean IsSafeScreenSupported()
        {
            if (_IsSafeScreenSupported61321271 == null)
            {
                _IsSafeScreenSupported61321271 = GetMethodInfo(typeof(IPrivacy), "IsSafeScreenSupported");
            }
            object token = BeforeMethod(_IsSafeScreenSupported61321271);
            try
            {
                return this.CalleeContract.IsSafeScreenSupported();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _IsSetSafeScreenSupported62848953;
        public System.Boolean IsSetSafeScreenSupported()
        {
            if (_IsSetSafeScreenSupported62848953 == null)
            {
                // Each support query is its own wrapper with its own cache field.
                // IsSafeScreenSupported and IsSetSafeScreenSupported are therefore answered by
                // separate callee calls, each with its own BeforeMethod and AfterMethod pair.
                _IsSetSafeScreenSupported62848953 = GetMethodInfo(typeof(IPrivacy), "IsSetSafeScreenSupported");
            }
            object token = BeforeMethod(_IsSetSafeScreenSupported62848953);
            try
            {
                return this.CalleeContract.IsSetSafeScreenSupported();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    
        private static MethodInfo _GetCapabilities21839497;
        /// <summary>
        /// The concrete List&lt;PrivacyCapabilities&gt; reference from the callee is returned
        /// without being copied or filtered by the proxy.
        /// </summary>
        public System.Collections.Generic.List<PrivacyCapabilities> GetCapabilities()
        {
            if (_GetCapabilities21839497 == null)
            {
                _GetCapabilities21839497 = GetMethodInfo(typeof(IPrivacy), "GetCapabilities");
            }
            object token = BeforeMethod(_GetCapabilities21839497);
            try
            {
                return this.CalleeContract.GetCapabilities();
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
                // The lookup is made on IPrivacy, so this MethodInfo is a different object from
                // the OnUserAction entries cached in the other proxy classes.
                _OnUserAction27090548 = GetMethodInfo(typeof(IPrivacy), "OnUserAction", typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo));
            }
            object token = BeforeMethod(_OnUserAction27090548);
            try
            {
                // The action info is forwarded unchanged, and nothing is returned.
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
                _GetPluginState48239842 = GetMethodInfo(typeof(IPrivacy), "GetPluginState");
            }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                // The plugin state comes back from the callee unchanged.
                return this.CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
    }
}
