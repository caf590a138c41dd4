using Torritix.Astra.Sdk.Transmitter.Common.DTO;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class SerializationConfigInfoResult
    {
        public bool IsSuccess { get; set; }

        public SerializationConfiguration? SerializationConfig { get; set; }
    }

    public class OrchestrationConfigInfoResult
    {
        public bool IsSuccess { get; set; }

        public OrchestrationConfiguration? OrchestrationConfig { get; set; }
    }

    public class EndpointConfigInfoResult
    {
        public bool IsSuccess { get; set; }

        public EndpointConfiguration? EndpointConfig { get; set; }
    }

    public enum ConfigType
    {
        OrchestrationConfig = 1,
        SerializationConfig = 2,
        EndpointConfig = 3,
    }

    /// <summary>What a transmission configuration request says about the device and the applications.</summary>
    public class TransmissionConfigRequestBody
    {
        public int ConfigType { get; set; }

        public string? ServiceTag { get; set; }

        public int GeoId { get; set; }

        public string? DeviceActiveID { get; set; }

        public string? SourceAppName { get; set; }

        public string? SourceAppVersion { get; set; }

        public string? ApplicationId { get; set; }

        public string? TransmitterAppName { get; set; }

        public string? TransmitterAppVersion { get; set; }

        public string? CollectorAppName { get; set; }

        public string? CollectorAppVersion { get; set; }
    }
}
