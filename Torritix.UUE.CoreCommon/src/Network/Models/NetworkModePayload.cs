/*
 * Wraps one NetworkMode value in a mutable object that is set through the constructor or the
 * property.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Network.Models;

[ExcludeFromCodeCoverage]
public class NetworkModePayload
{
    public NetworkMode NetworkMode { get; set; }

    public NetworkModePayload(NetworkMode networkMode)
    {
        this.NetworkMode = networkMode;
    }
}
