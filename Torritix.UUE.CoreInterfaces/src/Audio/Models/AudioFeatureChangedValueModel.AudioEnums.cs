using System;

namespace Torritix.UUE.CoreInterfaces.Audio.Models
{
    /// <summary>
    /// Audio service specific enums
    /// </summary>
    public enum AudioFeatureType
    {
        /// <summary>
        /// default value in Observer.
        /// </summary>
        NotSet = -1,

        // Note: Do not change the order of these values as it is in sync with ADC
        /// <summary>
        /// audio master power state on or off bool value
        /// </summary>
        GlobalPower = 0,

        /// <summary>
        /// 31Hz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ31 = 1,

        /// <summary>
        /// 63Hz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ63 = 2,

        /// <summary>
        /// 125Hz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ125 = 3,

        /// <summary>
        /// 250Hz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ250 = 4,

        /// <summary>
        /// 500Hz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ500 = 5,

        /// <summary>
        /// 1KHz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ1K = 6,

        /// <summary>
        /// 2KHz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ2K = 7,

        /// <summary>
        /// 4KHz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ4K = 8,

        /// <summary>
        /// 8KHz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ8K = 9,

        /// <summary>
        /// 16KHz equalizer band value
        /// <para>Min= 21   Def=-3   Max= 21 - int value</para>
        /// </summary>
        AudioEQ16K = 10,

        /// <summary>
        /// audio nx power state on or off bool value
        /// </summary>
        NXPower = 11,

        /// <summary>
        /// NX OS enabled state
        /// </summary>
        IsNXOSEnabled = 12,

        /// <summary>
        /// On or off state for Voice Isolation feature. 
        /// </summary>
        RemoveMyBackgroundNoise = 13,

        /// <summary>
        /// On or off state for others Voice Isolation feature
        /// NOTE: need to ensure "RemoveMyBackgroundNoise" and "GlobalRemoveOthersBackgroundNoise" are mutually exclusive.
        /// </summary>
        GlobalRemoveOthersBackgroundNoise = 14,

        /// <summary>
        /// Determine not to show jack sensor dialog
        /// </summary>
        DoNotShowJackSenseDialog = 15,

        /// <summary>
        /// true if the feature is supported by current configuration        
        /// </summary>
        IsRemoveMyBackgroundNoiseSupported = 16,

        /// <summary>
        /// true if the feature is supported by current configuration
        /// </summary>
        IsRemoveOthersBackgroundNoiseSupported = 17,

        /// <summary>
        /// Off: 1, On: 2
        /// </summary>
        DefaultDeviceState = 18,

        /// <summary>
        /// Start Recording for Solo
        /// </summary>
		StartSoloModeRecording = 19,

        /// <summary>
        /// Stop Recording for Solo
        /// </summary>
		StopSoloModeRecording = 20,

        /// <summary>
        /// Is Solo Recording going
        /// </summary>
		IsSoloModeRecording = 21,

        //Track Camera
        /// <summary>
        /// On or off state for Camera Tracking
        /// </summary>
		TrackCamera = 22,

        /// <summary>
        /// On or off state for AudioNoiseRider
        /// </summary>
		AudioNoiseRider = 23,

        /// <summary>
        /// bool value of true or false
        /// </summary>
		IsDynamicVolumeCanBeEnabled = 24,

        /// <summary>
        /// Dynamic Volume Boost, minimum is -3, default is 0, maximum is 3
        /// </summary>
        DynamicVolumeBoost = 25,

        /// <summary>
        /// The first Voip session is ended
        /// </summary>
        FirstVoipSessionEnded = 26,

        /// <summary>
        /// Device analog Mic is connected while bypass voice signature enabled
        /// </summary>
        AnalogMicConnectedNoVoiceSignature = 27,

        /// <summary>
        /// Device digital mic is connected while bypass voice signature enabled
        /// </summary>
        DigitalMicConnectedNoVoiceSignature = 28,

        /// <summary>
        /// solo mode recording is stopped
        /// </summary>
        SoloModeRecordingStopped = 29,

        /// <summary>
        /// e AudioSvcSubroutine.Audio_VoiceEnrollmentCompleteFunction = 20.
        /// </summary>
        EnrollmentFinalResult = 30,

        /// <summary> true if the feature is supported by current configuration </summary>
        IsNXPowerCanBeEnabled = 31,

        /// <summary> true if the feature is supported by current configuration </summary>
        IsCameraTrackingCanBeEnabled = 32,

        /// <summary>
        /// Carries no doc comment; the name alone says it reports whether the Neural360 feature may
        /// be turned on under the current configuration.
        /// </summary>
        IsNeural360CanBeEnabled = 33,

        /// <summary>
        /// bool
        /// </summary>
        IsHeadTrackerEnabled = 34,
        /// <summary>
        /// integer, -1, 0, 1
        /// </summary>
        NxSweetSpot = 35,

        /// <summary>
        /// bool
        /// </summary>
        Neural360Power = 36,

        /// <summary>
        /// string
        /// </summary>
        NXPreset = 37,

        /// <summary>
        /// events from uii dll to Framework
        /// </summary>
        NxParameterChanged = 38,

        /// <summary> intensity, int value, min:1, max: 7 </summary>
        AudioQuavaviaBass = 39,

        /// <summary> like AudioQuavavia control, an integer value </summary>
        AudioDetails = 40,

        /// <summary> enhanced loudness intensity, int value, min:0, max: 20</summary>
        AudioMidnight = 41,

        /// <summary> like AudioMidnight audio enhancement, but for treble portion of the spectrum </summary>
        AudioWidth = 42,

        /// <summary> like AudioMidnight audio enhancement, but for mid portion of the spectrum </summary>
        AudioRevive = 43,

        /// <summary>
        /// Double
        /// </summary>
        SystemVolume = 44,

        /// <summary>
        /// Default is unsupported, OFF = 1, ON = 2
        /// </summary>
        RenderMuteState = 45,

        /// <summary>
        /// Double
        /// </summary>
        VoiceMicVolume = 46,

        /// <summary>
        /// Default is unsupported, OFF = 1, ON = 2
        /// </summary>
        CaptureMuteState = 47,

        /// <summary>
        /// Default is unsupported, Inactive = 0, Active = 1 
        /// </summary>
        VoiceQualityMonitorActive = 48,

        /// <summary>
        /// Default is unsupported, None = -1, ContinueNotifying, 0, SnoozeOnNotifying, 1
        /// </summary>
        VoiceQualityMonitorNotifyingState = 49,

        /// <summary>
        /// Default is OFF, OFF = 1, ON = 2
        /// </summary>
        VoiceQualityMonitorOverlayStyle = 50,

        /// <summary>
        /// Default is eVoipCallState_Stopped, eVoipCallState_Stopped = 0, eVoipCallState_Started = 1, eVoipCallState_Browser_Started = 2
        /// </summary>
        VoipCallSessionState = 51,

        /// <summary>
        /// Audio Device Type
        /// </summary>
        CurrentOutputDeviceType = 52,

        /// <summary>
        /// Audio Preset Type
        /// </summary>
        CurrentOutputDevicePresetType = 53,

        /// <summary>
        /// Bool
        /// </summary>
        RenderDeviceState = 54,

        /// <summary>
        /// Bool
        /// </summary>
        CaptureDeviceState = 55,

        /// <summary>
        /// Reset Preset
        /// </summary>
        AudioResetPreset = 56,

        /// <summary>
        /// bool
        /// </summary>
        SoloModePower = 57,

        /// <summary>
        /// The state of Recording session
        /// </summary>
        RecordingSessionStateChanged = 58,

        /// <summary>
        /// Numeric values of this enum are part of the shared contract, so a new member must take
        /// the next free number rather than be inserted between existing ones.
        /// </summary>
        RecordingNotificationPreference = 59,

        /// <summary>
        /// bool
        /// </summary>
        SoloModeVoiceBlockedState = 60,

        /// <summary>
        /// Values for this member line up with AudioVoiceIsolationProcessingState, where -1 means
        /// none and 0 means snooze on processing.
        /// </summary>
        SoloModeProcessingState = 61,

        SoloModeVoiceBlockedNotificationPreference = 62,

        /// <summary> true if the feature is supported by current configuration </summary>
        IsAudioWidthCanBeEnabled = 63,

        /// <summary> true if the feature is supported by current configuration </summary>
        IsAudioReviveCanBeEnabled = 64,

        /// <summary> true if the feature is supported by current configuration </summary>
        IsAudioMidnightCanBeEnabled = 65,

        /// <summary> true when AudioWidth or AudioRevive changed to/from extreme</summary>
        AudioWidthAndReviveStateChanged = 66,

        /// <summary>
        /// Values for this member line up with AudioVoiceSignatureState: 0 failed, 1 matches, 2
        /// mismatches.
        /// </summary>
        SoloModeVoiceSignatureState = 67,

        /// <summary> bool, true if Voice preset is selected and not preseved by manual change on equalizer or effects </summary>
        IsVoicePresetChanged = 68,

        /// <summary>
        /// bool.
        /// </summary>
        StopSoloModeRecordingByUser = 69,

        SoloModeEnabledState = 70,

        /// <summary> bool type </summary>
        IsRenderFeatureCanBeEnableDuringVoip = 71,

        /// <summary> bool type </summary>
        IsSampleRateSupportSoloMode = 72,

        /// <summary> bool type </summary>
        DynamicVolumeVoipSessionEnded = 73,

        /// <summary>true if audio device exist and been enrolled in device store</summary>
        IsDefaultDeviceHasBeenEnrolled = 74
    }

    /// <summary>
    /// Members carry implicit values starting at 0, so reordering them changes the numbers any
    /// stored or exchanged value maps to.
    /// </summary>
    public enum AudioDeviceConnectionType
    {
        UnknownDevice,
        AnalogDevice,
        DigitalDevice,
        InternalDevice
    }

    public enum AudioDeviceConnectionState
    {
        Active,
        NotActive
    }

    /// <summary>
    /// Explicit values pin each preset's number; keep them stable when adding a preset and append
    /// new ones at 7 or above.
    /// </summary>
    public enum AudioPresetType
    {
        Dimension = 0,
        Multimedia = 1,
        MovieTheater = 2,
        Voice = 3,
        TorritixCinema = 4,
        NxSpeakers = 5,
        Neural360 = 6
    }

    /// <summary>
    /// Values are implicit up to Television (24), then jump to 40 for monitors and to 100 for
    /// speakers; a member added before Television shifts every implicit number after it only up to
    /// 24, while the later blocks keep their explicit starts.
    /// </summary>
    public enum AudioInputType
    {
        InternalSpeakers,
        HeadphonesSmall,
        HeadphonesMedium,
        HeadphonesLarge,
        ExternalSpkrsSmall,
        ExternalSpkrsMedium,
        ExternalSpkrsLarge,
        ExternalMic,
        LineIn,
        HeadsetSmall,
        HeadsetMedium,
        HeadsetLarge,
        SurroundFrontSmall,
        SurroundFrontMedium,
        SurroundFrontLarge,
        SurroundLFECenterSmall,
        SurroundLFECenterMedium,
        SurroundLFECenterLarge,
        SurroundRearSmall,
        SurroundRearMedium,
        SurroundRearLarge,
        SurroundSidesSmall,
        SurroundSidesMedium,
        SurroundSidesLarge,
        Television,
        // monitors
        TorritixSpeakers1 = 40,
        TorritixSpeakers2,
        TorritixSpeakers3,
        TorritixSpeakers4,
        TorritixSpeakers5,
        TorritixSpeakers6,
        TorritixSpeakers7,
        TorritixSpeakers8,
        TorritixSpeakers9,
        TorritixSpeakers10,
        TorritixSpeakers11,
        TorritixSpeakers12,
        TorritixSpeakers13,
        TorritixSpeakers14,
        TorritixSpeakers15,
        TorritixSpeakers16,
        TorritixSpeakers17,
        TorritixSpeakers18,
        TorritixSpeakers19,
        TorritixSpeakers20,
        // speakers
        TorritixSpeakersAE2 = 100,
        TorritixUC150,
        TorritixUC350,
        TorritixApollo,
        TorritixSB521A,
        TorritixMozart,
        TorritixLizzo
    }

    public enum AudioDriverType
    {
        Unknown,
        MA11,
        MA12,
        UWP,
    }

    /// <summary>
    /// TotalStep equals the count of recording steps (Step1 to Step3 take 0 to 2), so it doubles as
    /// a loop bound; NoSignalError sits after it at 4.
    /// </summary>
    public enum AudioVoiceEnrollmentStep
    {
        NotSet = -1,
        Step1 = 0,
        Step2 = 1,
        Step3 = 2,
        TotalStep = 3,
        NoSignalError = 4
    }

    public enum AudioVoiceSignatureState
    {
        VoiceSignatureState_Failed = 0,
        VoiceSignatureState_Matches = 1,
        VoiceSignatureState_Mismatches = 2,
    }

    /// <summary>
    /// Values match the comment on VoipCallSessionState: stopped 0, started 1, browser started 2.
    /// </summary>
    public enum AudioVoipCallState
    {
        eVoipCallState_Stopped = 0,
        eVoipCallState_Started,
        eVoipCallState_Browser_Started,
    }

    public enum AudioVoiceQualityMonitoringNotifyingState
    {
        /// <summary>
        /// None is -1 so that 0 and 1 keep the values given in the comment on
        /// VoiceQualityMonitorNotifyingState.
        /// </summary>
        VQM_NotifyingState_None = -1,
        VQM_NotifyingState_ContinueNotifying = 0,
        VQM_NotifyingState_SnoozeOnNotifying,
    }

    public enum AudioVoiceIsolationProcessingState
    {
        SoloMode_ProcessingState_None = -1,
        SoloMode_ProcessingState_SnoozeOnProcessing = 0,
    }

    public enum AudioDeviceType
    {
        AudioDevice_Speakers,
        AudioDevice_Headphones,
        AudioDevice_ExternalSpkrs,
        AudioDevice_TorritixSpkrs,
        AudioDevice_Headset,
        AudioDevice_SurroundSpeakers,
        AudioDevice_CustomDevice,
        AudioDevice_Television
    }
}
