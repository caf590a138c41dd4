using Newtonsoft.Json;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces;

/// <summary>How a transmission is to be sent: schema, classification, priority and signing certificate.</summary>
public class TransmissionConfiguration
{
    [JsonConstructor]
    public TransmissionConfiguration(int schemaId, int schemaVersion, DataClassificationId dataClassificationId, Priority priority, byte[] certificate)
    {
        SchemaId = schemaId;
        SchemaVersion = schemaVersion;
        DataClassificationId = dataClassificationId;
        Priority = priority;
        Certificate = certificate;
    }

    public int SchemaId { get; }

    public int SchemaVersion { get; }

    public DataClassificationId DataClassificationId { get; }

    public Priority Priority { get; }

    public byte[] Certificate { get; }
}

/// <summary>The items of one datatype in a transmission, and whether they were gathered.</summary>
public class PayloadUnit
{
    [JsonConstructor]
    public PayloadUnit(DatatypeId datatypeId, IEnumerable<IDatatypeItem> content)
    {
        DatatypeId = datatypeId;
        Content = content;
    }

    public DatatypeId DatatypeId { get; }

    public IEnumerable<IDatatypeItem> Content { get; }

    public PayloadStatus Status { get; init; }

    /// <summary>Whether the payload's items were gathered.</summary>
    public abstract class PayloadStatus
    {
    }

    public sealed class Success : PayloadStatus
    {
    }

    public sealed class Failure : PayloadStatus
    {
    }
}

/// <summary>What a client hands over to be transmitted.</summary>
public class TransmissionData
{
    [JsonConstructor]
    public TransmissionData(ClientInformation clientInfo, TransmissionConfiguration configuration, IEnumerable<PayloadUnit> payloadUnits,
        IEnumerable<KeyValuePair<string, string>> customPayloadMetadata = null)
    {
        ClientInfo = clientInfo;
        Configuration = configuration;
        PayloadUnits = payloadUnits;
        CustomPayloadMetadata = customPayloadMetadata?.ToDictionary(p => p.Key, p => p.Value);
    }

    public ClientInformation ClientInfo { get; }

    public TransmissionConfiguration Configuration { get; }

    public IEnumerable<PayloadUnit> PayloadUnits { get; }

    public Dictionary<string, string> CustomPayloadMetadata { get; }
}

/// <summary>Transmission data once queued: its transmission id and when it was created (queued).</summary>
public class TransmissionDataUnit : TransmissionData
{
    public TransmissionDataUnit(TransmissionData data, TransmissionId id, DateTimeOffset creationTime)
        : base(data.ClientInfo, data.Configuration, data.PayloadUnits, data.CustomPayloadMetadata)
    {
        Id = id;
        CreationTime = creationTime;
    }

    [JsonConstructor]
    public TransmissionDataUnit(ClientInformation clientInfo, TransmissionConfiguration configuration, IEnumerable<PayloadUnit> payloadUnits,
        IEnumerable<KeyValuePair<string, string>> customPayloadMetadata, TransmissionId id, DateTimeOffset creationTime)
        : base(clientInfo, configuration, payloadUnits, customPayloadMetadata)
    {
        Id = id;
        CreationTime = creationTime;
    }

    public TransmissionId Id { get; }

    public DateTimeOffset CreationTime { get; }
}
