/*
 * Fetches three kinds of transmission configuration (serialization, orchestration and endpoint)
 * through an injected proxy. Each Load method builds the same request body from the client's
 * device profile, from the event profile's transmitter and collector names and versions, and from
 * a fixed source app name, SDK version and application id held in fields. Only ConfigType differs
 * between the three bodies. The method passes configuration, token, body and optional proxy
 * settings to the matching proxy method. A non-null reply is stored on a new result object with
 * IsSuccess set to true, while a null reply is logged as an error. The receiver keeps only
 * readonly fields, so the three loads can be called in any order.
 */
using Torritix.Astra.Sdk.Transmitter.Common;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;

namespace Torritix.Astra.Sdk.Transmitter.Helper;

public class TransmissionConfigReceiver : ITransmissionConfigReceiver
{
    /// <summary>
    /// Performs the actual requests; every Load method awaits the matching method on this proxy and
    /// keeps whatever it returns.
    /// </summary>
    private readonly ITransmissionConfigProxy _transmissionConfigProxy;
    private readonly BubbleException _bubbleException;
    /// <summary>
    /// Starts as null and is replaced in the constructor by ApplictionHelper.SDKAppVersion, which
    /// is read once per instance, so every request from this receiver reports the same SDK version.
    /// </summary>
    private readonly string _transmissionConfigSourceAppVersion = null;
    /// <summary>
    /// The source app name and application id are fixed values sent in every request body, so all
    /// three requests identify the same source whatever profiles the caller passes.
    /// </summary>
    private readonly string _transmissionConfigSourceAppName = "Astra Transmitter Config";
    private readonly string _transmissionConfigAppId = "00000000-0000-0000-0000-000000000000"; 

    public TransmissionConfigReceiver(ITransmissionConfigProxy transmissionConfigProxy)
    {
        _transmissionConfigProxy = transmissionConfigProxy;
        _bubbleException = new BubbleException();
        _transmissionConfigSourceAppVersion = ApplictionHelper.SDKAppVersion;
    }
    /// <summary>
    /// Builds a request of type SerializationConfig and asks the proxy for it. Device fields are
    /// read from configuration.DeviceProfile, which must be set, and its OsProfile, whose GeoId is -1 when absent. App fields
    /// come from eventProfile.
    /// </summary>
    public async Task<SerializationConfigInfoResult> LoadSerializationConfigAsync(
        ClientConfiguration configuration, 
        string token, 
        ApplicationProfile appProfile,
        EventProfile eventProfile,
        CancellationToken cancellationToken,
        ProxySettings? clientProxy = null)
    {
        // Created before the call so that a failed load still returns a result object with no
        // SerializationConfig and IsSuccess never set to true, rather than null.
        var transmissionConfigInfoResult = new SerializationConfigInfoResult();

        // Apart from ConfigType, this body matches the ones built by the orchestration and
        // endpoint loaders field for field.
        var body = new TransmissionConfigRequestBody()
        {
            ConfigType = (int)ConfigType.SerializationConfig,
            ServiceTag = configuration.DeviceProfile.ServiceTag,
            GeoId = configuration.DeviceProfile.OsProfile?.GeoId ?? -1,
            SourceAppName = _transmissionConfigSourceAppName,
            DeviceActiveID = configuration.DeviceProfile.DeviceActiveID,
            SourceAppVersion = _transmissionConfigSourceAppVersion,
            ApplicationId = _transmissionConfigAppId,
            TransmitterAppName = eventProfile.TransmitterAgent,
            TransmitterAppVersion = eventProfile.TransmitterVersion,
            CollectorAppName = eventProfile.CollectingAgent,
            CollectorAppVersion = eventProfile.CollectingVersion


        };
        // Only configuration, token, the built body and clientProxy reach the proxy, and a null
        // reply takes the error branch below.
        var serializationConfig = await _transmissionConfigProxy?.LoadSerializationConfigAsync(configuration, token, body, clientProxy);
        if (serializationConfig is not null)
        {
            transmissionConfigInfoResult.SerializationConfig = serializationConfig;
            transmissionConfigInfoResult.IsSuccess = true;
        }
        else
        {
            // Failure is reported only through the log and an IsSuccess that was never set, so
            // callers must check IsSuccess before reading SerializationConfig.
            SDKLogger.Error($"Failed to load Serialization configuration.");
        }
        return transmissionConfigInfoResult;

    }
    /// <summary>
    /// Follows the same flow as LoadSerializationConfigAsync with ConfigType set to
    /// OrchestrationConfig. configuration.DeviceProfile must be non-null, and a missing OsProfile
    /// sends GeoId -1.
    /// </summary>
    public async Task<OrchestrationConfigInfoResult> LoadOrchestrationConfigAsync(
        ClientConfiguration configuration, 
        string token, 
        ApplicationProfile appProfile,
        EventProfile eventProfile,
        CancellationToken cancellationToken,
        ProxySettings? clientProxy = null)
    {
        var transmissionConfigInfoResult = new OrchestrationConfigInfoResult();

        var body = new TransmissionConfigRequestBody()
        {
            ConfigType = (int)ConfigType.OrchestrationConfig,
            ServiceTag = configuration.DeviceProfile.ServiceTag,
            GeoId = configuration.DeviceProfile.OsProfile?.GeoId ?? -1,
            SourceAppName = _transmissionConfigSourceAppName,
            DeviceActiveID = configuration.DeviceProfile.DeviceActiveID,
            SourceAppVersion = _transmissionConfigSourceAppVersion,
            ApplicationId = _transmissionConfigAppId,
            TransmitterAppName = eventProfile.TransmitterAgent,
            TransmitterAppVersion = eventProfile.TransmitterVersion,
            CollectorAppName = eventProfile.CollectingAgent,
            CollectorAppVersion = eventProfile.CollectingVersion


        };
        var orchestrationConfig = await _transmissionConfigProxy?.LoadOrchestrationConfigAsync(configuration, token, body, clientProxy);
        if (orchestrationConfig is not null)
        {
            // Unlike the serialization and endpoint loaders, this one also logs success at info
            // level.
            SDKLogger.Info($"Loaded Orchestration configuration.");
            transmissionConfigInfoResult.OrchestrationConfig = orchestrationConfig;
            transmissionConfigInfoResult.IsSuccess = true;
        }
        else
        {
            SDKLogger.Error($"Failed to load Orchestration configuration.");
        }
        return transmissionConfigInfoResult;

    }
    /// <summary>
    /// The endpoint variant of the same flow: only ConfigType differs in the body, and listing
    /// DeviceActiveID before GeoId changes nothing in the values sent.
    /// </summary>
    public async Task<EndpointConfigInfoResult> LoadEndpointConfigAsync(
        ClientConfiguration configuration, 
        string token, 
        ApplicationProfile appProfile,
        EventProfile eventProfile,
        CancellationToken cancellationToken,
        ProxySettings? clientProxy = null)
    {
        var transmissionConfigInfoResult = new EndpointConfigInfoResult();

        var body = new TransmissionConfigRequestBody()
        {
            ConfigType = (int)ConfigType.EndpointConfig,
            ServiceTag = configuration.DeviceProfile.ServiceTag,
            DeviceActiveID = configuration.DeviceProfile.DeviceActiveID,
            GeoId = configuration.DeviceProfile.OsProfile?.GeoId ?? -1,
            SourceAppName = _transmissionConfigSourceAppName,
            SourceAppVersion = _transmissionConfigSourceAppVersion,
            ApplicationId = _transmissionConfigAppId,
            TransmitterAppName = eventProfile.TransmitterAgent,
            TransmitterAppVersion = eventProfile.TransmitterVersion,
            CollectorAppName = eventProfile.CollectingAgent,
            CollectorAppVersion = eventProfile.CollectingVersion

        };
        var endpointConfig = await _transmissionConfigProxy?.LoadEndpointConfigAsync(configuration, token, body, clientProxy);
        // A null endpoint config leaves EndpointConfig unset and IsSuccess never set to true, and
        // the error log is the only other trace.
        if (endpointConfig is not null)
        {
            transmissionConfigInfoResult.EndpointConfig = endpointConfig;
            transmissionConfigInfoResult.IsSuccess = true;
        }
        else
        {
            SDKLogger.Error($"Failed to load Endpoint configuration.");
        }
        return transmissionConfigInfoResult;

    }
}
