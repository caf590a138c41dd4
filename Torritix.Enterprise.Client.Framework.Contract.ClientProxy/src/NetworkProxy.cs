/*
 * Implements INetwork by forwarding every member through the inherited Execute under a string
 * name, passing arguments unchanged and typing results through the generic argument. Getters
 * return whatever List, IReadOnlyList or string Execute produces, without copying or filtering
 * here. Setters pass the caller's own list object as the argument. The global:: qualifier on
 * TrafficType spells out the full namespace so the name resolves to the Network contract type.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class NetworkProxy : Proxy<INetwork>, INetwork, IContract
    {
        public NetworkProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }


        public List<string> GetNetworkSSIDWithinRangeList()
        {
            return Execute<List<string>>("GetNetworkSSIDWithinRangeList");
        }

        public List<string> GetNetworkSSIDOutOfRangeList()
        {
            return Execute<List<string>>("GetNetworkSSIDOutOfRangeList");
        }

        public bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList)
        {
            // preferredSSIDList goes over as the single argument, in the order the caller built
            // it, and the bool Execute yields is returned unchanged.
            return Execute<bool>("SetNetworkSSIDPreferredList", preferredSSIDList);
        }

        public List<string> GetNetworkSSIDPreferredList()
        {
            return Execute<List<string>>("GetNetworkSSIDPreferredList");
        }
        public List<global::Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> GetNetworkTrafficPriority()
        {
            return Execute<List<global::Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType>>("GetNetworkTrafficPriority");
        }

        public void SetNetworkTrafficPriority(List<global::Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> trafficTypeOrderedList)
        {
            // The list is forwarded without sorting or checking, so its order reaches Execute
            // exactly as the caller built it.
            Execute("SetNetworkTrafficPriority", trafficTypeOrderedList);
        }

        public string GetNetworkWiFiDiags()
        {
            return Execute<string>("GetNetworkWiFiDiags");
        }

        public APSwitchGainInfo GetAPSwitchGainInfo()
        {
            return Execute<APSwitchGainInfo>("GetAPSwitchGainInfo");
        }

        public List<string> GetConnectedNetworkSSID()
        {
            return Execute<List<string>>("GetConnectedNetworkSSID");
        }

        public bool IsDBSCapable()
        {
            return Execute<bool>("IsDBSCapable");
        }

        public IReadOnlyList<NetworkContext> GetConnectedNetworks()
        {
            return Execute<IReadOnlyList<NetworkContext>>("GetConnectedNetworks");
        }

        public IReadOnlyList<NetworkContext> GetNetworkContextHistory()
        {
            return Execute<IReadOnlyList<NetworkContext>>("GetNetworkContextHistory");
        }

        public void ClearNetworkContextHistory()
        {
            Execute("ClearNetworkContextHistory");
        }

        public bool RemoveNetworkContext(string NetworkID)
        {
            // The parameter named NetworkID is passed as the only argument; a null or unknown ID
            // is not checked here.
            return Execute<bool>("RemoveNetworkContext", NetworkID);
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute("OnUserAction", actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>("GetPluginState");
        }
    }
}
