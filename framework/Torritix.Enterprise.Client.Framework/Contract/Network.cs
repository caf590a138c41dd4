using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Network
{
    public interface INetwork : IContract
    {
        List<string> GetNetworkSSIDWithinRangeList();
        List<string> GetNetworkSSIDOutOfRangeList();
        bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList);
        List<string> GetNetworkSSIDPreferredList();
        List<TrafficType> GetNetworkTrafficPriority();
        void SetNetworkTrafficPriority(List<TrafficType> trafficTypeOrderedList);
        string GetNetworkWiFiDiags();
        APSwitchGainInfo GetAPSwitchGainInfo();
        List<string> GetConnectedNetworkSSID();
        bool IsDBSCapable();
        IReadOnlyList<NetworkContext> GetConnectedNetworks();
        IReadOnlyList<NetworkContext> GetNetworkContextHistory();
        void ClearNetworkContextHistory();
        bool RemoveNetworkContext(string NetworkID);
    }

    public class APSwitchGainInfo
    {
    }

    public class NetworkContext
    {
    }

    /// <summary>A kind of network traffic; the priority list orders them (087 parses the names back).</summary>
    public enum TrafficType
    {
    }
}
