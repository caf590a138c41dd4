using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>The outcome of one message or file upload and what the caller does next.</summary>
    public class UploadResult
    {
        public Guid EUID { get; set; }

        public bool Success { get; set; }

        public string? UploadType { get; set; }

        public TransmissionActionResult TransmissionAction { get; set; }

        public TransmissionErrorType TransmissionErrorType { get; set; }

        public bool RefreshPolicy { get; set; }

        public Exception? Exception { get; set; }
    }

    /// <summary>Where an upload failed.</summary>
    public enum TransmissionErrorType
    {
        None,
        PreConditionFailed,
        ServerErr,
        ProxyErr,
    }
}
