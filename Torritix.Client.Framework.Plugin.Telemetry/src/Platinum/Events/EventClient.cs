using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.TechHub.Common;
using Identifier = Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events
{
    /// <summary>
    /// Static wrapper over the shared Platinum SDK client for usage events, the one-time ping and the heartbeat,
    /// as LogFileClient is for log files. Initialize must run before any event is sent.
    /// </summary>
    internal static class EventClient
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EventClient));
        private static IPlatinumClientSdk _Client;
        private static EventHandler<TransmissionUpdatedEventArgs> _TransmissionUpdated;

        public static Task<Identifier.TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassificationId = DataClassificationId.Public)
        {
            return _Client.LogEventAsync(eventTag, dataClassificationId);
        }

        public static Task<Identifier.TransmissionId> LogEventWithStringValueAsync(string eventTag, string eventValue, DataClassificationId dataClassificationId = DataClassificationId.Public)
        {
            return _Client.LogEventAsync(eventTag, eventValue, dataClassificationId);
        }

        public static Task<Identifier.TransmissionId> LogEventWithKeyValueAsync(string eventTag, List<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassificationId = DataClassificationId.Public)
        {
            return _Client.LogEventAsync(eventTag, eventValue, dataClassificationId);
        }

        public static Task<Identifier.TransmissionId> OneTimePingAsync(DataClassificationId dataClassificationId = DataClassificationId.Public)
        {
            return _Client.OneTimePingAsync(dataClassificationId);
        }

        public static Task<Identifier.TransmissionId> HeartbeatAsync(DataClassificationId dataClassificationId = DataClassificationId.Public)
        {
            return _Client.HeartbeatAsync(dataClassificationId);
        }

        public static void Initialize(IPlatinumClientSdk platinumClientSdk, Action<TransmissionUpdatedEventArgs> transmissionUpdatedHandler)
        {
            _Client = platinumClientSdk;
            if (_Client != null && transmissionUpdatedHandler != null)
            {
                _TransmissionUpdated = (sender, args) => transmissionUpdatedHandler(args);
                _Client.TransmissionStatusUpdated += _TransmissionUpdated;
            }

            _Logger.Info("Event system initialized.");
        }

        public static void Dispose()
        {
            if (_Client != null && _TransmissionUpdated != null)
            {
                _Client.TransmissionStatusUpdated -= _TransmissionUpdated;
            }
        }
    }
}
