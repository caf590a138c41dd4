/*
 * Turns the three fingerprint structures that ControlVaultTelemetryBroadcom.ReadTelemetryData
 * decodes into the common ControlVaultTelemetryData record, each tagged with its record type and
 * carrying a typed payload. The caller supplies the timestamp, which ReadTelemetryData builds from
 * the record header with seconds fixed at 0 and a zero UTC offset.
 */
using System;
using CpsIfaces = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities
{
    internal static class TelemetryExtensionMethods
    {
        #region FP Enroll

        /// <summary>
        /// Tags the record FpEnroll and copies all four enroll fields unchanged into the payload.
        /// </summary>
        public static CpsIfaces.ControlVaultTelemetryData ToRecord(this ControlVaultTelemetryBroadcom.td_cv_telemetry_data_fp_enroll data, DateTimeOffset timestamp)
        {
            return new CpsIfaces.ControlVaultTelemetryData(CpsIfaces.ControlVaultTelemetryRecordType.FpEnroll, new CpsIfaces.FingerprintEnrollData()
            {
                Timestamp = timestamp,
                FingerprintSensorType = data.SensorType,
                TemplateSize = data.TemplateSize,
                FingerCountDuringEnrollment = data.FingerCountDuringEnrollment,
                EnrollStatus = data.EnrollStatus
            });
        }

        #endregion

        #region FP Auth

        /// <summary>
        /// Tags the record FpAuthenticationResult; only sensor type and result carry over, as the
        /// auth struct holds just those two bytes.
        /// </summary>
        public static CpsIfaces.ControlVaultTelemetryData ToRecord(this ControlVaultTelemetryBroadcom.cv_telemetry_data_fp_auth data, DateTimeOffset timestamp)
        {
            return new CpsIfaces.ControlVaultTelemetryData(CpsIfaces.ControlVaultTelemetryRecordType.FpAuthenticationResult, new CpsIfaces.FingerprintAuthenticationResult()
            {

                Timestamp = timestamp,

                FingerprintSensorType = data.SensorType,
                AuthenticationResult = data.AuthResult
            });
        }

        #endregion

        #region FP Performance

        /// <summary>
        /// Tags the record FpAuthenticationPerformance; the three timing fields are copied without
        /// conversion, so the payload keeps the units the firmware wrote.
        /// </summary>
        public static CpsIfaces.ControlVaultTelemetryData ToRecord(this ControlVaultTelemetryBroadcom.cv_telemetry_data_fp_performance data, DateTimeOffset timestamp)
        {
            return new CpsIfaces.ControlVaultTelemetryData(CpsIfaces.ControlVaultTelemetryRecordType.FpAuthenticationPerformance, new CpsIfaces.FingerprintAuthenticationPerformance()
            {
                Timestamp = timestamp,

                FingerprintSensorType = data.SensorType,
                NoFingersMatched = data.NoFingersMatched,
                TimeToReadFinger = data.TimeToReadFinger,
                TimeToProcessSample = data.TimeToProcessSample,
                TimeToMatchSampleAgainstAllTemplates = data.TimeToMatchSampleAgainstAllTemplates
            });
        }
        #endregion
    }
}
