using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Transmission;

/// <summary>
/// Represents the event payload for transmission status updates used to notify
/// observers about the current transmission state.
/// </summary>
public class TransmissionStatusChangedEventArgs(TransmissionId id, Transmitter transmitter, TransmissionState state, string statusMessage)
    : Common.PluginInterfaces.Transmission.TransmissionStatus(id, transmitter, state, statusMessage)
{
}
