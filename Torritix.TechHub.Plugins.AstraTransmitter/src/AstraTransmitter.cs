/*
 * Adapts the transmitter host's plugin contract to an SDK client. The constructor sets up
 * persistent stores, hands them to the static helpers and makes sure a persisted device id exists.
 * Initialize builds the client from the network settings and a device profile keyed by that id.
 * TransmitDataAsync sends each data unit either as a file upload or as a message, then maps the
 * SDK result to a host action of Success, RetryLater or Ignore, attempting re-registration when
 * the result asks for it. Initialize must run before transmitting; until then every data unit is
 * ignored.
 */
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Plugins.Helper;
using Torritix.TechHub.Plugins.Helper.Utility;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Plugins
{
    [DtpPlugin("{fb4513d3-250b-461e-9df4-d4743b624b90}", Name, Description)]
    public class AstraTransmitter : BaseTransmitterPlugin
    {
        /// <summary>
        /// Null until Initialize runs; TransmitDataAsync treats null as not ready and ignores the
        /// unit.
        /// </summary>
        private AstraTransmitterClient _astraTransmitterClient;
        private NetworkSettings _networkSettings;
        private readonly DateTimePersistentStore _dateTimePersistentStore;
        private readonly DataPersistentStore _dataPersistentStore;
        private const string Name = "Astra Transmitter";
        private const string LogId = "Astra_Tr";
        private const string DeviceReregisteredTimeKey = "DeviceReregisteredTime";
        private const string DeviceActiveIdKey = "DeviceActiveId";
        private const string Description = "Transmits DTP data to Astra";
        private readonly PersistentStore _persistentStore;

        public override Transmitter TransmitterSupport => Transmitter.Astra;

        public AstraTransmitter(IAgent agent) : base(LogId)
        {
            // The helper classes keep these stores in static fields, so each instance constructed
            // replaces what they share; the stores must be assigned here before any helper reads
            // them.
            _persistentStore = new PersistentStore(_log);
            _dateTimePersistentStore = new DateTimePersistentStore(_log, _persistentStore);
            HeartBeatHelper.PersistentStore = _dateTimePersistentStore;
            _dataPersistentStore = new DataPersistentStore(_persistentStore);
            OTPHelper.PersistentStore = _dataPersistentStore;
            AuthHelper.PersistentStore = _dataPersistentStore;
            // The device id is created once and persisted, so later runs reuse the same value for
            // the device profile built in Initialize.
            if (string.IsNullOrWhiteSpace(_dataPersistentStore.GetData(DeviceActiveIdKey)))
            {
                _dataPersistentStore.UpdateData(DeviceActiveIdKey, Guid.NewGuid().ToString());
            }
        }

        public override void Initialize(SystemEnvelope envelope, NetworkSettings networkSettings)
        {
            _networkSettings = networkSettings;
            _astraTransmitterClient = new AstraTransmitterClient(networkSettings);
            _astraTransmitterClient.Initialize(envelope.GetDeviceProfile(_dataPersistentStore.GetData(DeviceActiveIdKey)), KnownFolders.Logs);
        }

        /// <summary>
        /// Transmits a single TransmissionDataUnit; Directs the TransmissionDataUnit to Messaging Framework client for transmission
        ///  </summary>
        /// <returns>
        /// Instance of TransmissionAction
        /// TransmissionAction.Success- if the transmission was successful
        /// TransmissionAction.RetryLater-if the transmission was unsuccessful
        /// TransmissionAction.Ignore - if the transmission was unsuccessful due to errors but the TXU should be not be transmitted again
        /// </returns>
        public override async Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, CancellationToken ct)
        {
            _log?.Debug($"Transmit request by app {dataUnit.ClientInfo.ClientAppId} with configuration {dataUnit.Configuration}, from agent {GetTransmissionInfo()}");
            if (_astraTransmitterClient == null || !dataUnit.PayloadUnits.Any())
            {
                return new TransmissionAction.Ignore();
            }
            try
            {
                _log?.Info("AstraTransmitter: TransmitDataAsync");
                var transmissionResult = new Astra.Sdk.Transmitter.Common.Entities.UploadResult();
                var proxySetting = new Astra.Sdk.Transmitter.Common.Entities.ProxySettings() { Proxy = _networkSettings.WebProxy };
                // A unit whose first payload has this fixed datatype id is sent as a file upload;
                // every other unit is sent as a message. Only the first payload's id decides, so a
                // mixed unit follows its first entry.
                transmissionResult = dataUnit.PayloadUnits.First().DatatypeId.Value == new Guid("063a2659-6702-4308-811d-87092332a82b") ? await _astraTransmitterClient.UploadFileAsync(dataUnit, proxySetting, ct) : await _astraTransmitterClient.SendMessageAsync(dataUnit, proxySetting, ct);
                if (transmissionResult != null)
                {
                    _log?.Info("AstraTransmitter: TransmitDataAsync: SendMessageAsync: Status: " + transmissionResult.Success.ToString());
                    // On failure an exception is only logged; the outcome still rests on the
                    // action the SDK reported.
                    if (transmissionResult.Success)
                        return new TransmissionAction.Success();
                    else if (transmissionResult.Exception is not null)
                        _log?.Info("AstraTransmitter: TransmitDataAsync: SendMessageAsync: Exception: " + transmissionResult.Exception.ToString());
                    // RefreshProxy carries the SDK's refresh flag so the host can renew proxy
                    // settings before retrying.
                    if (transmissionResult.TransmissionAction == TransmissionActionResult.RetryLater)
                        return new TransmissionAction.RetryLater() { RefreshProxy = transmissionResult.RefreshPolicy };
                    else if (transmissionResult.TransmissionAction == TransmissionActionResult.ReRegisterAndRetry)
                    {
                        // The helper returns true only when it actually requested re-registration,
                        // which it allows when the stored time is unset or more than 24 hours old;
                        // only then is the new time stored, which throttles later requests. Either
                        // way the unit is retried later.
                        if (await DeviceReregisterHelper.ReregisterAsync(_dateTimePersistentStore.GetTimeInfo(DeviceReregisteredTimeKey), proxySetting))
                            _dateTimePersistentStore.SetTimeInfo(DeviceReregisteredTimeKey, DateTime.UtcNow);
                        return new TransmissionAction.RetryLater();
                    }
                }
                else
                {
                    _log?.Error("AstraTransmitter: TransmitDataAsync: Message upload failed.");
                }
                // Reached when the SDK gave no result, or a failed result whose action is neither
                // RetryLater nor ReRegisterAndRetry, so the unit is dropped.
                return new TransmissionAction.Ignore();
            }
            catch (Exception ex)
            {
                // Any thrown exception, including cancellation and the missing-metadata error from
                // the file upload path, becomes RetryLater rather than Ignore.
                _log?.Warning(ex, "TransmitDataAsync: An exception occurred while transiting the data.");
                return new TransmissionAction.RetryLater();
            }
        }

        /// <summary>
        /// Called by the TransmitterHost when the plugin is started normally or restarted following a failure
        /// </summary>
        protected override void OnPluginStart()
        {
            base.OnPluginStart();
            _log?.Info("AstraTransmitter: OnPluginStart");
        }

        /// <summary>
        /// Called by the TransmitterHost when the plugin is shut down normally
        /// </summary>
        protected override void OnPluginStop()
        {
            base.OnPluginStop();
            _log?.Info("AstraTransmitter: OnPluginStop");
        }
    }
}
