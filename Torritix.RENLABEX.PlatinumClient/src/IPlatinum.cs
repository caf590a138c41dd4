using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler;

/// <summary>What the request handler hands each Platinum request to, once its dependencies resolve.</summary>
internal interface IPlatinum
{
    Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, string? eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, IEnumerable<KeyValuePair<string, string?>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration, DataClassificationId dataClassificationId, CancellationToken ct = default);

    Task<TransmissionId> UploadTextLogFileAsync(PlatinumConfiguration platinumConfiguration, string logFilePath, IEnumerable<KeyValuePair<string, string>>? customMetadata, DataClassificationId dataClassificationId, CancellationToken ct = default);
}
