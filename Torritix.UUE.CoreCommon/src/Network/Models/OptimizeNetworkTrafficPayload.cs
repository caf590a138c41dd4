/*
 * Carries one toggle state as a public field rather than as a property.
 */
namespace Torritix.UUE.CoreCommon.Network.Models;

public class OptimizeNetworkTrafficPayload
{
    public bool OptimizeNetworkTrafficToggleOn;
}
