/*
 * Defines constants for the net.rpc channel: its URI scheme and a maximum buffer size of 0x10000
 * bytes (64 KiB).
 */
namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

using System;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Unmanaged;

#region RPC module internals
public sealed class Rpc
{
    public const string URI_SCHEME = "net.rpc";
    public const Int32 MAX_BUFFER_SIZE = 0x10000;
}
#endregion
