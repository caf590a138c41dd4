/*
 * Declares network access split by mode: SSID lists for Wi-fi roaming in ICM mode, and traffic
 * priority plus connected SSIDs for multi data transfer in ICPS mode.
 */
using Torritix.UUE.CoreCommon.Network.Models;

namespace Torritix.UUE.CoreCommon.Network.Interfaces;

public interface INetworkRepository
{
    /// <summary>
    /// NetworkMode is a flags enum, so ICM and ICPS can both be set, or it can be None.
    /// </summary>
    NetworkMode NetworkMode { get; }

    /// -----------------------------
    // Methods for Wi-fi Roaming (ICM mode).
    ///-----------------------------
    List<string> GetNetworkSSIDWithinRangeList();
    List<string> GetNetworkSSIDOutOfRangeList();
    bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList);
    List<string> GetNetworkSSIDPreferredList();

    /// -----------------------------
    // Methods for Multi data transfer (ICPS mode).
    ///-----------------------------
    List<string> GetNetworkTrafficPriority();
    bool SetNetworkTrafficPriority(List<string> trafficTypeOrderedList);
    List<string> GetNetworkConnectedSSID();
}
