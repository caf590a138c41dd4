/*
 * Wraps an IUpdate service in the same pattern as the other proxies. Each method uses a lazily
 * cached MethodInfo, BeforeMethod to activate the callee and open a request context, the forwarded
 * call, and AfterMethod in finally. Whether activation runs depends on which interface declares
 * the resolved method.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Update;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class UpdateProxy : Proxy<IUpdate>, IUpdate
    {
        /// <summary>
        /// ContractProxyManager invokes this constructor through a compiled expression. The callee
        /// may be null, which CalleeExists reports.
        /// </summary>
        public UpdateProxy(Type callerContractType, IUpdate calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        private static MethodInfo _StartDownloadAndInstallUpdate30792551;
        public bool StartDownloadAndInstallUpdate()
        {
            if (_StartDownloadAndInstallUpdate30792551 == null)
            {
                // GetMethodInfo throws ArgumentException if IUpdate has no public parameterless
                // StartDownloadAndInstallUpdate; the field then stays null and the lookup is
                // retried on the next call.
                _StartDownloadAndInstallUpdate30792551 = GetMethodInfo(typeof(IUpdate), "StartDownloadAndInstallUpdate");
            }

            var state = BeforeMethod(_StartDownloadAndInstallUpdate30792551);
            try
            {
                return CalleeContract.StartDownloadAndInstallUpdate();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _IsUpdateAvailable52422860;
        public bool IsUpdateAvailable()
        {
            if (_IsUpdateAvailable52422860 == null)
            {
                _IsUpdateAvailable52422860 = GetMethodInfo(typeof(IUpdate), "IsUpdateAvailable");
            }

            var state = BeforeMethod(_IsUpdateAvailable52422860);
            try
            {
                return CalleeContract.IsUpdateAvailable();
            }
            finally
            {
                AfterMethod(state);
            }
        }
        private static MethodInfo _SetDeferredInstallation34230492;
        public void SetDeferredInstallation(bool value)
        {
            if (_SetDeferredInstallation34230492 == null)
            {
                // The parameter type list must match the interface signature exactly, here a
                // single bool.
                _SetDeferredInstallation34230492 = GetMethodInfo(typeof(IUpdate), "SetDeferredInstallation", typeof(bool));
            }

            var state = BeforeMethod(_SetDeferredInstallation34230492);
            try
            {
                // A null callee throws NullReferenceException here; finally still disposes the
                // request context.
                CalleeContract.SetDeferredInstallation(value);
            }
            finally
            {
                AfterMethod(state);
            }
        }

		#region IContract methods

		private static MethodInfo _OnUserAction41026233;
        public void OnUserAction(ActionInfo actionInfo)
		{
            if (_OnUserAction41026233 == null)
            {
                // Searched on IUpdate first, then on its inherited interfaces, where the member is
                // found if it is declared there.
                _OnUserAction41026233 = GetMethodInfo(typeof(IUpdate), "OnUserAction", typeof(ActionInfo));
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
                // Static fields belong to UpdateProxy alone, so this cache is separate from the
                // same-named field in the other proxies.
                _GetPluginState44508523 = GetMethodInfo(typeof(IUpdate), "GetPluginState");
            }

            var state = BeforeMethod(_GetPluginState44508523);
            try
            {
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
