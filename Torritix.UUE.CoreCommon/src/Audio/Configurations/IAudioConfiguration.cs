namespace Torritix.UUE.CoreCommon.Audio.Configurations
{
    using Torritix.UUE.CoreCommon.Configurations;

    using System;

    /// <summary>Interface for audio configuration.</summary>
    public interface IAudioConfiguration : IConfiguration
    {
        /// <summary>Gets or sets the. the audio 3d enabled.</summary>
        ///
        /// <value>True if the audio 3d is enabled, false if not.</value>
        bool Audio3DEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [removemybackground noise is enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [removemybackground noise is enabled]; otherwise, <c>false</c>.
        /// </value>
        bool RemoveMyBackgroundNoiseEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [remove others background noise is enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [remove others background noise is enabled]; otherwise, <c>false</c>.
        /// </value>
        bool RemoveOthersBackgroundNoiseEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [voice isolation is enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [voice isolation is enabled]; otherwise, <c>false</c>.
        /// </value>
        bool VoiceIsolationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [voice quality monitoring is enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [voice quality monitoring is enabled]; otherwise, <c>false</c>.
        /// </value>
        bool VoiceQualityMonitoringEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [audio revive].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [audio revive]; otherwise, <c>false</c>.
        /// </value>
        bool AudioRevive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [audio midnight].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [audio midnight]; otherwise, <c>false</c>.
        /// </value>
        bool AudioMidnight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [jack notification popup enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [jack notification popup enabled]; otherwise, <c>false</c>.
        /// </value>
        bool JackNotificationPopupEnabled { get; set; }

        /// <summary>
        /// Gets or sets the telemetry monthly settings last sent date.
        /// </summary>
        /// <value>
        /// The audio telemetry monthly settings last sent date.
        /// </value>
        DateTime TelemetryMothlySettingsLastSentDate { get; set; }

        /// <summary>
        /// Gets or sets the audio voice monitoring minutes.
        /// </summary>
        /// <value>The audio voice monitoring minutes.</value>
        double AudioVoiceMonitoringMinutes { get; set; }

        /// <summary>
        /// Gets or sets the audio filtered noise minutes.
        /// </summary>
        /// <value>
        /// The audio filtered noise minutes.
        /// </value>
        double AudioFilteredNoiseMinutes { get; set; }

        /// <summary>
        /// Gets or sets the audio voice monitoring date.
        /// </summary>
        /// <value>
        /// The audio voice monitoring date.
        /// </value>
        DateTime AudioVoiceMonitoringDate { get; set; }

        /// <summary>
        /// Gets or sets the audio filtered noise date.
        /// </summary>
        /// <value>
        /// The audio filtered noise date.
        /// </value>
        DateTime AudioFilteredNoiseDate { get; set; }

        /// <summary>
        /// Kept with the two date fields below, this sets the span in days that telemetry counts
        /// are gathered over.
        /// </summary>
        int AudioTelemetryTimerInDays { get; set; }

        /// <summary>
        /// Telemetry state flags, stored apart from VoiceQualityMonitoringEnabled and the
        /// noise-removal flags above; the shown code does not tie them together.
        /// </summary>
        bool AudioTelemetryVoiceMonitoringState { get; set; }

        bool AudioTelemetryNoiseReductionState { get; set; }
    }
}
