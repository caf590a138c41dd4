/*
 * Replaces personally identifying string fields in outgoing transmission payloads with hashed
 * text. AnonymizeAsync walks each payload unit. Units whose datatype appears in the PII field
 * table are rebuilt through AnonymizePayloadUnit, and all other units are passed through as the
 * same objects. AnonymizePayloadUnit deserializes each item into a protobuf message according to
 * its collection, analysis or alert category. TransformPIIData then overwrites the listed string
 * fields with the output of HashData. The PII transformation helper is created once in the
 * constructor from the agent's company and service names and is shared by every later hashing
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Torritix.Client.Framework;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.PrivacyPlugin.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Torritix.RENLABEX.PrivacyPlugin;

/// <summary>
/// The constructor searches this type's own attributes for a PluginAttribute to fill in name,
/// version and description. Because it passes false for inherit, a subclass must carry such an
/// attribute itself or construction throws DtpException.
/// </summary>
[DtpPlugin("{d0187e3d-e664-4626-8dac-795fdbba9852}", "RENLABEX Privacy Plugin", "Privacy Plugin to handle PII data Anonymization")]
[DtpPublisher]
[PublishedInterface(typeof(IPrivacy), typeof(IPrivacy))]
public class Privacy : DebugExProperty, IPrivacy
{
    private const string Name = "RENLABEX Privacy Plugin";
    private const string LogId = "RENLABEX_PRIV";
    private const string Description = "Privacy Plugin to handle PII data Anonymization";
    private readonly AgentPluginInfo _pluginInfo;
    private readonly IAgent _agent;
    private readonly IDtpLog? _log;
    private PIITransformations _piiTransformations;
    
    /// <summary>
    /// Maps each datatype ID to the protobuf field names to hash. Only datatypes present as keys
    /// are anonymized. The names are resolved with Descriptor.FindFieldByName, so they must match
    /// the field names declared in the message descriptor exactly, including case and underscores.
    /// </summary>
    private Dictionary<TechHub.Sdk.Common.Identifiers.DatatypeId, List<string>> _piiDictionary = new PiiFieldDictionary
    {
        { DatatypeMetadataVault.GetDatatypeId("BluetoothStaticInfo"), new List<string> { "MacAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("WiFiConnectEvent"), new List<string> { "Ssid" } },
        { DatatypeMetadataVault.GetDatatypeId("WirelessSecurityEvent"), new List<string> { "Ssid" } },
        { DatatypeMetadataVault.GetDatatypeId("LANStaticData"), new List<string> { "MACAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("NetworkDynamicInfo"), new List<string> { "IPv4Address", "IPv6Address", "DHCPServer" } },
        { DatatypeMetadataVault.GetDatatypeId("NetworkStaticInfo"), new List<string> { "MACAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("SystemInformation"), new List<string> {"Hostname", "AssetTag"} },
        { DatatypeMetadataVault.GetDatatypeId("WLANStaticData"), new List<string> { "MACAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("WWANStaticData"), new List<string> { "IMEI_number" } },
        { DatatypeMetadataVault.GetDatatypeId("WWANData"), new List<string> { "IMEI_number" } },
        { DatatypeMetadataVault.GetDatatypeId("NetworkAnalysis"), new List<string> { "MAC_address", "IMEI_number" } },
        { DatatypeMetadataVault.GetDatatypeId("BluetoothMacChangeAlert"), new List<string> { "PreviousMacAddress", "CurrentMacAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("LanMacChangeAlert"), new List<string> { "PreviousMacAddress", "CurrentMacAddress" } },
        { DatatypeMetadataVault.GetDatatypeId("WlanMacChangeAlert"), new List<string> { "PreviousMacAddress", "CurrentMacAddress" } }
    };

    /// <summary>
    /// Initializes an instance of the Privacy class.
    /// </summary>
    /// <param name="agent">IAgent object</param>
    /// <exception cref="ArgumentNullException">Thrown when agent is null.</exception>
    /// <exception cref="DtpException">Thrown when the plugin attribute is missing.</exception>
    public Privacy(IAgent agent)
    {
        ArgumentNullException.ThrowIfNull(agent);

        _agent = agent;
        _log = DtpLog.Create("PrivacyPlugin");

        // GetType() inspects the runtime type, so the attribute lookup follows the actual object
        // rather than this declaring class.
        PluginAttribute attr = GetType().GetCustomAttributes(false).FirstOrDefault(attr => attr is PluginAttribute) as PluginAttribute ??
                               throw new DtpException("PluginAttribute is not applied to class");

        // Name, version and description come from the attribute, but the GUID comes from
        // PluginInformation, so the two sources can differ.
        _pluginInfo = new AgentPluginInfo
        {
            PluginName = attr.Name,
            PluginGuid = PluginInformation.Transmission.PrivacyPlugin.Guid,
            PluginVersion = attr.Version,
            PluginDescription = attr.Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };

        // This is the only place the transformation helper is created; HashData reuses it for
        // every value.
        _piiTransformations = PIITransformations.InitInstance(true, _agent.AgentConfig.CompanyName, _agent.AgentConfig.ServiceName);
    }

    /// <inheritdoc />
    public Task<TransmissionDataUnit> AnonymizeAsync(TransmissionDataUnit transmissionDataUnit)
    {
        ArgumentNullException.ThrowIfNull(transmissionDataUnit);

        // Builds a fresh list so the incoming TransmissionDataUnit is never modified; the result
        // is a new unit that holds this list.
        List<PayloadUnit> payloadUnits = new();
        foreach (PayloadUnit payloadUnit in transmissionDataUnit.PayloadUnits)
        {
            try
            {
                if (_piiDictionary.ContainsKey(payloadUnit.DatatypeId))
                {
                    IEnumerable<DatatypeItem> anonymizedDatatypeItems = AnonymizePayloadUnit(payloadUnit);
                    // A replacement PayloadUnit keeps the original datatype ID and Status, and
                    // only its items are swapped for the anonymized ones.
                    payloadUnits.Add(new PayloadUnit(payloadUnit.DatatypeId, anonymizedDatatypeItems)
                    {
                        Status = payloadUnit.Status
                    });
                }
                else
                {
                    payloadUnits.Add(payloadUnit);
                }
            }
            catch (Exception e)
            {
                // The exception is rethrown after logging, so a failure in any unit fails the
                // whole call and no partial transmission is returned.
                _log?.Trace($"Exception while anonymizing: {e.Message}");
                throw;
            }
        }

        // The work is synchronous, so the result is wrapped with Task.FromResult. Client info,
        // configuration, ID and creation time are carried over unchanged.
        return Task.FromResult(new TransmissionDataUnit(new TransmissionData(transmissionDataUnit.ClientInfo, transmissionDataUnit.Configuration, payloadUnits), transmissionDataUnit.Id,
            transmissionDataUnit.CreationTime));
    }

    /// <summary>
    /// Any exception raised inside the loop is logged at trace level, and the items anonymized so
    /// far are returned. A failure partway through a unit therefore yields a shorter item list
    /// rather than an error to the caller.
    /// </summary>
    private IEnumerable<DatatypeItem> AnonymizePayloadUnit(PayloadUnit payloadUnit)
    {
        List<DatatypeItem> anonymizedDatatypeItems = new();

        try
        {
            _log?.Trace($"Anonymizing Payload Unit. Count: {payloadUnit.Content.Count()}");

            foreach (IDatatypeItem item in payloadUnit.Content)
            {
                IMessage? deserializedMessage = null;
                DatatypeId datatypeId = payloadUnit.DatatypeId;
                // The indexer cannot miss here, because AnonymizePayloadUnit is only called after
                // AnonymizeAsync has confirmed the key exists.
                List<string> datatypeProperties = _piiDictionary[datatypeId];

                // If the datatype is a collection type but the item is not an
                // ICollectionDatatypeItem, control falls through to the analysis and alert checks
                // and finally to the error log below.
                if (DatatypeMetadataVault.IsCollectionDatatype(datatypeId))
                {
                    if (item is ICollectionDatatypeItem collectionDatatypeItem)
                    {
                        // A null deserialization result drops the item from the output entirely,
                        // without logging.
                        deserializedMessage = collectionDatatypeItem.Deserialize(DatatypeMetadataVault.Collection.DatatypeIdToType[datatypeId]);
                        if (deserializedMessage == null)
                        {
                            continue;
                        }

                        deserializedMessage = TransformPIIData(deserializedMessage, datatypeProperties);

                        // The copy keeps every metadata property and replaces only SerializedBlob
                        // with the re-serialized, hashed message.
                        anonymizedDatatypeItems.Add(new CollectionDatatypeItem
                        {
                            ItemId = collectionDatatypeItem.ItemId,
                            CollectionId = collectionDatatypeItem.CollectionId,
                            Interval = collectionDatatypeItem.Interval,
                            Timestamp = collectionDatatypeItem.Timestamp,
                            PluginId = collectionDatatypeItem.PluginId,
                            PluginVersion = collectionDatatypeItem.PluginVersion,
                            SerializedBlob = deserializedMessage.ToByteArray()
                        });

                        continue;
                    }
                }

                if (DatatypeMetadataVault.IsAnalysisDatatype(datatypeId))
                {
                    if (item is IAnalysisDatatypeItem analysisDatatypeItem)
                    {
                        // The analysis and alert branches deserialize through the item itself,
                        // while the collection branch uses the cast variable; both are the same
                        // object.
                        deserializedMessage = item.Deserialize(DatatypeMetadataVault.Analysis.DatatypeIdToType[datatypeId]);
                        if (deserializedMessage == null)
                        {
                            continue;
                        }

                        deserializedMessage = TransformPIIData(deserializedMessage, datatypeProperties);

                        anonymizedDatatypeItems.Add(new AnalysisDatatypeItem
                        {
                            AnalysisId = analysisDatatypeItem.AnalysisId,
                            AnalysisScore = analysisDatatypeItem.AnalysisScore,
                            AnalysisType = analysisDatatypeItem.AnalysisType,
                            CollectionDetails = analysisDatatypeItem.CollectionDetails,
                            ItemId = analysisDatatypeItem.ItemId,
                            PluginId = analysisDatatypeItem.PluginId,
                            PluginVersion = analysisDatatypeItem.PluginVersion,
                            FromTime = analysisDatatypeItem.FromTime,
                            ToTime = analysisDatatypeItem.ToTime,
                            Timestamp = analysisDatatypeItem.Timestamp,
                            InputQuality = analysisDatatypeItem.InputQuality,
                            SerializedBlob = deserializedMessage.ToByteArray()
                        });

                        continue;
                    }
                }

                if (DatatypeMetadataVault.IsAlertDatatype(datatypeId))
                {
                    if (item is IAlertDatatypeItem alertDatatypeItem)
                    {
                        deserializedMessage = item.Deserialize(DatatypeMetadataVault.Alert.DatatypeIdToType[datatypeId]);
                        // Unlike the other two branches, a null result is tested inline, but the
                        // outcome is the same: the item is skipped without logging.
                        if (deserializedMessage != null)
                        {
                            deserializedMessage = TransformPIIData(deserializedMessage, datatypeProperties);

                            anonymizedDatatypeItems.Add(new AlertDatatypeItem
                            {
                                AlertId = alertDatatypeItem.AlertId,
                                AlertScore = alertDatatypeItem.AlertScore,
                                AlertType = alertDatatypeItem.AlertType,
                                CollectionDetails = alertDatatypeItem.CollectionDetails,
                                AnalysisDetails = alertDatatypeItem.AnalysisDetails,
                                ItemId = alertDatatypeItem.ItemId,
                                PluginId = alertDatatypeItem.PluginId,
                                PluginVersion = alertDatatypeItem.PluginVersion,
                                FromTime = alertDatatypeItem.FromTime,
                                ToTime = alertDatatypeItem.ToTime,
                                Timestamp = alertDatatypeItem.Timestamp,
                                InputQuality = alertDatatypeItem.InputQuality,
                                SerializedBlob = deserializedMessage.ToByteArray()
                            });
                        }

                        continue;
                    }
                }

                // Each successful branch ends with continue, so this point is reached only when no
                // category matched both the datatype and the item's interface; the message is
                // always null here.
                if (deserializedMessage is null)
                {
                    // When the item ID is IsAll the message ends after the datatype; otherwise it
                    // appends the quoted item ID.
                    _log.Error($"{nameof(AnonymizePayloadUnit)} cannot deserialize or anonymize {datatypeId}{(item.ItemId.IsAll ? "." : $", item \"{item.ItemId}\".")}");
                }
            }
        }
        catch (Exception e)
        {
            _log?.Trace($"Exception while anonymizing payload for datatype \"{payloadUnit.DatatypeId}\": {e.Message}");
        }

        return anonymizedDatatypeItems;
    }

    /// <summary>
    /// Mutates the message in place and returns the same instance. Each listed field is read as a
    /// string, so a field holding a non-string value reads as null and is left untouched.
    /// </summary>
    private IMessage TransformPIIData(IMessage deserializedValue, List<string> valuesToMask)
    {
        foreach (string datatypeKey in valuesToMask)
        {
            FieldDescriptor field = deserializedValue.Descriptor.FindFieldByName(datatypeKey);
            string? value = field.Accessor.GetValue(deserializedValue) as string;

            _log?.Trace($"Anonymizing DataType Name: {field.Name}");

            // Null and empty strings are never hashed, so blank PII fields stay blank instead of
            // becoming a hash of nothing.
            string? hashedValue = string.IsNullOrEmpty(value) ? null : HashData(value);
            if (string.IsNullOrEmpty(hashedValue))
            {
                _log.Trace("Anonymizing DataType Value is empty");
                continue;
            }

            // The field is overwritten with the hash string through reflection, which requires the
            // field to be a string field.
            field.Accessor.SetValue(deserializedValue, hashedValue);
        }

        return deserializedValue;
    }

    /// <summary>
    /// Produces the replacement text through a chain of fallbacks: the one-way PII transformation,
    /// then a DeterministicGuid seeded with Guid.Empty and the input, then a SHA-1 hex digest. Each
    /// step runs only if the previous one left the result null or empty.
    /// </summary>
    private string HashData(string data)
    {
        string hashData = string.Empty;
        hashData = _piiTransformations.ApplyTransformation(PIITransformationType.OneWay, data);
        _log?.Trace($"PIITransformationType.OneWay hash value: {hashData}");

        if (string.IsNullOrEmpty(hashData))
        {
            hashData = (DeterministicGuid.Create(Guid.Empty, data)).ToString();
            _log?.Trace($"DeterministicGuid hash value: {hashData}");
        }
        if (string.IsNullOrEmpty(hashData))
        {
            using (SHA1 sha1Hash = SHA1.Create())
            {
                byte[] hash = sha1Hash.ComputeHash(Encoding.UTF8.GetBytes(data));
                // BitConverter renders bytes as dash-separated uppercase pairs; for example, bytes
                // 0x0A and 0xFF become "0A-FF", which turns into "0aff". A full SHA-1 digest gives
                // 40 lowercase hex characters.
                hashData = BitConverter.ToString(hash).Replace("-", "").ToLower();
                _log?.Trace($"SHA-1 hash value: {hashData}");
            }
        }
        
        // Normalizes whichever step produced the value, including the one-way transformation's
        // output. For example, "AB-CD" becomes "abcd", so GUID results lose their dashes and all
        // results end up lowercase.
        hashData = hashData.Replace("-", "").ToLower();
        _log?.Trace($"Anonymized Data Value: {hashData}");

        return hashData;
    }

    /// <inheritdoc />
    public AgentPluginInfo GetAgentPluginInfo()
    {
        // Returns the same instance built in the constructor on every call.
        return _pluginInfo;
    }

    /// <inheritdoc />
    public void OnStartPlugin()
    {
        // Only traces entry and exit; everything the plugin needs has already been set up in the
        // constructor.
        using (DebugEx.TraceEntryAndExit())
        {
        }
    }

    /// <inheritdoc />
    public void OnStopPlugin()
    {
        // Only traces entry and exit; the plugin holds nothing that needs releasing here.
        using (DebugEx.TraceEntryAndExit())
        {
        }
    }
}
