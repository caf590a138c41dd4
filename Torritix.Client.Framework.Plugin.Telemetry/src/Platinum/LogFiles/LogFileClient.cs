/*
 * Static wrapper around one IPlatinumClientSdk, used to upload text log files. Initialize must run
 * before any upload, because both upload methods call the stored client directly. It can also
 * subscribe a handler to the SDK's transmission status event, which Dispose removes again. Folder
 * uploads send each top-level file in turn and collect the returned transmission ids.
 */
using Torritix.Obviria.Logger;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.TechHub.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Identifier = Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    internal class LogFileClient
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogFileClient));
        private static IPlatinumClientSdk _Client;
        private static EventHandler<TransmissionUpdatedEventArgs> _TransmissionUpdated;

        public static async Task<Identifier.TransmissionId> UploadTextLogFileAsync(
            string path,
            List<KeyValuePair<string, string>> pairs,
            DataClassificationId dataClassificationId = DataClassificationId.Diagnostic)
        {
            return await _Client.UploadTextLogFileAsync(path, pairs, dataClassificationId);
        }

        /// <summary>
        /// Subdirectories are not walked, and files go one at a time in GetFiles order. An
        /// exception from any upload propagates and drops the ids gathered so far, and an empty
        /// folder yields an empty list.
        /// </summary>
        public static async Task<List<Identifier.TransmissionId>> UploadTextLogFolderAsync(
            string path,
            List<KeyValuePair<string, string>> pairs,
            DataClassificationId dataClassificationId = DataClassificationId.Diagnostic)
        {
            var transmissionIdList = new List<Identifier.TransmissionId>();
            var directory = new DirectoryInfo(path);
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                var transmissionId = await _Client.UploadTextLogFileAsync(file.FullName, pairs, dataClassificationId);
                transmissionIdList.Add(transmissionId);

            }
            return transmissionIdList;
        }

        /// <summary>
        /// Calling this again replaces the client. A null handler subscribes nothing and leaves any
        /// handler stored by an earlier call in place, so Dispose may still remove that one.
        /// </summary>
        public static void Initialize(IPlatinumClientSdk platinumClientSdk, Action<object, TransmissionUpdatedEventArgs> transmissionUpdatedHandler)
        {
            _Client = platinumClientSdk;

            if (transmissionUpdatedHandler != null)
            {
                // Wraps the Action's Invoke as an EventHandler and keeps this one delegate
                // instance, so the same instance can later be unsubscribed.
                _TransmissionUpdated = transmissionUpdatedHandler.Invoke;
            }

            if (_Client != null && transmissionUpdatedHandler != null)
            {
                _Client.TransmissionStatusUpdated += _TransmissionUpdated;
            }

            _Logger.Info("File event system initialized.");
        }

        /// <summary>
        /// Removes only the stored handler; the client itself is kept and not disposed.
        /// </summary>
        public static void Dispose()
        {
            if (_Client != null && _TransmissionUpdated != null)
                _Client.TransmissionStatusUpdated -= _TransmissionUpdated;
        }
    }
}
