/*
 * Implements Network.INetwork with sixteen methods, each forwarding to CalleeContract and wrapping
 * the call between BeforeMethod and AfterMethod from the Proxy base. Each method fills its own
 * static MethodInfo field on first use through GetMethodInfo, keyed by the interface type, member
 * name and parameter types. It then reuses that MethodInfo on every later call from any instance.
 * BeforeMethod receives only that MethodInfo and returns an object, which the same method hands to
 * AfterMethod inside finally, so the after step runs whether the callee returns or throws.
 * Arguments and results, including List and IReadOnlyList references, pass through without copying
 * or checks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class NetworkProxy : Proxy<Network.INetwork>, Network.INetwork
    {
        #pragma warning disable CS0649
        /// <summary>
        /// There is one field per forwarded method, sixteen in all. Each is null until that
        /// method's first call, after which all instances of this class share the cached value.
        /// </summary>
        private static MethodInfo _GetNetworkSSIDWithinRangeList30865786;
        private static MethodInfo _GetNetworkSSIDOutOfRangeList14566108;
        private static MethodInfo _SetNetworkSSIDPreferredList7222968;
        private static MethodInfo _GetNetworkSSIDPreferredList44686651;
        private static MethodInfo _GetNetworkTrafficPriority21385622;
        private static MethodInfo _SetNetworkTrafficPriority62845638;
        private static MethodInfo _GetNetworkWiFiDiags15722061;
        private static MethodInfo _GetAPSwitchGainInfo10001654;
        private static MethodInfo _GetConnectedNetworkSSID23103892;
        private static MethodInfo _IsDBSCapable14465474;
        private static MethodInfo _GetConnectedNetworks65372324;
        private static MethodInfo _GetNetworkContextHistory6808483;
        private static MethodInfo _ClearNetworkContextHistory65468724;
        private static MethodInfo _RemoveNetworkContext53864849;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        #pragma warning restore CS0649
 
        /// <summary>
        /// The base receives the caller's contract type, the callee and the activation callback
        /// unchanged, and this class keeps nothing per instance beyond them.
        /// </summary>
        public NetworkProxy(Type callerContractType, Network.INetwork calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public List<string> GetNetworkSSIDWithinRangeList()
        {
            if (_GetNetworkSSIDWithinRangeList30865786 == null)
            {
                // Type.EmptyTypes marks the parameterless member. The name is a plain string, so
                // renaming the interface member does not update it, and the lookup would then
                // search for the old name.
                _GetNetworkSSIDWithinRangeList30865786 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkSSIDWithinRangeList", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetNetworkSSIDWithinRangeList30865786);
            try
            {
                // Returns the callee's List reference itself, not a copy. The value is evaluated
                // before finally runs AfterMethod.
                return CalleeContract.GetNetworkSSIDWithinRangeList();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public List<string> GetNetworkSSIDOutOfRangeList()
        {
            if (_GetNetworkSSIDOutOfRangeList14566108 == null)
            {
                _GetNetworkSSIDOutOfRangeList14566108 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkSSIDOutOfRangeList", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetNetworkSSIDOutOfRangeList14566108);
            try
            {
                return CalleeContract.GetNetworkSSIDOutOfRangeList();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList)
        {
            if (_SetNetworkSSIDPreferredList7222968 == null)
            {
                // The type array lists List<string> to describe SetNetworkSSIDPreferredList's
                // single parameter. If that parameter's type changes in the interface, this array
                // has to be changed by hand as well.
                _SetNetworkSSIDPreferredList7222968 = GetMethodInfo(typeof(Network.INetwork), "SetNetworkSSIDPreferredList", new Type[] { typeof(List<string>) });
            }

            object request = BeforeMethod(_SetNetworkSSIDPreferredList7222968);
            try
            {
                // preferredSSIDList goes to the callee as the same List instance, whether null or
                // empty, since the proxy adds no validation of its own. The callee's bool result
                // is returned unchanged.
                return CalleeContract.SetNetworkSSIDPreferredList(preferredSSIDList);
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public List<string> GetNetworkSSIDPreferredList()
        {
            if (_GetNetworkSSIDPreferredList44686651 == null)
            {
                _GetNetworkSSIDPreferredList44686651 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkSSIDPreferredList", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetNetworkSSIDPreferredList44686651);
            try
            {
                // Both list getters return whatever instance the callee hands back, so a caller
                // that changes the list changes that same instance.
                return CalleeContract.GetNetworkSSIDPreferredList();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public List<TrafficType> GetNetworkTrafficPriority()
        {
            if (_GetNetworkTrafficPriority21385622 == null)
            {
                // As with the other parameterless lookups, this runs only while the static field
                // is still null.
                _GetNetworkTrafficPriority21385622 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkTrafficPriority", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetNetworkTrafficPriority21385622);
            try
            {
                // The ordered TrafficType list is returned exactly as the callee produced it; the
                // proxy does not reorder it.
                return CalleeContract.GetNetworkTrafficPriority();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public void SetNetworkTrafficPriority(List<TrafficType> trafficTypeOrderedList)
        {
            if (_SetNetworkTrafficPriority62845638 == null)
            {
                // typeof(List<TrafficType>) is the only parameter type, matching
                // SetNetworkTrafficPriority's signature for the lookup.
                _SetNetworkTrafficPriority62845638 = GetMethodInfo(typeof(Network.INetwork), "SetNetworkTrafficPriority", new Type[] { typeof(List<TrafficType>) });
            }

            object request = BeforeMethod(_SetNetworkTrafficPriority62845638);
            try
            {
                // This is a void call: nothing is returned, but AfterMethod still runs in finally
                // once the callee finishes or throws. The ordered list is passed as the same
                // instance the caller supplied.
                CalleeContract.SetNetworkTrafficPriority(trafficTypeOrderedList);
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public string GetNetworkWiFiDiags()
        {
            if (_GetNetworkWiFiDiags15722061 == null)
            {
                _GetNetworkWiFiDiags15722061 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkWiFiDiags", Type.EmptyTypes);
            }

            // BeforeMethod is called outside the try, so an exception from it skips both the
            // callee and AfterMethod.
            object request = BeforeMethod(_GetNetworkWiFiDiags15722061);
            try
            {
                // The diagnostics string is forwarded without inspection, null included.
                return CalleeContract.GetNetworkWiFiDiags();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public APSwitchGainInfo GetAPSwitchGainInfo()
        {
            if (_GetAPSwitchGainInfo10001654 == null)
            {
                _GetAPSwitchGainInfo10001654 = GetMethodInfo(typeof(Network.INetwork), "GetAPSwitchGainInfo", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetAPSwitchGainInfo10001654);
            try
            {
                // The APSwitchGainInfo value comes back from the callee unchanged.
                return CalleeContract.GetAPSwitchGainInfo();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public List<string> GetConnectedNetworkSSID()
        {
            if (_GetConnectedNetworkSSID23103892 == null)
            {
                _GetConnectedNetworkSSID23103892 = GetMethodInfo(typeof(Network.INetwork), "GetConnectedNetworkSSID", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetConnectedNetworkSSID23103892);
            try
            {
                // The List<string> result passes through as the callee's own reference.
                return CalleeContract.GetConnectedNetworkSSID();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool IsDBSCapable()
        {
            if (_IsDBSCapable14465474 == null)
            {
                _IsDBSCapable14465474 = GetMethodInfo(typeof(Network.INetwork), "IsDBSCapable", Type.EmptyTypes);
            }

            object request = BeforeMethod(_IsDBSCapable14465474);
            try
            {
                // The bool answer is returned exactly as the callee gives it.
                return CalleeContract.IsDBSCapable();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public IReadOnlyList<NetworkContext> GetConnectedNetworks()
        {
            if (_GetConnectedNetworks65372324 == null)
            {
                _GetConnectedNetworks65372324 = GetMethodInfo(typeof(Network.INetwork), "GetConnectedNetworks", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetConnectedNetworks65372324);
            try
            {
                // The IReadOnlyList returned by the callee is handed back as is; the proxy neither
                // wraps it nor copies it.
                return CalleeContract.GetConnectedNetworks();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public IReadOnlyList<NetworkContext> GetNetworkContextHistory()
        {
            if (_GetNetworkContextHistory6808483 == null)
            {
                _GetNetworkContextHistory6808483 = GetMethodInfo(typeof(Network.INetwork), "GetNetworkContextHistory", Type.EmptyTypes);
            }

            object request = BeforeMethod(_GetNetworkContextHistory6808483);
            try
            {
                // This is the same pass-through as GetConnectedNetworks, applied to the history
                // list.
                return CalleeContract.GetNetworkContextHistory();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public void ClearNetworkContextHistory()
        {
            if (_ClearNetworkContextHistory65468724 == null)
            {
                _ClearNetworkContextHistory65468724 = GetMethodInfo(typeof(Network.INetwork), "ClearNetworkContextHistory", Type.EmptyTypes);
            }

            object request = BeforeMethod(_ClearNetworkContextHistory65468724);
            try
            {
                // Void forwarding: any clearing is done entirely by the callee, and this proxy
                // only brackets it with BeforeMethod and AfterMethod.
                CalleeContract.ClearNetworkContextHistory();
            }
            finally
            {
                AfterMethod(request);
            }
        }

        public bool RemoveNetworkContext(string NetworkID)
        {
            if (_RemoveNetworkContext53864849 == null)
            {
                // typeof(string) selects the member with one string parameter.
                _RemoveNetworkContext53864849 = GetMethodInfo(typeof(Network.INetwork), "RemoveNetworkContext", new Type[] { typeof(string) });
            }

            object request = BeforeMethod(_RemoveNetworkContext53864849);
            try
            {
                // NetworkID reaches the callee as given, including null or empty strings, and its
                // bool result is returned unchanged.
                return CalleeContract.RemoveNetworkContext(NetworkID);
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
                // This lookup runs against Network.INetwork, so this cache is separate from the
                // OnUserAction fields kept by the other proxy classes.
                _OnUserAction27090548 = GetMethodInfo(typeof(Network.INetwork), "OnUserAction", new Type[] { typeof(ActionInfo) });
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
                _GetPluginState48239842 = GetMethodInfo(typeof(Network.INetwork), "GetPluginState", Type.EmptyTypes);
            }

            // The request object lives only in this local, pairing this call's BeforeMethod with
            // its AfterMethod.
            object request = BeforeMethod(_GetPluginState48239842);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                // If AfterMethod throws here, that exception replaces the GetPluginState result or
                // any exception the callee raised.
                AfterMethod(request);
            }
        }
    }
}
