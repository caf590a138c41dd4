/*
 * Forwards each IMonitor call, plus OnUserAction and GetPluginState, to a wrapped callee and
 * brackets every call with the before and after hooks of the Proxy base. Each method follows the
 * same steps. It resolves the MethodInfo of its interface member on first use and caches it in a
 * static field shared by all instances. It passes that MethodInfo to BeforeMethod and keeps the
 * token it gets back. It forwards the arguments to CalleeContract inside a try, and hands the
 * token to AfterMethod in a finally. Arguments and results pass through without being inspected or
 * changed, and exceptions from the callee reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Implements both the wrapped contract and IContract, so a caller holding either interface
    /// goes through the same hooks.
    /// </summary>
    internal sealed class MonitorProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor>, Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor, IContract
    {
        /// <summary>
        /// There is one cached MethodInfo per forwarded member. The fields are static, so the first
        /// call of a member from any instance resolves it and every later call from any instance
        /// reuses it. Each field stays null until its method is first called.
        /// </summary>
        private static MethodInfo _PushErrorData7912910;
        private static MethodInfo _GetErrorData64233789;
        private static MethodInfo _GetErrorDataKeys27825783;
        private static MethodInfo _RemoveErrorData61859112;
        private static MethodInfo _GetErrorDataAndFlushAll39934977;
        private static MethodInfo _PushAppOpenData60612991;
        private static MethodInfo _PushSettingData21059236;
        private static MethodInfo _RemoveSettingData27786171;
        private static MethodInfo _PushUiEventData56035095;
        private static MethodInfo _PushNotificationEventData56761812;
        private static MethodInfo _UpdateSetting33545875;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        /// <summary>
        /// All three arguments go unchanged to the Proxy base. This class keeps no instance state
        /// of its own: CalleeContract, GetMethodInfo, BeforeMethod and AfterMethod all come from
        /// the base.
        /// </summary>
        public MonitorProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }

        public bool PushErrorData(string pluginKey, Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData errorData)
        {
            // The lookup matches the member by name and by the exact parameter types (string, then
            // ErrorData). Renaming the interface method or changing its signature has to be
            // mirrored in this name and type array.
            if (_PushErrorData7912910 == null)
            {
                _PushErrorData7912910 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "PushErrorData", new Type[] { typeof(string), typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData) });
            }
            // The token is taken before the try. If BeforeMethod itself throws, the try is never
            // entered and AfterMethod is not called for this call.
            var token = BeforeMethod(_PushErrorData7912910);
            try
            {
                return CalleeContract.PushErrorData(pluginKey, errorData);
            }
            finally
            {
                // This runs on both the return path and the exception path, so each BeforeMethod
                // that succeeded is paired with exactly one AfterMethod.
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Returns the enumerable exactly as the callee produced it. If that sequence is lazily
        /// evaluated, its items are produced when the caller enumerates it, which happens after
        /// AfterMethod has already run.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData> GetErrorData(string pluginKey)
        {
            if (_GetErrorData64233789 == null)
            {
                _GetErrorData64233789 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "GetErrorData", new Type[] { typeof(string) });
            }
            var token = BeforeMethod(_GetErrorData64233789);
            try
            {
                return CalleeContract.GetErrorData(pluginKey);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public System.Collections.Generic.IEnumerable<string> GetErrorDataKeys()
        {
            if (_GetErrorDataKeys27825783 == null)
            {
                // Type.EmptyTypes makes the lookup target the overload that takes no parameters.
                _GetErrorDataKeys27825783 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "GetErrorDataKeys", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetErrorDataKeys27825783);
            try
            {
                return CalleeContract.GetErrorDataKeys();
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool RemoveErrorData(string pluginKey)
        {
            if (_RemoveErrorData61859112 == null)
            {
                _RemoveErrorData61859112 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "RemoveErrorData", new Type[] { typeof(string) });
            }
            var token = BeforeMethod(_RemoveErrorData61859112);
            try
            {
                // The bool from the callee is returned as is. The proxy attaches no meaning to
                // true or false.
                return CalleeContract.RemoveErrorData(pluginKey);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public System.Collections.Generic.IEnumerable<Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData> GetErrorDataAndFlushAll(string pluginKey, int mostRecent)
        {
            if (_GetErrorDataAndFlushAll39934977 == null)
            {
                // The type array lists string then int, in the same order as pluginKey and
                // mostRecent. Changing either parameter's type on the interface means updating
                // this array too.
                _GetErrorDataAndFlushAll39934977 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "GetErrorDataAndFlushAll", new Type[] { typeof(string), typeof(int) });
            }
            var token = BeforeMethod(_GetErrorDataAndFlushAll39934977);
            try
            {
                // As with GetErrorData, a lazily evaluated result is consumed only after both
                // hooks have finished.
                return CalleeContract.GetErrorDataAndFlushAll(pluginKey, mostRecent);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool PushAppOpenData(Torritix.Enterprise.Client.Framework.Contract.Monitor.AppOpenData appOpenData)
        {
            if (_PushAppOpenData60612991 == null)
            {
                _PushAppOpenData60612991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "PushAppOpenData", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.AppOpenData) });
            }
            var token = BeforeMethod(_PushAppOpenData60612991);
            try
            {
                return CalleeContract.PushAppOpenData(appOpenData);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool PushSettingData(Torritix.Enterprise.Client.Framework.Contract.Monitor.SettingData settingData, string parentName)
        {
            if (_PushSettingData21059236 == null)
            {
                // SettingData comes first and string second in the type array, which matches the
                // order of the arguments forwarded below.
                _PushSettingData21059236 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "PushSettingData", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.SettingData), typeof(string) });
            }
            var token = BeforeMethod(_PushSettingData21059236);
            try
            {
                return CalleeContract.PushSettingData(settingData, parentName);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool RemoveSettingData(string name)
        {
            if (_RemoveSettingData27786171 == null)
            {
                _RemoveSettingData27786171 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "RemoveSettingData", new Type[] { typeof(string) });
            }
            var token = BeforeMethod(_RemoveSettingData27786171);
            try
            {
                // The name is forwarded untouched. The proxy applies no null or empty check, so
                // the callee decides how such values are handled.
                return CalleeContract.RemoveSettingData(name);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool PushUiEventData(Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData uiEventData)
        {
            if (_PushUiEventData56035095 == null)
            {
                _PushUiEventData56035095 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "PushUiEventData", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData) });
            }
            var token = BeforeMethod(_PushUiEventData56035095);
            try
            {
                return CalleeContract.PushUiEventData(uiEventData);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        public bool PushNotificationEventData(Torritix.Enterprise.Client.Framework.Contract.Monitor.NotificationData notificationData)
        {
            if (_PushNotificationEventData56761812 == null)
            {
                _PushNotificationEventData56761812 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "PushNotificationEventData", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.NotificationData) });
            }
            var token = BeforeMethod(_PushNotificationEventData56761812);
            try
            {
                return CalleeContract.PushNotificationEventData(notificationData);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// This member returns nothing, so the only outcome the caller sees is the callee finishing
        /// or throwing. The hooks wrap it in the same way either way.
        /// </summary>
        public void UpdateSetting(Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName settingsName, object value, string clientName)
        {
            if (_UpdateSetting33545875 == null)
            {
                // The object parameter is matched as typeof(object), so the lookup does not depend
                // on the runtime type of the value that is passed.
                _UpdateSetting33545875 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "UpdateSetting", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName), typeof(object), typeof(string) });
            }
            var token = BeforeMethod(_UpdateSetting33545875);
            try
            {
                CalleeContract.UpdateSetting(settingsName, value, clientName);
            }
            finally
            {
                AfterMethod(token);
            }
        }

        /// <summary>
        /// Calls the member through an IContract cast while looking it up by name on IMonitor. If
        /// the callee does not implement IContract, the cast throws InvalidCastException inside the
        /// try, so AfterMethod still runs.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction27090548 == null)
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "OnUserAction", new Type[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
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
        /// Uses the same pattern as OnUserAction: the lookup is cached on IMonitor, the call goes
        /// through the IContract cast, and the result is returned unchanged.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState48239842 == null)
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "GetPluginState", Type.EmptyTypes);
            }
            var token = BeforeMethod(_GetPluginState48239842);
            try
            {
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // The hooks are released after the PluginStateInfo has been obtained, and also
                // when the cast or the call throws.
                AfterMethod(token);
            }
        }
    }
}
