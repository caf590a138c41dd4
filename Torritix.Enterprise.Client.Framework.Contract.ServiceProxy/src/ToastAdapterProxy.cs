/*
 * Wraps an IToastAdapter callee so that each of its three calls is bracketed by the Proxy base
 * class. The method's MethodInfo is looked up once and cached in a static field. BeforeMethod
 * receives it and returns a token, the callee runs, and AfterMethod receives that token in a
 * finally block. The proxy adds no logic of its own: arguments and results pass through unchanged.
 */
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.ToastAdapter;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class ToastAdapterProxy : Proxy<IToastAdapter>, IToastAdapter
    {
        public ToastAdapterProxy(System.Type callerContractType, IToastAdapter calleeContract, System.Action<System.Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void Awake()
        {
            // The static cache belongs to this proxy class, so the lookup runs on the first call
            // from any instance and every later call reuses it.
            if (null == _Awake45306057) { _Awake45306057 = GetMethodInfo(typeof(IToastAdapter), "Awake"); }
            object token = BeforeMethod(_Awake45306057);
            try
            {
                CalleeContract.Awake();
            }
            finally
            {
                // This runs on normal return and on exception alike, so every token from
                // BeforeMethod is paired with one AfterMethod call.
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _Awake45306057;
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (null == _OnUserAction27090548) { _OnUserAction27090548 = GetMethodInfo(typeof(IToastAdapter), "OnUserAction", typeof(ActionInfo)); }
            object token = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _OnUserAction27090548;
        
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (null == _GetPluginState48239842) { _GetPluginState48239842 = GetMethodInfo(typeof(IToastAdapter), "GetPluginState"); }
            object token = BeforeMethod(_GetPluginState48239842);
            try
            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(token);
            }
        }
        static System.Reflection.MethodInfo _GetPluginState48239842;
    }
}
