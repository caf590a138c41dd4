using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class AppPerformanceProxy : Proxy<IAppPerformance>, IAppPerformance, IContract
    {
        private static MethodInfo _RestoreToDefault;
        private static MethodInfo _OnUserAction;
        private static MethodInfo _GetPluginState;

        public AppPerformanceProxy(Type callerContractType, IAppPerformance calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool RestoreToDefault()
        {
            _RestoreToDefault ??= GetMethodInfo(typeof(IAppPerformance), "RestoreToDefault", new Type[] { });
            object routingInfo = BeforeMethod(_RestoreToDefault);
            try
            {
                return CalleeContract.RestoreToDefault();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            _OnUserAction ??= GetMethodInfo(typeof(IAppPerformance), "OnUserAction", new Type[] { typeof(ActionInfo) });
            object routingInfo = BeforeMethod(_OnUserAction);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        public PluginStateInfo GetPluginState()
        {
            _GetPluginState ??= GetMethodInfo(typeof(IAppPerformance), "GetPluginState", new Type[] { });
            object routingInfo = BeforeMethod(_GetPluginState);
            try
            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }
    }
}
