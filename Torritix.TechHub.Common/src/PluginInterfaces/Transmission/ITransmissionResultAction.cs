namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>Response of  TransmitDataAsync call.</summary>
public interface ITransmissionResultAction
{
    /// <summary>Gets result returned by TransmitDataAsync call.</summary>
    TransmissionResult Result { get; }

    /// <summary>Gets the message returned by TransmitDataAsync call.</summary>
    string Message { get; }
}
