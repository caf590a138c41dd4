/*
 * Lists, reads and changes Dolby Vision picture modes through an app service, after checking the
 * monitor license with a native call. Each request opens its own AppServiceConnection, trying one
 * package first and a second if that fails. It sends one ValueSet and disposes the connection when
 * the call ends. A missing connection or a non-success response makes GetDataAsync return null and
 * SetSelectedModeAsync return false. GetDataAsync also turns any exception into a logged null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Torritix.UUE.VideoPlugin.Core.Services
{
    /// <summary>
    /// Dolby Vision Service to communicate with display settings and Dolby VIsion Modes
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DolbyVisionService : IDolbyVisionService
    {
        private readonly ILog _log;

        /// <summary>
        /// The service name stays the same for both packages; only the package family name changes
        /// on fallback.
        /// </summary>
        private const string DOLBY_APP_SERVICE_NAME = "com.dolby.dvappservice";
        private const string DOLBY_VISION_ACCESS_PFN = "DolbyLaboratories.DolbyVisionAccess_rz1tebttyb220";
        private const string DOLBY_VISION_PFN = "DolbyLaboratories.DolbyVisionHDR_rz1tebttyb220";
        private const string DV_COMMAND_GET_PICTURE_MODE = "GetPictureMode";
        private const string DV_COMMAND_SET_PICTURE_MODE = "SetPictureMode";
        private const string DV_COMMAND_GET_PICTURE_MODE_LIST = "GetPictureModeList";
        private const string DV_REQUEST_COMMAND = "Command";
        /// <summary>
        /// Mode-list keys are this prefix plus a 1-based index, e.g. Entry_1 to Entry_3 when Result
        /// is 3.
        /// </summary>
        private const string RESPONSE_ENTRY_PREFIX = "Entry_";
        private const string REQUEST_NAME_PREFIX = "DV_";
        private const string DV_REQUEST_DATA = "Data";
        private const string DV_RESPONSE_RESULT = "Result";
        private const string DV_RESPONSE_CURRENT = "Current";
        private const string DV_RESPONSE_STATUS = "Status";
        private const string DV_RESPONSE_STATUS_OK = "OK";

        /// <summary>
        /// Dolby Vision Service constructor
        /// </summary>
        public DolbyVisionService(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Checks if the Dolby Vision License is present
        /// </summary>
        /// <returns>Returns true if Dolby is licensed for the Device</returns>
        public bool IsDolbyLicense()
        {
            // Only NONE and NOT_MATCH count as unlicensed; every other status is treated as
            // licensed.
            var dvLicenseStatus = (DolbyVisionWin32.DVStatus)DolbyVisionWin32.GetMonitorLicense("");
            if ((dvLicenseStatus == DolbyVisionWin32.DVStatus.DV_LICENSE_NONE)
                || (dvLicenseStatus == DolbyVisionWin32.DVStatus.DV_LICENSE_NOT_MATCH))
            {
                _log.Warning($"Dolby Vision is not supported in this platform. Status: {dvLicenseStatus}");
                return false;
            }
            _log.Info($"Dolby Vision is supported. Status: {dvLicenseStatus}");
            return true;
        }

        /// <summary>
        /// Checks if Dolby VIsion Service is running already
        /// </summary>
        /// <returns>Returns true if App Dolby Vision is running</returns>
        public async Task<bool> IsRunningAsync()
        {
            // Check for Dolby VIsion License before connecting
            if (!IsDolbyLicense())
            {
                return false;
            }
            // The connection is opened only as a probe, and the using declaration closes it once
            // the result is known.
            using var serviceConnection = await GetServiceConnectionAsync();
            return serviceConnection != null;
        }

        /// <summary>
        /// Gets Dolby Vision Supported Modes and Current Mode Details
        /// </summary>
        public async Task<DolbyVisionData> GetDataAsync()
        {
            try
            {
                var message = new ValueSet
                {
                    { DV_REQUEST_COMMAND, DV_COMMAND_GET_PICTURE_MODE_LIST }
                };
                var response = await SendMessageAsync(message);
                if (response == null)
                    return null;

                var supportedModes = new List<string>();
                // Result holds the entry count and Current the selected mode; a missing key or
                // non-int value throws, is caught below and gives null.
                var numOfEntries = (int)response.Message[DV_RESPONSE_RESULT];
                var selectedMode = (int)response.Message[DV_RESPONSE_CURRENT];
                // The index is incremented inside the key expression, so with three entries the
                // loop reads Entry_1, Entry_2 and Entry_3, then stops at i = 3.
                for (var i = 0; i < numOfEntries;)
                {
                    // Only the text between the first and second underscore is kept: a value such
                    // as DV_Vivid gives Vivid, A_B_C gives B, and a value without an underscore
                    // throws.
                    var entryKey = response.Message[RESPONSE_ENTRY_PREFIX + ++i].ToString().Split('_')[1];
                    supportedModes.Add(entryKey);
                }

                return new DolbyVisionData(supportedModes, selectedMode);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error in GetDataAsync().");
            }
            return null;
        }

        /// <summary>
        /// Sets Selected Mode
        /// </summary>
        /// <returns>Return True/False for request status</returns>
        public async Task<bool> SetSelectedModeAsync(string name)
        {
            // A name taken from Modes is sent back as the DV_ prefix plus that name.
            var message = new ValueSet
            {
                { DV_REQUEST_COMMAND, DV_COMMAND_SET_PICTURE_MODE },
                { DV_REQUEST_DATA,  $"{REQUEST_NAME_PREFIX}{name}" }
            };
            // This method has no catch, so exceptions from connecting or sending reach the caller.
            var response = await SendMessageAsync(message);
            if (response == null)
            {
                return false;
            }

            // Any status other than the string OK, including a non-string value, yields false.
            return response.Message[DV_RESPONSE_STATUS] is DV_RESPONSE_STATUS_OK;
        }

        private async Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            using var serviceConnection = await GetServiceConnectionAsync();
            if (serviceConnection == null)
            {
                return null;
            }
            var response = await serviceConnection.SendMessageAsync(message);
            // A null response and every non-Success status both become null, so callers test one
            // value.
            return response?.Status is not AppServiceResponseStatus.Success ? null : response;
        }

        private async Task<AppServiceConnection> GetServiceConnectionAsync()
        {
            // The same object is reused for the fallback attempt, with only PackageFamilyName
            // changed.
            var dolbyService = new AppServiceConnection
            {
                AppServiceName = DOLBY_APP_SERVICE_NAME,
                PackageFamilyName = DOLBY_VISION_ACCESS_PFN
            };

            // Connect Dolby Service App
            var dvStatus = await dolbyService.OpenAsync();

            // Connect Dolby Vision Uwp if connection with Access Uwp not found.
            if (dvStatus is not AppServiceConnectionStatus.Success)
            {
                dolbyService.PackageFamilyName = DOLBY_VISION_PFN;
                dvStatus = await dolbyService.OpenAsync();
            }

            // The caller owns the returned connection and disposes it with using.
            return dvStatus is AppServiceConnectionStatus.Success ? dolbyService : null;
        }
    }
}
