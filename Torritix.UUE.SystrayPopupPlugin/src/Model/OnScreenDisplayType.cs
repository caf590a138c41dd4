namespace Torritix.UUE.SystrayPopupPlugin.Model
{
    /// <summary>
    /// On screen display types.
    /// </summary>
    public enum OnScreenDisplayType
    {
        /// <summary>
        /// Remove my background noise
        /// </summary>
        RemoveMyBackgroundNoise,
        /// <summary>
        /// Only VoiceQualityMonitoringOption and VoiceIsolationOption get the yes/no layout; the
        /// rest show title and description only.
        /// </summary>
        RemoveMyBackgroundNoiseAndVoiceIsolation,
        VoiceQualityMonitoring,
        /// <summary>
        /// Closing this type without answering is reported as "Yes".
        /// </summary>
        VoiceQualityMonitoringOption,
        VoiceQualityMonitoringConfirm,
        VoiceIsolationOption,
        VoiceIsolationOff
    }

}
