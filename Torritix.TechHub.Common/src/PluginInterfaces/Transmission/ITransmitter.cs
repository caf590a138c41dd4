using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>An interface a class that implements ITransmitter will be called from the Trasmission Manager.</summary>
public interface ITransmitter
{
    /// <summary>Gets the supports that declares the network and data type support that the transmitter is implementing.</summary>
    Transmitter TransmitterSupport { get; }

    /// <summary>Performs any initialization of the transmitter.</summary>
    /// <param name="envelope">The metadata for the system executing.</param>
    /// <param name="networkSettings">The network configuration.</param>
    void Initialize(SystemEnvelope envelope, NetworkSettings networkSettings);

    /// <summary>Performs a single transmission on the transmitter.</summary>
    /// <param name="dataUnit">A collection of sample blocks for properly authenticated and configured clients..</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task with a TransmissionResult indicating the result of the transmission.</returns>
    Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, CancellationToken ct);
}
