using Google.Protobuf;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Pairs a BIOS-IQ reading (a preboot event or an EC MMIO scenario message) with its instance and the time it was read.
/// </summary>
public class BiosIqEx
{
    public string InstanceId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
    public IMessage Data { get; init; }
}
