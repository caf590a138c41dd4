using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using System.Runtime.InteropServices;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CpsIfaces = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities
{
    /// <summary>
    /// This class contains the API functions used in conjunction with Control Vault Sensor
    /// </summary>
    internal class ControlVaultTelemetryBroadcom : IControlVaultTelemetry
    {
        #region DLL Dependencies and function declarations
        /// <summary>
        /// Calls into the native telemetry library go through this wrapper, which is created once
        /// per instance and uninitialized in the finalizer.
        /// </summary>
        private readonly IControlVaultTelemetryBroadcomApi _cvTelemetry;
        private readonly IDtpLog _log;
        /// <summary>
        /// The lock is static, so every instance in the process shares it and native calls never
        /// overlap across instances.
        /// </summary>
        private static readonly object _methodLock = new();
        /// <summary>
        /// The signature of this file in the system directory is checked before the library is
        /// initialized.
        /// </summary>
        private const string ControlVaultBroadcomLibraryName = "bcmBIPDll.dll";

        /// <summary>
        /// Is telemetry logging started by DTP.
        /// </summary>
        /// <remarks>
        /// This flag is needed to track multiple instances of DTP  running and starting and stopping telemetry logs
        /// </remarks>
        private bool _telemetryLoggingStartedByDtp = false;

        /// <summary>
        /// Is telemetry logging started by DTP.
        /// </summary>
        /// <remarks>
        /// This flag is needed to track multiple instances of DTP running and starting and stopping telemetry logs
        /// </remarks>
        public bool telemetryLoggingStartedByDtp => _telemetryLoggingStartedByDtp;

        /// <summary>
        /// result of initial support check
        /// </summary>
        private readonly bool _isSupported;

        /// <summary>
        /// Broadcom Vault Vendor Name
        /// </summary>
        public ControlVaultVendorName GetControlVaultVendorName()
        {
            return ControlVaultVendorName.Broadcom;
        }

        /// <summary>
        /// Minimum supported firmware version
        /// </summary>
        private readonly Version _minimumSupportedFirmwareVersion = new("5.13.10.0");
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Control Vault Telemetry
        /// </summary>
        /// <param name="log">Torritix DCF Logger</param>
        public ControlVaultTelemetryBroadcom(IDtpLog log)
        {
            _log = log;
            _cvTelemetry = new ControlVaultTelemetryBroadcomApi(_log);
            // Support is decided once here. Every public method afterwards trusts this cached
            // result and does not query the device again.
            _isSupported = CheckMinimumSupport();
        }

        /// <summary>
        /// Releases references
        /// </summary>
        ~ControlVaultTelemetryBroadcom()
        {
            // Runs on the finalizer thread, without taking the method lock.
            _cvTelemetry.Uninitialize();
        }
        #endregion

        #region Support/Version checks
        /// <summary>
        /// Check if the vault is supported
        /// </summary>
        private bool CheckMinimumSupport()
        {
            // Validate signature
            try
            {
                // Any signature failure disables support entirely, and the native library is then
                // never initialized by this instance.
                SignatureValidator.ValidateAnySignature(Path.Combine(Environment.SystemDirectory, ControlVaultBroadcomLibraryName));
            }
            catch (Exception ex)
            {
                _log.Debug("validate the signature failed: " + ex.Message);
                return false;
            }

            if (!_cvTelemetry.Initialize())
            {
                _log.Debug("Failure initializing the Broadcom Control Vault Telemetry");
                return false;
            }

            try
            {
                // A version string that does not parse comes back as null. Comparing null with a
                // Version gives false, so such firmware counts as unsupported.
                bool isSupportedFirmwareIsSupported = GetControlVaultFirmwareVersionInternal() >= _minimumSupportedFirmwareVersion;

                if (!isSupportedFirmwareIsSupported)
                {
                    _log.Debug("Failure initializing the Broadcom Control Vault Telemetry");
                }
                return isSupportedFirmwareIsSupported;
            }
            catch (Exception ex)
            {
                _log.Debug("supported version check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Determines whether Control Vault telemetry is supported on current platform/firmware versions.
        /// </summary>
        /// <returns>True, if support. False, if not supported.</returns>
        public bool IsSupported()
        {
            return _isSupported;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Get Control Vault Firmware Version
        /// </summary>
        public string GetControlVaultFirmwareVersion()
        {
            lock (_methodLock)
            {
                if (!IsSupported())
                {
                    throw new NotSupportedException($"Control Vault Telemetry ({GetControlVaultVendorName()}) is not supported on this platform");
                }

                Version cvFirmwareVersion = GetControlVaultFirmwareVersionInternal();

                return cvFirmwareVersion?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Retrieve control vault firmware version
        /// </summary>
        private Version GetControlVaultFirmwareVersionInternal()
        {
            // 128 bytes is passed to the native call as the buffer size. The buffer is pinned so
            // the native side can write into it by address.
            byte[] managedArrayBroadcom = new byte[128];
            GCHandle handleBroadcom = GCHandle.Alloc(managedArrayBroadcom, GCHandleType.Pinned);
            string cvFirmwareVersion = string.Empty;

            try
            {
                // This step gets the empty char array memory location to fill in the firmware version
                if (!_cvTelemetry.GetControlVaultFirmwareVersion(128, handleBroadcom.AddrOfPinnedObject()))
                {
                    throw new DtpException("GetControlVaultFirmwareVersion failed");
                }
                // Only the bytes up to the first zero are used. If no zero is present, all 128
                // bytes are decoded.
                cvFirmwareVersion = Encoding.ASCII.GetString(managedArrayBroadcom.TakeWhile(x => x != 0).ToArray());

                _log.Debug($"Control Vault firmware version ({GetControlVaultVendorName()}): {cvFirmwareVersion}");
                try
                {
                    return new Version(cvFirmwareVersion);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"invalid version string : {cvFirmwareVersion}");
                    // Callers get null instead of an exception here. The public method turns null
                    // into an empty string.
                    return null;
                }
            }
            finally
            {
                // The handle is freed on every path, including the throw above, so the array is
                // never left pinned.
                handleBroadcom.Free();
            }
        }

        /// <summary>
        /// Read Telemetry Data Logs
        /// </summary>
        /// <returns>List of Telemetry Records</returns>
        public (List<ControlVaultTelemetryData> telemetryData, bool isBufferOverflow) ReadTelemetryData()
        {
            lock (_methodLock)
            {
                if (!IsSupported())
                {
                    throw new NotSupportedException($"Control Vault Telemetry ({GetControlVaultVendorName()}) is not supported on this platform");
                }

                // Buffer of 102400 bytes, which holds up to 6400 records of 16 bytes. The native
                // call overwrites the length with the number of bytes it actually wrote.
                byte[] resultsManagedBroadcom = new byte[1024 * 100];
                GCHandle results = GCHandle.Alloc(resultsManagedBroadcom, GCHandleType.Pinned);
                byte isBufferOverflownBroadcom = 0;
                uint readBufferLengthBroadcom = 1024 * 100;
                List<ControlVaultTelemetryData> telemetryDataList = new();

                try
                {
                    if (!_cvTelemetry.ReadTelemetryData(results.AddrOfPinnedObject(), ref readBufferLengthBroadcom, ref isBufferOverflownBroadcom))
                    {
                        throw new DtpException("ReadTelemetryData failed");
                    }

                    // Integer division drops any partial trailing record. For example, 40 bytes
                    // gives 2 records and the last 8 bytes are ignored.
                    uint totalRecords = readBufferLengthBroadcom / 16; // 16 is the size of the td_cv_telemetry_data struct
                    _log.Trace($"Start reading Telemetry logs. Read Data Length: {readBufferLengthBroadcom}\tIs Buffer Overflown: {isBufferOverflownBroadcom}, Total Records: {totalRecords}");
                    // Start parsing the buffer to get a list of Telemetry logs
                    for (uint i = 0; i < totalRecords; i++)
                    {
                        int offset = ((int)i * 16);
                        // The payload starts at byte 5, which overlaps the last byte of the 6-byte
                        // header.
                        int readDataStartIndex = offset + 5; // 5 is the offset for Read Data in the struct

                        // Using Marshal actually copies the sequential array values into structure.
                        // Using this gives you 6 byte array but using marshal and casting it to structure will give the actual packaging values.
                        cv_telemetry_data_fields cvRecordBroadcom = Marshal.PtrToStructure<cv_telemetry_data_fields>(results.AddrOfPinnedObject() + offset);
                        // TryParse accepts any numeric string, so undefined values from 8 to 63
                        // still parse. Those reach the default branch rather than this one.
                        if (!Enum.TryParse(Convert.ToString(cvRecordBroadcom.RecordType), out TELEMETRY_RECORD_TYPES recordTypeBroadcom))
                        {
                            _log.Error($"Record# {i}: ***** INVALID LOG ***** ! type value = {recordTypeBroadcom}\n");
                            continue;
                        }

                        // Seconds are dropped even though the header decodes them. A day or month
                        // of zero, or any out-of-range field, makes this constructor throw, and
                        // the exception escapes the whole read.
                        var timestamp = new DateTimeOffset(year: cvRecordBroadcom.Year,
                                                            month: cvRecordBroadcom.Month,
                                                            day: cvRecordBroadcom.Day,
                                                            hour: cvRecordBroadcom.Hour,
                                                            minute: cvRecordBroadcom.Minute,
                                                            second: 0,
                                                            offset: TimeSpan.Zero); // time in UTC

                        switch (recordTypeBroadcom)
                        {
                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_FP_ENROLL:
                                td_cv_telemetry_data_fp_enroll cvtdFpEnrollDataBroadcom = Marshal.PtrToStructure<td_cv_telemetry_data_fp_enroll>(results.AddrOfPinnedObject() + readDataStartIndex);
                                _log.Trace($"Record# {i}: FP ENROLL: Time: {timestamp}, fpSensorType: {cvtdFpEnrollDataBroadcom.SensorType}," +
                                 $" templateSize: {cvtdFpEnrollDataBroadcom.TemplateSize}, fingerCountDuringEnrollment: {cvtdFpEnrollDataBroadcom.FingerCountDuringEnrollment}, enrollStatus: {cvtdFpEnrollDataBroadcom.EnrollStatus}");
                                telemetryDataList.Add(cvtdFpEnrollDataBroadcom.ToRecord(timestamp));
                                break;

                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_FP_AUTH_RESULT:
                                cv_telemetry_data_fp_auth cvFpAuthBroadcom = Marshal.PtrToStructure<cv_telemetry_data_fp_auth>(results.AddrOfPinnedObject() + readDataStartIndex);
                                _log.Trace($"Record# {i}: FP AUTH: Time: {timestamp}, fpSensorType: {cvFpAuthBroadcom.SensorType}, " +
                                 $"fpAuthResult: {cvFpAuthBroadcom.AuthResult}");
                                telemetryDataList.Add(cvFpAuthBroadcom.ToRecord(timestamp));
                                break;

                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_FP_AUTH_PERFORMANCE:
                                cv_telemetry_data_fp_performance cvFingerPerformanceBroadcom = Marshal.PtrToStructure<cv_telemetry_data_fp_performance>(results.AddrOfPinnedObject() + readDataStartIndex);
                                _log.Trace($"Record# {i}:  FP PERF: Time: {timestamp}, fpSensorType: {cvFingerPerformanceBroadcom.SensorType}, " +
                                 $"noFingersMatched: {cvFingerPerformanceBroadcom.NoFingersMatched}, timeToReadFinger: {cvFingerPerformanceBroadcom.TimeToReadFinger}, timeToProcessSample: {cvFingerPerformanceBroadcom.TimeToProcessSample}, " +
                                 $"timeToMatchSampleAgainstAllTemplates: {cvFingerPerformanceBroadcom.TimeToMatchSampleAgainstAllTemplates}");
                                telemetryDataList.Add(cvFingerPerformanceBroadcom.ToRecord(timestamp));
                                break;

                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_FEATURES_ENABLED:
                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_HEALTH_STATUS:
                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_FW_VERSION:
                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_CTSC_USAGE:
                            case TELEMETRY_RECORD_TYPES.CV_RECTYPE_CLSC_USAGE:
                            // Record types without a payload struct here are logged and skipped.
                            // They are never returned to callers.
                            default:
                                _log.Error($"Record# {i}: ***** record type is not supported by DTP. Type value = {recordTypeBroadcom}");
                                break;
                        }
                    }
                }
                finally
                {
                    results.Free();
                }
                // Only a nonzero byte from the native call is reported as an overflow.
                return (telemetryDataList, isBufferOverflownBroadcom != 0);
            }
        }

        /// <summary>
        /// Start Telemetry Logging
        /// </summary>
        public void StartTelemetryLogs()
        {
            lock (_methodLock)
            {
                if (!IsSupported())
                {
                    throw new NotSupportedException($"Control Vault Telemetry ({GetControlVaultVendorName()}) is not supported on this platform");
                }

                // A repeated start is only logged. The native start is still called again.
                if (_telemetryLoggingStartedByDtp)
                {
                    _log.Error("StartTelemetryLogs: Control Vault Telemetry is already started by DTP");
                }

                // The flag only ever reflects the result of the latest start, so a failed start
                // clears it before the throw.
                _telemetryLoggingStartedByDtp = _cvTelemetry.StartTelemetryLogs();
                if (!_telemetryLoggingStartedByDtp)
                {
                    throw new DtpException("StartTelemetryLogs failed");
                }
            }
        }

        /// <summary>
        /// Stop Telemetry Logging
        /// </summary>
        public void StopTelemetryLogs()
        {
            lock (_methodLock)
            {
                if (!IsSupported())
                {
                    throw new NotSupportedException($"Control Vault Telemetry ({GetControlVaultVendorName()}) is not supported on this platform");
                }

                // Stop is still attempted even when this instance did not start logging. The flag
                // is cleared only after a successful native stop.
                if (!_telemetryLoggingStartedByDtp)
                {
                    _log.Error("StopTelemetryLogs: Control Vault Telemetry is not started by DTP");
                }

                if (!_cvTelemetry.StopTelemetryLogs())
                {
                    throw new DtpException("StopTelemetryLogs failed");
                }
                _telemetryLoggingStartedByDtp = false;
            }
        }
        #endregion

        #region type and enum declarations

        #region General Fields
        /// <summary>
        /// Enumerated Record Type
        /// </summary>
        public enum TELEMETRY_RECORD_TYPES : byte
        {
            CV_RECTYPE_FEATURES_ENABLED = 0x0,     /**< Features Enabled       */
            CV_RECTYPE_HEALTH_STATUS = 0x1,        /**< Health Status          */
            CV_RECTYPE_FW_VERSION = 0x2,        /**< Firmware Version       */
            CV_RECTYPE_FP_ENROLL = 0x3,        /**< FP Enroll              */
            CV_RECTYPE_FP_AUTH_RESULT = 0x4,        /**< FP Auth Result         */
            CV_RECTYPE_FP_AUTH_PERFORMANCE = 0x5,        /**< FP Auth Performance    */
            CV_RECTYPE_CTSC_USAGE = 0x6,        /**< CTS Stats              */
            CV_RECTYPE_CLSC_USAGE = 0x7,        /**< CLSC Stats             */
        }


        /// <summary>
        /// cv_telemetry_data_fields is the generic header of a telemetry record and contains the Tag (with the record type) and the packed date and time
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 6)]
        public struct cv_telemetry_data_fields
        {
            /// <summary>
            /// Tag occupies bytes 0 and 1, and DateAndTime occupies bytes 1 to 4, so the two fields
            /// share byte 1. The struct is little-endian, so RecordType comes from the low 6 bits
            /// of byte 0.
            /// </summary>
            [FieldOffset(0)]
            public ushort Tag;
            [FieldOffset(1)]
            public uint DateAndTime;
            /// <summary>
            /// Packed bit layout of DateAndTime: day in bits 0-4, month in bits 5-8, year minus
            /// 2000 in bits 9-14, hour in bits 15-19, minute in bits 20-25, and seconds divided by
            /// 2 in bits 26-31.
            /// </summary>
            public readonly byte Day => (byte)(DateAndTime & 0x1F);
            public readonly byte Month => (byte)((DateAndTime >> 5) & 0xF);
            /// <summary>
            /// Six bits limit the year to the range 2000 to 2063.
            /// </summary>
            public readonly int Year => (int)((DateAndTime >>> 9) & 0x3F) + 2000;
            public readonly byte Hour => (byte)((DateAndTime >> 15) & 0x1F);
            public readonly byte Minute => (byte)((DateAndTime >> 20) & 0x3F);
            /// <summary>
            /// The field stores seconds in 2-second steps, so a raw value of 7 gives 14 seconds.
            /// </summary>
            public readonly int Second => (int)((DateAndTime >>> 26) & 0x3F) * 2;
            public readonly byte RecordType => (byte)(Tag & 0x3F);
        }
        #endregion

        #region FP Enroll
        /// <summary>
        /// Explicit offsets keep this struct packed. TemplateSize starts at the unaligned byte 1,
        /// and the total size matches the 7 native bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 7)]
        public struct td_cv_telemetry_data_fp_enroll
        {
            [FieldOffset(0)]
            public TELEMETRY_FP_TYPES SensorType;      /*< Type of SIS used by CV: FP or GF */
            [FieldOffset(1)]
            public uint TemplateSize;   /*< Template Size in number of bytes  */
            [FieldOffset(5)]
            public byte FingerCountDuringEnrollment;    /*< Number of fingerprints included in the Template */
            [FieldOffset(6)]
            public TELEMETRY_FP_ENROLL_RESULT EnrollStatus;
        }

        #endregion

        #region FP Auth
        [StructLayout(LayoutKind.Explicit, Size = 2)]
        public struct cv_telemetry_data_fp_auth
        {
            [FieldOffset(0)]
            public TELEMETRY_FP_TYPES SensorType;      /*< Type of SIS used by CV: FP or GF */
            [FieldOffset(1)]
            public TELEMETRY_FP_AUTH_RESULT AuthResult;     /*< Fingerprint Auth Result  */
        }
        #endregion

        #region FP Performance
        /// <summary>
        /// The 10-byte payload, starting at offset 5 of a record, ends at byte 15. That is the last
        /// byte of the 16-byte record stride.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 10)]
        public struct cv_telemetry_data_fp_performance
        {
            [FieldOffset(0)]
            public TELEMETRY_FP_TYPES SensorType;      /*< Type of SIS used by CV: FP or GF */
            [FieldOffset(1)]
            public byte NoFingersMatched;   /*< Number of fingers that matched   */
            [FieldOffset(2)]
            public ushort TimeToReadFinger;   /*< Time to read finger in ms          */
            [FieldOffset(4)]
            public ushort TimeToProcessSample;    /*< Time to process finger in ms    */
            [FieldOffset(6)]
            public uint TimeToMatchSampleAgainstAllTemplates;   /*< Time to match samples against templates in (ms) */
        }
        #endregion

        #endregion
    }
}
