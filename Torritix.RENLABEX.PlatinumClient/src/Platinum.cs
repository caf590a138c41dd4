/*
 * Turns telemetry calls into serialized PlatinumEvent messages and hands them to a transmission
 * manager, or passes a log file to a client request handler for upload. Each LogEventAsync
 * overload, OneTimePingAsync and HeartbeatAsync builds one event and routes it through
 * TransmitPlatinumAsync. That method checks the tag, wraps the serialized bytes in a single-item
 * PayloadUnit, picks a TransmissionConfiguration and calls TransmitInternalAsync.
 * UploadTextLogFileAsync skips the event path and goes straight to the request handler. The
 * instance holds no mutable state, and its three collaborators are set once in the constructor.
 */
using Torritix.Client.Framework.Common;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Transmission;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.TransmissionDatatypes;
using Google.Protobuf;
using IClientRequestHandler = Torritix.TechHub.Transmission.IClientRequestHandler;

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler;

/// <summary>
/// The constructor is internal, so code outside this assembly cannot create instances directly.
/// </summary>
public class Platinum : IPlatinum, IFrameworkPlugin
{
    private readonly ITransmissionManager _transmissionManager;
    private readonly IClientRequestHandler _clientRequestHandler;
    private readonly IDtpLog _logger;
    /// <summary>
    /// Compared with the caller's ClientAppId whenever a transmission configuration is built. A
    /// match changes the first configuration argument.
    /// </summary>
    private readonly ClientAppId _sampleAppId = new("{37c52535-10f2-4365-b610-cdc6dcacbaa9}");

    internal Platinum(
        ITransmissionManager transmissionManager,
        IClientRequestHandler clientRequestHandler,
        IDtpLog logger)
    {
        _transmissionManager = transmissionManager;
        _clientRequestHandler = clientRequestHandler;
        _logger = logger;
    }

    /// <summary>
    /// Tag-only event: EV is set to null, and only the tag is checked later.
    /// </summary>
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent()
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Event,
            ET = eventTag,
            EV = null
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The bool is stored as its ToString text, "True" or "False".
    /// </summary>
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, bool eventState, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Event,
            ET = eventTag,
            EV = eventState.ToString()
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The double is stored as the text returned by its ToString.
    /// </summary>
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, double eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Event,
            ET = eventTag,
            EV = eventValue.ToString()
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A null value passes through unchanged, because only the tag is validated downstream.
    /// </summary>
    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, string? eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Event,
            ET = eventTag,
            EV = eventValue
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    public async Task<TransmissionId> LogEventAsync(PlatinumConfiguration platinumConfiguration, string eventTag, IEnumerable<KeyValuePair<string, string?>> eventValue, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        // Rejects a null or empty sequence, or any pair whose key is null or empty, before an
        // event is built. Values themselves may be null according to the parameter type.
        if (eventValue is null || !eventValue.Any() || eventValue.Any(x => string.IsNullOrEmpty(x.Key)))
        {
            throw new ArgumentException("Event value cannot be empty", nameof(eventValue));
        }

        var evc = new PlatinumEvent()
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Eventcollection,
            ET = eventTag,
        };

        foreach (var keyValuePair in eventValue)
        {
            // The indexer assigns rather than adds, so with a duplicate key the later pair wins.
            // For example, ("a","1") then ("a","2") leaves a mapped to "2".
            evc.EVC[keyValuePair.Key] = keyValuePair.Value;
        }

        return await TransmitPlatinumAsync(platinumConfiguration, evc, dataClassificationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the type is set. No tag is needed, because TransmitPlatinumAsync exempts this type from
    /// the tag check.
    /// </summary>
    public async Task<TransmissionId> OneTimePingAsync(PlatinumConfiguration platinumConfiguration,  DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent()
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Onetimeping,
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Like the one-time ping, this carries only the type and is exempt from the tag check.
    /// </summary>
    public async Task<TransmissionId> HeartbeatAsync(PlatinumConfiguration platinumConfiguration,  DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        var platinumEvent = new PlatinumEvent()
        {
            ETT = PlatinumEvent.Types.PlatinumEventType.Heartbeat,
        };

        return await TransmitPlatinumAsync(platinumConfiguration, platinumEvent, dataClassificationId, ct).ConfigureAwait(false);
    }

    public async Task<TransmissionId> UploadTextLogFileAsync(
        PlatinumConfiguration platinumConfiguration,
        string logFilePath, IEnumerable<KeyValuePair<string, string>>? customMetadata,
        DataClassificationId dataClassificationId,
        CancellationToken ct = default)
    {
        // Cancellation is checked once before the upload. After that, the token is only forwarded.
        ct.ThrowIfCancellationRequested();

        // The first argument is 21001 when the caller's app id matches _sampleAppId, otherwise
        // 2100. The event path uses 21000 and 2000 instead.
        var configuration = new TransmissionConfiguration(
            _sampleAppId == platinumConfiguration.ClientInfo.ClientAppId ? 21001 : 2100,
            1,
            dataClassificationId,
            Priority.Normal,
            Array.Empty<byte>());

        // The handler's TransmissionId is returned as is, with null passed for the fifth argument.
        return await _clientRequestHandler.FileUploadAsync(logFilePath, platinumConfiguration.ClientInfo, configuration, customMetadata, null, ct).ConfigureAwait(false);
    }

    private async Task<TransmissionId> TransmitPlatinumAsync(PlatinumConfiguration platinumConfiguration, PlatinumEvent eventData, DataClassificationId dataClassificationId, CancellationToken ct = default)
    {
        // Cancellation is checked before validation, so a cancelled call throws even when the
        // event is invalid.
        ct.ThrowIfCancellationRequested();

        // A tag is required unless the type is a one-time ping or a heartbeat. An Event or
        // Eventcollection with a null or empty tag throws ArgumentException naming eventData.
        if(eventData.ETT is not (PlatinumEvent.Types.PlatinumEventType.Onetimeping
                                 or PlatinumEvent.Types.PlatinumEventType.Heartbeat)
                                 && string.IsNullOrEmpty(eventData.ET))
        {
            throw new ArgumentException("Event tag cannot be empty", nameof(eventData));
        }

        // The datatype id comes from the event's Metadata, and the single item carries the whole
        // serialized message.
        var payload = new PayloadUnit(eventData.Metadata.DatatypeId, new[]
        {
            new CollectionDatatypeItem

            {
                SerializedBlob = eventData.ToByteArray(),
                PluginId = platinumConfiguration.PluginId,
                PluginVersion = new Version(platinumConfiguration.PluginVersion),
                Timestamp = DateTimeOffset.UtcNow,
                ItemId = PlatinumEvent.ItemId,
                CollectionId = PlatinumEvent.CollectionId,
                Interval = TimeSpan.Zero
            }
        })
        {
            // The payload is marked as successful before it is sent.
            Status = new PayloadUnit.Success()
        };

        var configuration = new TransmissionConfiguration(
            _sampleAppId == platinumConfiguration.ClientInfo.ClientAppId ? 21000 : 2000,
            1,
            dataClassificationId,
            Priority.Normal,
            Array.Empty<byte>());

        // Wraps the one payload in an array and passes no custom payload metadata.
        return await TransmitInternalAsync(new[] { payload }, platinumConfiguration, configuration, null, ct).ConfigureAwait(false);
    }

    private async Task<TransmissionId> TransmitInternalAsync(IEnumerable<PayloadUnit> payloadUnits, PlatinumConfiguration platinumConfiguration, TransmissionConfiguration configuration, Dictionary<string, string>? customPayloadMetadata, CancellationToken ct)
    {
        // Bundles client info, configuration, payloads and metadata. The manager's TransmissionId
        // becomes the result of every event method.
        var transmissionData = new TransmissionData(platinumConfiguration.ClientInfo, configuration, payloadUnits, customPayloadMetadata);

        return await _transmissionManager.TransmitDataAsync(transmissionData, ct).ConfigureAwait(false);
    }
}
