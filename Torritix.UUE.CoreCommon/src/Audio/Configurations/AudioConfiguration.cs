/*
 * Exposes the Audio module's settings through IAudioConfiguration as plain bool, double, int and
 * DateTime properties. Each property reads and writes a static property of
 * AudioPersistConfiguration, so the instance holds no fields of its own and every
 * AudioConfiguration reads the same stored values. The getters return ConfigValue<T> where T is
 * expected, and the setters assign T where ConfigValue<T> is expected, which compiles only through
 * implicit conversions that ConfigValue<T> supplies in both directions.
 * GetInternalConfigurationType reports that persisted type to the ConfigurationBase override.
 */
using System;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.Audio.Configurations
{
    /// <summary>
    /// This class is the actual configuration information for the Audio module
    /// </summary>
    public class AudioConfiguration : ConfigurationBase, IAudioConfiguration
    {
        /// <summary>
        /// Public constant holding the name string for this module's configuration file.
        /// </summary>
        public const string FileName = "Audio.cfg";

        /// <summary>
        /// This property's name differs from the persisted entry it wraps, AudioEnabled, so a
        /// search for the stored key has to use the persisted name.
        /// </summary>
        public bool ModuleEnabled
        {
            get { return AudioPersistConfiguration.AudioEnabled; }
            set { AudioPersistConfiguration.AudioEnabled = value; }
        }

        /// <summary>
        /// The remaining flags follow the same one-to-one pattern, each forwarding to the persisted
        /// property of the same name.
        /// </summary>
        public Boolean Audio3DEnabled
        {
            get { return AudioPersistConfiguration.Audio3DEnabled; }
            set { AudioPersistConfiguration.Audio3DEnabled = value; }
        }

        public Boolean RemoveMyBackgroundNoiseEnabled
        {
            get { return AudioPersistConfiguration.RemoveMyBackgroundNoiseEnabled; }
            set { AudioPersistConfiguration.RemoveMyBackgroundNoiseEnabled = value; }
        }

        public Boolean RemoveOthersBackgroundNoiseEnabled
        {
            get { return AudioPersistConfiguration.RemoveOthersBackgroundNoiseEnabled; }
            set { AudioPersistConfiguration.RemoveOthersBackgroundNoiseEnabled = value; }
        }

        public Boolean VoiceIsolationEnabled
        {
            get { return AudioPersistConfiguration.VoiceIsolationEnabled; }
            set { AudioPersistConfiguration.VoiceIsolationEnabled = value; }
        }

        public Boolean VoiceQualityMonitoringEnabled
        {
            get { return AudioPersistConfiguration.VoiceQualityMonitoringEnabled; }
            set { AudioPersistConfiguration.VoiceQualityMonitoringEnabled = value; }
        }

        public Boolean AudioRevive
        {
            get { return AudioPersistConfiguration.AudioRevive; }
            set { AudioPersistConfiguration.AudioRevive = value; }
        }

        public Boolean AudioMidnight
        {
            get { return AudioPersistConfiguration.AudioMidnight; }
            set { AudioPersistConfiguration.AudioMidnight = value; }
        }

        public Boolean JackNotificationPopupEnabled
        {
            get { return AudioPersistConfiguration.JackNotificationPopupEnabled; }
            set { AudioPersistConfiguration.JackNotificationPopupEnabled = value; }
        }

        /// <summary>
        /// Another name mismatch: this wraps TelemetryMonthySettingsLastTimeStamp, so the public
        /// name and the stored key must be traced separately.
        /// </summary>
        public DateTime TelemetryMothlySettingsLastSentDate
        {
            get { return AudioPersistConfiguration.TelemetryMonthySettingsLastTimeStamp; }
            set { AudioPersistConfiguration.TelemetryMonthySettingsLastTimeStamp = value; }
        }

        /// <summary>
        /// The minute totals are stored as double, so fractional minutes are kept rather than
        /// rounded.
        /// </summary>
        public Double AudioVoiceMonitoringMinutes
        {
            get { return AudioPersistConfiguration.AudioVoiceMonitoringMinutes; }
            set { AudioPersistConfiguration.AudioVoiceMonitoringMinutes = value; }
        }

        public Double AudioFilteredNoiseMinutes
        {
            get { return AudioPersistConfiguration.AudioFilteredNoiseMinutes; }
            set { AudioPersistConfiguration.AudioFilteredNoiseMinutes = value; }
        }

        public DateTime AudioVoiceMonitoringDate
        {
            get { return AudioPersistConfiguration.AudioVoiceMonitoringDate; }
            set { AudioPersistConfiguration.AudioVoiceMonitoringDate = value; }
        }

        public DateTime AudioFilteredNoiseDate
        {
            get { return AudioPersistConfiguration.AudioFilteredNoiseDate; }
            set { AudioPersistConfiguration.AudioFilteredNoiseDate = value; }
        }

        /// <summary>
        /// Stored as an int count of days; AudioPersistConfiguration hands Get the value 1 for this
        /// entry.
        /// </summary>
        public int AudioTelemetryTimerInDays
        {
            get { return AudioPersistConfiguration.AudioTelemetryTimerInDays; }
            set { AudioPersistConfiguration.AudioTelemetryTimerInDays = value; }
        }

        /// <summary>
        /// This flag and AudioTelemetryNoiseReductionState are, with AudioEnabled, the only entries
        /// whose persisted getter hands Get true rather than false.
        /// </summary>
        public Boolean AudioTelemetryVoiceMonitoringState {
            get { return AudioPersistConfiguration.AudioTelemetryVoiceMonitoringState; }
            set { AudioPersistConfiguration.AudioTelemetryVoiceMonitoringState = value; }
        }

        public Boolean AudioTelemetryNoiseReductionState
        {
            get { return AudioPersistConfiguration.AudioTelemetryNoiseReductionState; }
            set { AudioPersistConfiguration.AudioTelemetryNoiseReductionState = value; }
        }

        /// <summary>
        /// Any property added to this class needs a matching static entry on the type returned
        /// here, because each property here only forwards to one.
        /// </summary>
        public override Type GetInternalConfigurationType()
        {
            return typeof(AudioPersistConfiguration);
        }
    }
}
