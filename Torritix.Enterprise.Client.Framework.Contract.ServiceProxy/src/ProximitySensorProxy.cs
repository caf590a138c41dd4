/*
 * Wraps an IProximitySensor callee so that each of its members, plus OnUserAction and
 * GetPluginState, runs between the BeforeMethod and AfterMethod hooks of the Proxy base. Each
 * method resolves its interface MethodInfo on first use and keeps it in a static field. It then
 * obtains a token from BeforeMethod, forwards the arguments to CalleeContract inside a try, and
 * releases the token with AfterMethod in a finally. Results are returned exactly as the callee
 * produced them, including the Task from StopODSnooze.
 */
using System;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Implements IProximitySensor and IContract, so callers using either interface pass through
    /// the same bracketing.
    /// </summary>
    internal sealed class ProximitySensorProxy : Proxy<IProximitySensor>, IProximitySensor, IContract
    {
        /// <summary>
        /// These lookups are cached once per member and shared by every instance because the fields
        /// are static. Each stays null until its method is first called on any instance.
        /// </summary>
        private static MethodInfo _SetOnboardingCompletionStatus21212036;
        private static MethodInfo _GetSensorType53490209;
        private static MethodInfo _GetPlatform36217840;
        private static MethodInfo _GetService43451716;
        private static MethodInfo _GetSensorCategory25434425;
        private static MethodInfo _IsDPeMInstalled31222896;
        private static MethodInfo _GetDPeMPath25305558;
        private static MethodInfo _IsODSnoozeEnabled33010012;
        private static MethodInfo _StopODSnooze280767;
        private static MethodInfo _StartODSnooze28507713;
        private static MethodInfo _GetSystemInfo10126701;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// Hands all three arguments to the Proxy base unchanged. CalleeContract and the hook
        /// methods used below come from there.
        /// </summary>
        public ProximitySensorProxy(Type callerContractType, IProximitySensor calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void SetOnboardingCompletionStatus(bool value)
        {
            if (_SetOnboardingCompletionStatus21212036 == null)
            {
                // The single bool parameter must match the interface signature exactly for the
                // lookup to find this member.
                _SetOnboardingCompletionStatus21212036 = GetMethodInfo(typeof(IProximitySensor), "SetOnboardingCompletionStatus", new Type[] { typeof(bool) });
            }
            // BeforeMethod is called before entering the try. If it throws, no token exists and
            // AfterMethod is skipped for this call.
            var token = BeforeMethod(_SetOnboardingCompletionStatus21212036);
            try
            {
                CalleeContract.SetOnboardingCompletionStatus(value);
            }
            finally
            {
                // The finally guarantees one AfterMethod for each token that was obtained, whether
                // the callee returns or throws.
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.SensorType GetSensorType()
        {
            if (_GetSensorType53490209 == null)
            {
                // Type.EmptyTypes makes the lookup target the parameterless overload. The same
                // applies to each lookup below that passes it.
                _GetSensorType53490209 = GetMethodInfo(typeof(IProximitySensor), "GetSensorType", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetSensorType53490209);
            try
            {
                return CalleeContract.GetSensorType();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.PlatformType GetPlatform()
        {
            if (_GetPlatform36217840 == null)
            {
                _GetPlatform36217840 = GetMethodInfo(typeof(IProximitySensor), "GetPlatform", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetPlatform36217840);
            try
            {
                return CalleeContract.GetPlatform();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.ServiceType GetService()
        {
            if (_GetService43451716 == null)
            {
                _GetService43451716 = GetMethodInfo(typeof(IProximitySensor), "GetService", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetService43451716);
            try
            {
                return CalleeContract.GetService();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.SensorCategory GetSensorCategory()
        {
            if (_GetSensorCategory25434425 == null)
            {
                _GetSensorCategory25434425 = GetMethodInfo(typeof(IProximitySensor), "GetSensorCategory", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetSensorCategory25434425);
            try
            {
                return CalleeContract.GetSensorCategory();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool IsDPeMInstalled()
        {
            if (_IsDPeMInstalled31222896 == null)
            {
                _IsDPeMInstalled31222896 = GetMethodInfo(typeof(IProximitySensor), "IsDPeMInstalled", Type.EmptyTypes);
            }
            var token = BeforeMethod(_IsDPeMInstalled31222896);
            try
            {
                // The bool is passed back unchanged. The proxy does not cache it, so every call
                // reaches the callee.
                return CalleeContract.IsDPeMInstalled();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public string GetDPeMPath()
        {
            if (_GetDPeMPath25305558 == null)
            {
                _GetDPeMPath25305558 = GetMethodInfo(typeof(IProximitySensor), "GetDPeMPath", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetDPeMPath25305558);
            try
            {
                // The path string goes back as the callee returned it. The proxy applies no null
                // or empty check.
                return CalleeContract.GetDPeMPath();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool IsODSnoozeEnabled()
        {
            if (_IsODSnoozeEnabled33010012 == null)
            {
                _IsODSnoozeEnabled33010012 = GetMethodInfo(typeof(IProximitySensor), "IsODSnoozeEnabled", Type.EmptyTypes);
            }
            var token = BeforeMethod(_IsODSnoozeEnabled33010012);
            try
            {
                return CalleeContract.IsODSnoozeEnabled();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Returns the callee's Task as is. AfterMethod runs as soon as the callee hands back the
        /// Task, which may be before the work it represents has finished. A fault raised later in
        /// that work surfaces only through the Task, not through this finally.
        /// </summary>
        public System.Threading.Tasks.Task StopODSnooze()
        {
            if (_StopODSnooze280767 == null)
            {
                _StopODSnooze280767 = GetMethodInfo(typeof(IProximitySensor), "StopODSnooze", Type.EmptyTypes);
            }
            var token = BeforeMethod(_StopODSnooze280767);
            try
            {
                return CalleeContract.StopODSnooze();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Unlike StopODSnooze, this returns a plain bool, so the hooks bracket the callee's call
        /// until that bool is returned.
        /// </summary>
        public bool StartODSnooze()
        {
            if (_StartODSnooze28507713 == null)
            {
                _StartODSnooze28507713 = GetMethodInfo(typeof(IProximitySensor), "StartODSnooze", Type.EmptyTypes);
            }
            var token = BeforeMethod(_StartODSnooze28507713);
            try
            {
                return CalleeContract.StartODSnooze();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.SystemInfo GetSystemInfo()
        {
            if (_GetSystemInfo10126701 == null)
            {
                _GetSystemInfo10126701 = GetMethodInfo(typeof(IProximitySensor), "GetSystemInfo", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetSystemInfo10126701);
            try
            {
                // The SystemInfo is returned as the callee gave it. The proxy takes no copy of it.
                return CalleeContract.GetSystemInfo();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Invokes the member through an IContract cast while the lookup uses IProximitySensor. A
        /// callee that lacks IContract makes the cast throw inside the try, so AfterMethod still
        /// runs.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(IProximitySensor), "OnUserAction", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var token = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Follows the same cast-and-forward pattern as OnUserAction and returns the
        /// PluginStateInfo unchanged.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(IProximitySensor), "GetPluginState", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetPluginState48239842);
            try
            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // This releases the token on every path, including a failed cast.
                AfterMethod(token);
            }
        }
    }
}
