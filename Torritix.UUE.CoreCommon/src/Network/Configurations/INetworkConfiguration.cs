/*
 * Declares stored network settings on top of the shared configuration: two internet connection
 * flags and four Smart Connect toggle defaults, each read and written as a bool.
 */
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.Network.Configurations;

public interface INetworkConfiguration : IConfiguration
{
    // Internet Connection
    bool SetToggleDefaultValues { get; set; }
    bool SetNetworkListDefaultValues { get; set; }

    /// --------------------
    // Smart Connect
    /// --------------------
    bool SimultaneousDatatransferToggleDefaultValue { get; set; }
    bool ConferenceBandWidthToggleDefaultValue { get; set; }
    bool AutoNetworkSwitchToggleDefaultValue { get; set; }

    bool OptimizenetworkTrafficToggleDefaultValue { get; set; }
}
