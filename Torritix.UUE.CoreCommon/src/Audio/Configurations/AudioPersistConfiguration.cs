/*
 * Holds the Audio module's persisted settings as static ConfigValue<T> properties on a Config<T>
 * subclass that passes itself as the type argument. Each getter calls the inherited Get with a
 * value and a key string equal to the property name, and each setter calls Set with that same key,
 * so a getter and setter pair address one entry. The class is internal and sealed, so only code in
 * this assembly, such as AudioConfiguration, which forwards to all of these entries, can use it.
 */
using System;
using Torritix.Obviria.Configuration;

namespace Torritix.UUE.CoreCommon.Audio.Configurations
{
    /// <summary>
    /// This class provides simple persistent configurations for the Audio module
    /// </summary>
    internal sealed class AudioPersistConfiguration : Config<AudioPersistConfiguration>
    {
        /// <summary>
        /// Get receives true here, as it does for the two telemetry state entries at the end, while
        /// every other flag passes false.
        /// </summary>
        public static ConfigValue<bool> AudioEnabled
        {
            get { return Get(true, "AudioEnabled"); }
            set { Set(value, "AudioEnabled"); }
        }

        public static ConfigValue<bool> Audio3DEnabled
        {
            get { return Get(false, "Audio3DEnabled"); }
            set { Set(value, "Audio3DEnabled"); }
        }

        public static ConfigValue<bool> RemoveMyBackgroundNoiseEnabled
        {
            get { return Get(true, "RemoveMyBackgroundNoiseEnabled"); }
            set { Set(value, "RemoveMyBackgroundNoiseEnabled"); }
        }

        /// <summary>
        /// Declaration order here differs from AudioConfiguration; each property is matched by
        /// name, not by position.
        /// </summary>
        public static ConfigValue<Boolean> VoiceIsolationEnabled
        {
            get { return Get(false, "VoiceIsolationEnabled"); }
            set { Set(value, "VoiceIsolationEnabled"); }
        }

        public static ConfigValue<Boolean> RemoveOthersBackgroundNoiseEnabled
        {
            get { return Get(false, "RemoveOthersBackgroundNoiseEnabled"); }
            set { Set(value, "RemoveOthersBackgroundNoiseEnabled"); }
        }

        public static ConfigValue<Boolean> VoiceQualityMonitoringEnabled
        {
            get { return Get(false, "VoiceQualityMonitoringEnabled"); }
            set { Set(value, "VoiceQualityMonitoringEnabled"); }
        }

        public static ConfigValue<Boolean> AudioRevive
        {
            get { return Get(false, "AudioRevive"); }
            set { Set(value, "AudioRevive"); }
        }

        public static ConfigValue<Boolean> AudioMidnight
        {
            get { return Get(false, "AudioMidnight"); }
            set { Set(value, "AudioMidnight"); }
        }

        public static ConfigValue<Boolean> JackNotificationPopupEnabled
        {
            get { return Get(false, "JackNotificationPopupEnabled"); }
            set { Set(value, "JackNotificationPopupEnabled"); }
        }

        /// <summary>
        /// The key string is used exactly as written in both the getter and the setter, so a change
        /// to it must be made in both places or reads and writes would address different keys.
        /// </summary>
        public static ConfigValue<DateTime> TelemetryMonthySettingsLastTimeStamp
        {
          get { return Get(DateTime.MinValue, "TelemetryMonthySettingsLastTimeStamp"); }
          set  { Set(value, "TelemetryMonthySettingsLastTimeStamp"); }
        }

        /// <summary>
        /// Both minute totals pass 0.0 to Get, a double literal that matches the
        /// ConfigValue&lt;Double&gt; type.
        /// </summary>
        public static ConfigValue<Double> AudioVoiceMonitoringMinutes
        {
            get { return Get(0.0, "AudioVoiceMonitoringMinutes"); }
            set { Set(value, "AudioVoiceMonitoringMinutes"); }
        }

        public static ConfigValue<Double> AudioFilteredNoiseMinutes
        {
            get { return Get(0.0, "AudioFilteredNoiseMinutes"); }
            set { Set(value, "AudioFilteredNoiseMinutes"); }
        }

        /// <summary>
        /// The two date entries, like the telemetry timestamp above, pass DateTime.MinValue to Get.
        /// </summary>
        public static ConfigValue<DateTime> AudioVoiceMonitoringDate
        {
            get { return Get(DateTime.MinValue, "AudioVoiceMonitoringDate"); }
            set { Set(value, "AudioVoiceMonitoringDate"); }
        }

        public static ConfigValue<DateTime> AudioFilteredNoiseDate
        {
            get { return Get(DateTime.MinValue, "AudioFilteredNoiseDate"); }
            set { Set(value, "AudioFilteredNoiseDate"); }
        }

        /// <summary>
        /// The only Int32 entry; Get receives the int literal 1 with this key.
        /// </summary>
        public static ConfigValue<Int32> AudioTelemetryTimerInDays
        {
            get { return Get(1, "AudioTelemetryTimerInDays"); }
            set { Set(value, "AudioTelemetryTimerInDays"); }
        }

        /// <summary>
        /// Get receives true for this telemetry state, as it does for the noise reduction state
        /// below.
        /// </summary>
        public static ConfigValue<bool> AudioTelemetryVoiceMonitoringState {
            get { return Get(true, "AudioTelemetryVoiceMonitoringState"); }
            set { Set(value, "AudioTelemetryVoiceMonitoringState"); }
        }

        public static ConfigValue<bool> AudioTelemetryNoiseReductionState
        {
            get { return Get(true, "AudioTelemetryNoiseReductionState"); }
            set { Set(value, "AudioTelemetryNoiseReductionState"); }
        }      
    }
}
