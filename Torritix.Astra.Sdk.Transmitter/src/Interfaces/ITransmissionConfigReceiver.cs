using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    /// <summary>
    /// Represent a configuration for SDK to download.
    /// </summary>
    public interface ITransmissionConfigReceiver
    {
        /// <summary>
        /// load the Base Serialization configuration.
        /// </summary>
        /// <returns></returns>
        Task<SerializationConfigInfoResult> LoadSerializationConfigAsync(
                        ClientConfiguration clientConfiguration, 
                        string token, 
                        ApplicationProfile appProfile,
                        EventProfile eventProfile,
                        CancellationToken cancellationToken,
                        ProxySettings? clientProxy = null);
       
        /// <summary>
        /// Load orchestration configuration.
        /// </summary>
        /// <returns></returns>
        Task<OrchestrationConfigInfoResult> LoadOrchestrationConfigAsync(
                        ClientConfiguration clientConfiguration, 
                        string token, 
                        ApplicationProfile appProfile,
                        EventProfile eventProfile,
                        CancellationToken cancellationToken,
                        ProxySettings? clientProxy = null);
       
        /// <summary>
        /// Load endpoint configuration.
        /// </summary>
        /// <returns></returns>
        Task<EndpointConfigInfoResult> LoadEndpointConfigAsync(
                        ClientConfiguration clientConfiguration, 
                        string token, 
                        ApplicationProfile appProfile,
                        EventProfile eventProfile,
                        CancellationToken cancellationToken,
                        ProxySettings? clientProxy = null);
        
    }
}
