/*
 * Builds the SDK entity objects used for transmission: application, event and device profiles,
 * plus the base Message created from a TransmissionDataUnit. GetMessageAsync copies the unit's
 * configuration fields, turns its payload units into JSON through GetPayload and fetches an auth
 * token. When a JSON payload is required, each unit is wrapped in PayloadUnitWrapper, which uses
 * the unit's protobuf type to replace each item's serialized blob with the message's JSON form;
 * otherwise the units are serialized as they are. The timestamp format here is shared with the
 * heartbeat and one-time-ping senders.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Torritix.TechHub.Plugins.Helper;

internal static class PayloadHelper
{
    /// <summary>
    /// The trailing Z is copied literally rather than derived from the value, so callers must pass
    /// UTC times; the F digits print up to seven fractional-second digits and omit trailing zeros.
    /// </summary>
    public static readonly string timeUtcFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ";

    public static ApplicationProfile GetApplicationProfile(string sourceName, string sourceVersion, string appId)
    {
        return GetApplicationProfile(sourceName, sourceVersion, appId, null);
    }

    public static ApplicationProfile GetApplicationProfile(string sourceName, string sourceVersion, string appId, Dictionary<string, string> appMetadata)
    {
        ApplicationProfile applicationProfile = new ApplicationProfile()
        {
            ApplicationId = appId,
            SourceVersion = sourceVersion,
            SourceAgent = sourceName,
            AppMetadata = appMetadata
        };
        return applicationProfile;
    }

    /// <summary>
    /// Either branch yields the same profile shape; a null appMetadata simply leaves AppMetadata
    /// null.
    /// </summary>
    public static ApplicationProfile GetAppProfileForFileUpload(string sourceName, string sourceVersion, string appId, Dictionary<string, string> appMetadata)
    {
        if (appMetadata != null)
        {
            return GetApplicationProfile(sourceName, sourceVersion, appId, appMetadata);
        }
        return GetApplicationProfile(sourceName, sourceVersion, appId);
    }

    /// <summary>
    /// requestId is optional and stays null for callers that omit it.
    /// </summary>
    public static EventProfile GetEventProfile(string collectorName, string collectorVersion, string eventDtTime, string telemetryId, string requestId = null)
    {
        EventProfile profile = new EventProfile()
        {
            CollectingVersion = collectorVersion,
            CollectingAgent = collectorName,
            EventDateTime = eventDtTime,
            TelemetryID = telemetryId,
            RequestId = requestId
        };
        return profile;
    }

    /// <summary>
    /// Returns null for a null envelope. A missing OsInfo gives a null OsProfile, a missing
    /// SystemInfo leaves model, service tag and manufacturer null, and a missing GeoLocationId
    /// becomes -1.
    /// </summary>
    public static DeviceProfile GetDeviceProfile(this SystemEnvelope systemEnvelope, string deviceActiveId)
    {
        if (systemEnvelope == null)
        {
            return null;
        }

        var osProfile = systemEnvelope.OsInfo == null ? null : new OsProfile
        {
            OobeDate = systemEnvelope.OsInfo.OobeDate.ToDateTimeOffset().ToString(timeUtcFormat),
            OsLanguage = systemEnvelope.OsInfo.OSLanguage,
            ReleaseId = systemEnvelope.OsInfo.ReleaseId,
            OsVersion = systemEnvelope.OsInfo.Version,
            GeoId = systemEnvelope.OsInfo.GeoLocationId ?? -1
        };

        return new DeviceProfile
        {
            Model = systemEnvelope.SystemInfo?.Name,
            ServiceTag = systemEnvelope.SystemInfo?.ServiceTag,
            Manufacturer = systemEnvelope.SystemInfo?.Manufacturer,
            OsProfile = osProfile,
            DeviceActiveID = deviceActiveId
        };
    }

    /// <summary>
    /// The token request is awaited inside the initializer, so a cancellation or auth failure
    /// throws out of this method with no message. CustomPayloadMetadata starts empty and is not
    /// copied from the data unit.
    /// </summary>
    public static async Task<Message> GetMessageAsync(TransmissionDataUnit dataUnit, bool requiresJsonPayload, ProxySettings proxy, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var message = new Message
        {
            SchemaId = dataUnit.Configuration.SchemaId,
            DataClassification = (int)dataUnit.Configuration.DataClassificationId,
            Priority = (int)dataUnit.Configuration.Priority,
            SchemaVersion = dataUnit.Configuration.SchemaVersion,
            Payload = GetPayload(dataUnit.PayloadUnits, requiresJsonPayload),
            CustomPayloadMetadata = new Dictionary<string, string>(),
            Token = await AuthHelper.GetTokenAsync(proxy, ct).ConfigureAwait(false),
            ProxySettings = proxy
        };
        return message;
    }

    private static JToken GetPayload(IEnumerable<PayloadUnit> payloadUnits, bool requiresJsonPayload)
    {
        if (requiresJsonPayload == false)
        {
            // Without JSON expansion the units are serialized as they are, so each item's blob
            // stays in its raw serialized form.
            return JToken.FromObject(payloadUnits);
        }
        else
        {
            // The lazy Select is enumerated by JToken.FromObject, so each wrapper, and its
            // protobuf parsing, is created during serialization.
            return JToken.FromObject(payloadUnits.Select(payloadUnit =>
            {
                var newPayloadUnit = new PayloadUnitWrapper(payloadUnit.DatatypeId, payloadUnit.Content)
                {
                    Status = payloadUnit.Status
                };
                return newPayloadUnit;
            }));
        }
    }
}

/// <summary>
/// Payload unit whose Content holds a JSON token per item, with the protobuf blob expanded into
/// readable fields.
/// </summary>
internal class PayloadUnitWrapper : PayloadUnit
{
    public IList<JToken> Content { get; private init; }
    public PayloadUnitWrapper(Torritix.TechHub.Sdk.Common.Identifiers.DatatypeId datatypeId, IEnumerable<IDatatypeItem> content) : base(datatypeId, content)
    {
        try
        {
            Content = new List<JToken>();
            // The protobuf type is looked up by the datatype ID's value; an unknown ID leaves type
            // null and uses the fallback below.
            DataTypeIdToTypeBuilder.DataTypeIdToTypeCollection.TryGetValue(datatypeId.Value, out var type);
            if (type is null)
            {
                Astra.Sdk.Transmitter.Common.Logging.SDKLogger.Error($"Failed to find the descriptor for the data type ID : {datatypeId.Value}", Astra.Sdk.Transmitter.Common.Logging.LoggerComponentName.Plugin);

                // Fallback for an unknown type: the whole content is serialized to a JSON string
                // and added as one string token, not as parsed JSON.
                Content.Add(JsonConvert.SerializeObject(content));
                return;
            }

            // Reads the static Descriptor property that protobuf-generated message types expose,
            // whose Parser decodes the blob below.
            var descriptor = type.GetProperty("Descriptor", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).GetValue(null) as Google.Protobuf.Reflection.MessageDescriptor;
            foreach (IDatatypeItem notexpandedItem in content)
            {
                JToken jToken = JToken.Parse(JsonConvert.SerializeObject(notexpandedItem));

                // A blob that does not match this descriptor throws here, which sends the whole
                // unit to the catch fallback.
                var generatedMessage = descriptor.Parser.ParseFrom(notexpandedItem.SerializedBlob);
                // Google.Protobuf's ToString on a message produces its JSON form, which is
                // round-tripped through Newtonsoft into a JToken.
                JToken serializedBlob = JToken.Parse(JsonConvert.DeserializeObject(generatedMessage.ToString()).ToString());

                // Each top-level token is cast to JProperty, which assumes the item serialized to
                // a JSON object; the first property whose name contains "SerializedBlob" is
                // replaced.
                var propertyBlob = jToken.FirstOrDefault(x => ((JProperty)x).Name.Contains("SerializedBlob"));

                if (propertyBlob != null)
                {
                    ((JProperty)propertyBlob).Value = serializedBlob;
                }

                Content.Add(jToken);
            }
        }
        catch (Exception ex)
        {
            Astra.Sdk.Transmitter.Common.Logging.SDKLogger.Error($"Failed to deserialize the payload for the data type ID : {datatypeId.Value}", ex, default);
            // Any failure discards items already converted and substitutes one token parsed from
            // the whole serialized content.
            Content = new List<JToken>() { JToken.Parse(JsonConvert.SerializeObject(content)) };
        }
    }
}
