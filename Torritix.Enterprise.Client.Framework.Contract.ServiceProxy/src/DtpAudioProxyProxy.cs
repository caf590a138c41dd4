/*
 * Forwards the two IContract calls, OnUserAction and GetPluginState, to an IDtpAudioProxy callee,
 * wrapping each in the base class's BeforeMethod and AfterMethod pair. Each MethodInfo is looked
 * up once against IDtpAudioProxy and kept in a static field. AfterMethod runs in a finally block,
 * so it follows the call whether the callee returns or throws.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System;
    using System.Reflection;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using Torritix.Enterprise.Client.Framework.Contract.Common;
    using Torritix.Enterprise.Client.Framework.Contract.DtpAudioProxy;

    internal sealed class DtpAudioProxyProxy : Proxy<IDtpAudioProxy>, IDtpAudioProxy, IContract
    {
        /// <summary>
        /// These statics belong to this class alone; the same-named fields in the other proxy
        /// classes are separate caches.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        public DtpAudioProxyProxy(Type callerContractType, IDtpAudioProxy calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)

        {
            if (_OnUserAction27090548 == null)

            {
                // Resolved on IDtpAudioProxy, so the MethodInfo given to BeforeMethod is tied to
                // this contract type.
                _OnUserAction27090548 = GetMethodInfo(typeof(IDtpAudioProxy), "OnUserAction", new Type[] { typeof(ActionInfo) });
            }

            var cookie = BeforeMethod(_OnUserAction27090548);
            try

            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally

            {
                // Runs even when the IContract cast inside the try throws.
                AfterMethod(cookie);
            }
        }

        public PluginStateInfo GetPluginState()

        {
            if (_GetPluginState48239842 == null)

            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IDtpAudioProxy), "GetPluginState", Array.Empty<Type>());
            }

            var cookie = BeforeMethod(_GetPluginState48239842);
            try

            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally

            {
                AfterMethod(cookie);
            }
        }
    }
}
