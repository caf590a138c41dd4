/*
 * Wraps the transmitter SDK. Initialize records the device profile and this assembly's file
 * version, builds and validates the SDK client configuration, obtains the message transmitter and
 * starts the OTP and heartbeat schedulers on it. SendMessageAsync builds application and event
 * profiles from each data unit and uses a fresh token to ask the server whether the unit's schema
 * should be serialized as JSON. It then builds the payload accordingly and sends it.
 * UploadFileAsync takes a separate path that requires custom payload metadata and adds the file
 * message's request id to the event profile. Both send methods rely on Initialize having set the
 * message transmitter.
 */
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.Astra.Sdk.Transmitter;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Plugins.Helper;
using Torritix.TechHub.Sdk.Exceptions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// A client wrapper for Astra SDK and associated methods
    /// </summary>
    internal class AstraTransmitterClient
    {
        /// <summary>
        /// A configuration entry must report this serialization type for the JSON path to be
        /// chosen.
        /// </summary>
        private const int SerializationToJson = 2;
        private readonly NetworkSettings _networkSettings;
        private ClientConfiguration _clientConfig;
        private DeviceProfile _deviceProfile;
        private string _collectorAppVersion;
        private IMessageTransmitter _msgTransmitter;
        private readonly string _astraTransmitterAppName = "RENLABEX Transmitter";
        private readonly string _astraTransmitterAppId = "00000000-0000-0000-0000-000000000000";
        private readonly string _collectorAppName = "RENLABEX Agent";
        /// <summary>
        /// T and Z are written literally and FFFFFFF drops trailing zeros of the fraction, so
        /// 30.5000000 seconds prints as 30.5 and a whole second prints with no fraction and no dot.
        /// </summary>
        private readonly string _timeUtcFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ";

        /// <summary>
        /// Constructor for Astra Transmitter Client
        /// </summary>
        public AstraTransmitterClient(NetworkSettings networkSettings)
        {
            _networkSettings = networkSettings;
        }

        /// <summary>
        /// Initialize the Astra Transmitter Client
        /// </summary>
        public void Initialize(DeviceProfile deviceProfile, string logFilePath)
        {
            // Failures, including an invalid configuration, are logged and then passed on
            // to the caller, so a client without a message transmitter is not kept silently.
            try
            {
                // The profile and version are stored first because InitMessageTransmitter copies
                // both into the client configuration, and the schedulers below need the
                // transmitter it creates.
                _deviceProfile = deviceProfile;
                _collectorAppVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                InitMessageTransmitter(logFilePath);
                // Each scheduler gets its own event profile with a new random id; the timestamp
                // here is the culture-default DateTime text, not _timeUtcFormat.
                OTPHelper.StartOTPScheduler(_msgTransmitter, PayloadHelper.GetApplicationProfile(_astraTransmitterAppName, _collectorAppVersion, _astraTransmitterAppId),
                    PayloadHelper.GetEventProfile(_collectorAppName, _collectorAppVersion, DateTime.UtcNow.ToString(), Guid.NewGuid().ToString()), _networkSettings);
                HeartBeatHelper.StartHeartBeatScheduler(_msgTransmitter, PayloadHelper.GetApplicationProfile(_astraTransmitterAppName, _collectorAppVersion, _astraTransmitterAppId),
                    PayloadHelper.GetEventProfile(_collectorAppName, _collectorAppVersion, DateTime.UtcNow.ToString(), Guid.NewGuid().ToString()), _networkSettings);
            }
            catch
            {
                SDKLogger.Error("Failed to initialize transmitter client.");
                throw;
            }
        }

        /// <summary>
        /// Transmits a single TransmissionDataUnit via SDK
        /// </summary>
        public async Task<UploadResult> SendMessageAsync(TransmissionDataUnit dataUnit, ProxySettings proxy, CancellationToken ct)
        {
            // Checked up front because the serialization lookup below first waits for a token, and
            // that wait can include a delay of up to two minutes.
            ct.ThrowIfCancellationRequested();
            var appProfile = PayloadHelper.GetApplicationProfile(dataUnit.ClientInfo.ApplicationName, dataUnit.ClientInfo.ApplicationVersion,
                                                                  dataUnit.ClientInfo.ClientAppId.ToString(), dataUnit.CustomPayloadMetadata);
            var eventProfile = PayloadHelper.GetEventProfile(_collectorAppName, _collectorAppVersion, dataUnit.CreationTime.ToString(_timeUtcFormat), dataUnit.Id.ToString());
            // Every send fetches a token and the serialization configuration before building the
            // payload, so the payload format follows the server's current setting for this schema.
            var isSerializeToJsonEnabled = await SerializeToJsonEnabled(dataUnit, appProfile, eventProfile, ct, proxy);
            var transmissionMessage = await PayloadHelper.GetMessageAsync(dataUnit, isSerializeToJsonEnabled, proxy, ct).ConfigureAwait(false);
            return await _msgTransmitter.SendMessageAsync(transmissionMessage, appProfile, eventProfile, ct);
        }

        /// <summary>
        /// This method throws, not returns, when metadata is missing. The caller turns that
        /// exception into RetryLater.
        /// </summary>
        public async Task<UploadResult> UploadFileAsync(TransmissionDataUnit dataUnit, ProxySettings proxy, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (dataUnit.CustomPayloadMetadata == null)
            {
                // The error text carries the unit's id and creation time so the failing unit can
                // be found in the SDK log.
                string error = $"File upload failed." +
                                        $"Failed to find CustomPayloadMetadata with TransmissionDataUnit . ID: {dataUnit.Id}," +
                                                                $"Creation Time: {dataUnit.CreationTime}";
                SDKLogger.Error(error);
                throw new DtpException($"{nameof(AstraTransmitterClient)}: {nameof(UploadFileAsync)} {error}");
            }
            var fileMessage = await dataUnit.GetFileUploadMessageAsync(proxy, ct);
            var appProfile = PayloadHelper.GetAppProfileForFileUpload(dataUnit.ClientInfo.ApplicationName, dataUnit.ClientInfo.ApplicationVersion,
                                                                  dataUnit.ClientInfo.ClientAppId.ToString(), fileMessage.AppCustomMetaData);
            // Unlike the message path, this event profile also carries the request id taken from
            // the file message.
            var eventProfile = PayloadHelper.GetEventProfile(_collectorAppName, _collectorAppVersion, dataUnit.CreationTime.ToString(_timeUtcFormat), dataUnit.Id.ToString(), fileMessage.RequestId);
            // The cancellation token is not passed on here, so cancellation is only observed
            // before and while the file message is built.
            return await _msgTransmitter.UploadFileAsync(fileMessage, appProfile, eventProfile);
        }

        private void InitMessageTransmitter(string logFilePath)
        {
            // The SDK writes its files under a subfolder of the given log path, logging warnings
            // and above with a file size limit of 999999 bytes.
            _clientConfig = new ClientConfiguration()
            {
                FolderPath = Path.Combine(logFilePath, "RENLABEX.Transmission"),
                SDKLogConfig = new SDKLogConfiguration()
                {
                    LogLevel = SDKLogLevel.Warn,
                    FileSizeLimitInBytes = 999999
                },
                DeviceProfile = _deviceProfile,
                CollectorAppVersion = _collectorAppVersion,
                ServerURL = ServerConfigHelper.GetAstraServerURL()
            };
            // Validation runs before the logger is configured and the transmitter is created, so
            // an invalid configuration leaves _msgTransmitter null and Initialize rethrows.
            if (!_clientConfig.IsValidConfiguration)
                throw new DtpException("Invalid Astra Transmitter Client Config");
            SDKLogger.ConfigureLogger(_clientConfig);
            _msgTransmitter = Astra.Sdk.Transmitter.AstraTransmitterClient.GetInstance(_clientConfig);
        }

        /// <summary>
        /// Decides JSON serialization for one unit from the server's serialization configuration,
        /// falling back to the SDK's built-in setting when none is returned.
        /// </summary>
        private async Task<bool> SerializeToJsonEnabled(TransmissionDataUnit dataUnit, ApplicationProfile appProfile, EventProfile eventProfile, CancellationToken ct, ProxySettings proxy)
        {
            ct.ThrowIfCancellationRequested();
            // The token may be empty when the device manager plugin is absent; it is passed on
            // unchanged.
            var token = await AuthHelper.GetTokenAsync(proxy, ct).ConfigureAwait(false);
            var serializationConfigInfoResult = await _msgTransmitter.GetSerializationConfigAsync(token, appProfile, eventProfile, default, proxy);
            // The lookup key joins schema id, version and numeric priority with colons; for schema
            // id S, version 2 and a priority whose value is 1 the key is S:2:1.
            var serConfigSchema = $"{dataUnit.Configuration.SchemaId}:{dataUnit.Configuration.SchemaVersion}:{(int)dataUnit.Configuration.Priority}";

            if (serializationConfigInfoResult == null)
            {
                SDKLogger.Info("Fetching default serialization configuration");
                return _msgTransmitter.BaseSerConfigEnabled(dataUnit.Configuration.SchemaId, dataUnit.Configuration.SchemaVersion, (int)dataUnit.Configuration.Priority);
            }

            // A missing configuration, or one whose Enable is false or null, disables JSON for
            // every schema.
            if (serializationConfigInfoResult.SerializationConfig?.Enable != true)
            {
                return false;
            }
            var config = serializationConfigInfoResult.SerializationConfig.SchemaConfiguration.Configurations?.FirstOrDefault(c => string.Equals(c.Id, serConfigSchema, StringComparison.OrdinalIgnoreCase));
            // No matching entry, or a match with another serialization type, means no JSON; ids
            // are compared ignoring case.
            return config is not null && config.SerializationType == SerializationToJson;
        }
    }
}
