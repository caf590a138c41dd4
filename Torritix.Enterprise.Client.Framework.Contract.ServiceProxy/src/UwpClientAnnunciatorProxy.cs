/*
 * Wraps an IUwpClientAnnunciator service and forwards only the two members grouped under
 * IContract. Each has a lazily cached MethodInfo and the BeforeMethod/AfterMethod pair around the
 * call.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.UwpClientAnnunciator;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class UwpClientAnnunciatorProxy : Proxy<IUwpClientAnnunciator>, IUwpClientAnnunciator
    {
        /// <summary>
        /// ContractProxyManager matches this class through this exact (Type, IUwpClientAnnunciator,
        /// Action&lt;Type&gt;) signature.
        /// </summary>
        public UwpClientAnnunciatorProxy(Type callerContractType, IUwpClientAnnunciator calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

		#region IContract methods

		private static MethodInfo _OnUserAction41026233;
        public void OnUserAction(ActionInfo actionInfo)
		{
            if (_OnUserAction41026233 == null)
            {
                // Found through the contract's inherited interfaces. When the resolved method is
                // declared on IContract, BeforeMethod opens the request context without activating
                // the callee.
                _OnUserAction41026233 = GetMethodInfo(typeof(IUwpClientAnnunciator), "OnUserAction", typeof(ActionInfo));
            }

            var state = BeforeMethod(_OnUserAction41026233);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(state);
            }
        }
		private static MethodInfo _GetPluginState44508523;
        public PluginStateInfo GetPluginState()
		{
            if (_GetPluginState44508523 == null)
            {
                _GetPluginState44508523 = GetMethodInfo(typeof(IUwpClientAnnunciator), "GetPluginState");
            }

            var state = BeforeMethod(_GetPluginState44508523);
            try
            {
                // The plugin state comes straight from the callee; the proxy adds nothing but the
                // request context around the call.
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(state);
            }
        }


		#endregion
    }
}
