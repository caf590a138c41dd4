/*
 * A plain data holder that pairs a name and a traffic type string with an integer index.
 */
namespace Torritix.UUE.CoreCommon.Network.Models;

public class NetworkTrafficModel
{
    public string Name { get; set; }

    public int Index { get; set; }

    public string TrafficType { get; set; }
}
