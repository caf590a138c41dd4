/*
 * Collects setting key strings as compile-time constants so that every caller uses the same
 * spelling for each key. Most keys follow an interface-name, dot, setting-name pattern, but the
 * new-feature indicator key has no such prefix.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Network;

[ExcludeFromCodeCoverage]
public class NetworkSettingsConstants
{

    public const string NetworkState = "INetwork.State";
    public const string NetworkSimultaneousDataTransfer = "INetwork.SimultaneousDataTransfer";
    public const string NetworkAutoSwitch = "INetwork.AutoSwitch";
    public const string NetworkOptimizeTraffic = "INetwork.OptimizeTraffic";
    public const string NetworkConferenceBandwidthPerformance = "INetwork.ConferenceBandwidthPerformance";
    public const string NetworkDisplayNewFeatureIndicator = "DisplayNewFeatureIndicator";
    public const string NetworkICMMode = "INetwork.ICMMode";
}
