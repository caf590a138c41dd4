namespace NextGenDemoCommon
{
	/// The names of the AudioInput presets.
	public enum AudioInputType : int
	{
		/// Presets for the internal laptop speakers - allow them to sound bigger and fuller
		InternalSpeakers,
		/// Presets for headphones at various sizes - Small
		HeadphonesSmall,
		/// Presets for headphones at various sizes - Medium
		HeadphonesMedium,
		/// Presets for headphones at various sizes - Large
		HeadphonesLarge,
		/// Presets for external speakers - Small
		ExternalSpkrsSmall,
		/// Presets for external speakers - Medium
		ExternalSpkrsMedium,
		/// Presets for external speakers - Large
		ExternalSpkrsLarge,
		/// Presets for external microphone - adjust blend to eliminate background (take turns voice).
		ExternalMic,
		/// Presets for line in devices - adjust blend to eliminate background (take turns voice).
		LineIn,
		/// Presets for headset at various sizes - Small
		HeadsetSmall,
		/// Presets for headset at various sizes - Medium
		HeadsetMedium,
		/// Presets for headset at various sizes - Large
		HeadsetLarge,
		/// Presets for surround speaker configurations
		SurroundFrontSmall,
		/// Presets for surround speaker configurations
		SurroundFrontMedium,
		/// Presets for surround speaker configurations
		SurroundFrontLarge,
		/// Presets for surround speaker configurations
		SurroundLFECenterSmall,
		/// Presets for surround speaker configurations
		SurroundLFECenterMedium,
		/// Presets for surround speaker configurations
		SurroundLFECenterLarge,
		/// Presets for surround speaker configurations
		SurroundRearSmall,
		/// Presets for surround speaker configurations
		SurroundRearMedium,
		/// Presets for surround speaker configurations
		SurroundRearLarge,
		/// Presets for surround speaker configurations
		SurroundSidesSmall,
		/// Presets for surround speaker configurations
		SurroundSidesMedium,
		/// Presets for surround speaker configurations
		SurroundSidesLarge,
		/// Presets for TV.
		Television,
		/// For Torritix.
		TorritixSpeakers1 = 40,
		/// For Torritix.
		TorritixSpeakers2,
		/// For Torritix.
		TorritixSpeakers3,
		/// For Torritix.
		TorritixSpeakers4,
		/// For Torritix.
		TorritixSpeakers5,
		/// For Torritix.
		TorritixSpeakers6,
		/// For Torritix.
		TorritixSpeakers7,
		/// For Torritix.
		TorritixSpeakers8,
		/// For Torritix.
		TorritixSpeakers9,
		/// For Torritix.
		TorritixSpeakers10,
		/// For Torritix.
		TorritixSpeakers11,
		/// For Torritix.
		TorritixSpeakers12,
		/// For Torritix.
		TorritixSpeakers13,
		/// For Torritix.
		TorritixSpeakers14,
		/// For Torritix.
		TorritixSpeakers15,
		/// For Torritix.
		TorritixSpeakers16,
		/// For Torritix.
		TorritixSpeakers17,
		/// For Torritix.
		TorritixSpeakers18,
		/// For Torritix.
		TorritixSpeakers19,
		/// For Torritix.
		TorritixSpeakers20,
		/// For Torritix.
		TorritixSpeakersAE2 = 100,
		/// For Torritix.
		TorritixUC150,
		/// For Torritix.
		TorritixUC350,
		/// For Torritix.
		TorritixApollo,
		/// For Torritix.
		TorritixSB521A,
		/// For Torritix.
		TorritixMozart,
		/// For Torritix.
		TorritixLizzo
	}
	/// For v 1.30.1: The enabled states for AudioMidnight.
	public enum AudioMidnightEnabledState : int
	{
		/// AudioMidnight can be enabled
		AudioMidnightCanBeEnabled = 0x01,
		/// AudioMidnight disabled on headphones
		AudioMidnightDisabledForHeadphones = 0x02
	}
	/// For v 1.18.36: The enabled states for AudioRevive.
	public enum AudioReviveEnabledState : int
	{
		/// AudioRevive can be enabled
		AudioReviveCanBeEnabled = 0x01,
		/// AudioRevive disabled by NX
		AudioReviveDisabledByNX = 0x02
	}
	/// For v 1.18.35: The enabled states for AudioWidth.
	public enum AudioWidthEnabledState : int
	{
		/// AudioWidth can be enabled
		AudioWidthCanBeEnabled = 0x01,
		/// AudioWidth disabled by NX
		AudioWidthDisabledByNX = 0x02,
		/// AudioWidth disabled on headphones
		AudioWidthDisabledForHeadphones = 0x03
	}
	/// Indicate render device connection state.
	public enum DeviceConnectionState : int
	{
		/// deviceConnectionState - device is connected
		Active = 0x00,
		/// deviceConnectionState - device is not connected
		NotActive = 0x01
	}
	/// Indicate render device connection type; headphones, speakers,...
	public enum DeviceConnectionType : int
	{
		/// deviceConnectionType - unknown
		UnknownDevice = 0,
		/// deviceConnectionType - analog device (unknown)
		AnalogDevice = 1,
		/// deviceConnectionType - digital device (unknown)
		DigitalDevice = 2,
		/// deviceConnectionType - internal device (built in)
		InternalDevice = 3
	}
	/// <summary>
	/// /// Indicate the state of the render or capture device.
	/// </summary>
	public enum DeviceState : int
	{
		/// Default device is attached and supported.
		eDefaultDeviceAvailable = 0x00,
		/// When the Default device is unplugged or disabled.
		eDefaultDeviceNotAvailable = 0x01,
		/// When the Default device is disabled or unknown.
		eDefaultDeviceNotSupported = 0x02,
	}
	///The enrollment step value
	public enum EnrollmentStep : int
	{
		/// <summary>
		/// NotSet is -1 so that the steps can index from 0. TotalStep (3) is the count of steps,
		/// the same as in NextGenCommon.
		/// </summary>
		NotSet = -1,
		Step1 = 0,
		Step2 = 1,
		Step3 = 2,
		TotalStep = 3
	}
	///The enumeration of enrollment validation status
	public enum EnrollmentValidationStatus : int
	{
		///  success during the enrollment
		Success = 0,
		///  enrollment failed with too low energy
		EnergyTooLow = 1,
		///  enrollment failed with not sufficient voice
		NotEnoughVoice = 2,
		///  enrollment failed with unknown error
		UnknownError = 9999
	}
	///The max possible size
	public static class MaxSize
	{
		/// <summary>
		/// 260 is the Windows MAX_PATH length in characters, including the terminating null.
		/// </summary>
		public const int MAX_PATH = 260; ///  max windows path
	}
	/// Quavavia device types
	public enum QuavaviaAudioDeviceType : int
	{
		/// Audio device type - speakers
		AudioDevice_Speakers,
		/// Audio device type - headphones (<5 cm)
		AudioDevice_Headphones,
		/// Audio device type - external speakers (15 cm)
		AudioDevice_ExternalSpkrs,
		/// Audio device type - external speakers (48 cm)
		AudioDevice_TorritixSpkrs,
		/// Audio device type - headsets
		AudioDevice_Headset,
		/// Audio device type - surround speakers
		AudioDevice_SurroundSpeakers,
		/// Audio device type - custom device
		AudioDevice_CustomDevice,
		/// Audio device type - television
		AudioDevice_Television
	}
	/// For v 1.18.36: The enabled states for Camera.
	public enum NXCameraPowerEnabledState
	{
		/// Camera can be enabled
		CameraCanBeEnabled = 0x01,
		/// Camera disabled by DRA on headphones
		CameraDisabledByDRA = 0x02,
		/// Camera disabled by BigBuffer
		CameraDisabledByBigBuffer = 0x03,
		/// Camera disabled due to no Physical device
		CameraDisabledNoPhysicalDevice = 0x04
	}
	/// For v 1.18.35: The enabled states for NX.
	public enum NXPowerEnabledState : int
	{
		/// NX can be enabled on headphones
		NXCanBeEnabledOnHeadphones = 0x01,
		/// NX can be enabled on internal speakers
		NXCanBeEnabledOnInternalSpeakers = 0x02,
		/// NX disabled on internal speakers
		NXDisabledOnInternalSpeakers = 0x03,
		/// NX disabled when Voip is active
		NXDisabledDuringVoip = 0x04
	}
	///  Types of NX presets, including Dimension, Multimedia, MovieTheater and Voice.
	public enum NXPresetType : int
	{
		/// NX preset dimension type.
		Dimension = 0,
		/// NX preset multimedia type.
		Multimedia = 1,
		/// NX preset movies type.
		MovieTheater = 2,
		/// NX preset voice exceptance type.
		Voice = 3,
		/// Torritix Cinema NX preset.
		TorritixCinema = 4,
		/// Nx Speakers NX preset.
		NxSpeakers = 5,
		/// Neural360 NX preset.
		Neural360 = 6,
	}
	/// For v 3.24 The enabled states for NXPreset Neural360.
	public enum Neural360PowerEnabledState : int
	{
		/// Neural360 can be enabled if all Neural360 supported external speakers and headphones are connected, and NX is in "Opened" state.
		Neural360CanBeEnabledOnHeadphones = 0x01,
		/// Neural360 can be enabled if all Neural360 supported headphones are connected, and NX is in "Opened" state.
		Neural360CanBeEnabledOnInternalSpeakers = 0x02,
		/// Neural360 cannot be enabled if any Neural360 supported headphones are connected.
		Neural360DisabledOnInternalSpeakers = 0x03,
		/// Neural360 cannot be enabled.
		Neural360DisabledForAllDevice = 0x04
	}
	/// The types of Meter values sent between the plugin and the applicaiton.
	public enum NextGenAPIMeterValueType : int
	{
		/// For NX.
		Meter_NX_MainHeadPosition = 0,
		/// For NX.
		Meter_NX_TrackingStatus = 1,
	}

	/// The types of large values sent between the plugin and the applicaiton (i.e. Lists).
	public enum NextGenChunkValueType : int
	{
		/// For calibration
		SetEnrollmentDeviceInfo = 0,
		/// For calibration
		EnrolledDeviceInfoList,
		/// For calibration
		UnEnrolledDeviceInfoList,
		/// For test
		DeleteEnrollmentDeviceInfo,
		/// The list of the NX presets.
		NXPresetList,
		/// The list of the output devices.
		OutputDeviceList,
		/// The list of the output device by output device's presets.
		OutputDevicePresetList,
	}
	/// The types of values sent between the plugin and the applicaiton.
	public enum NextGenDemoAPIValueType : int
	{
		/// <summary>
		/// This list reuses names from NextGenAPIValueType with different numbers. For example,
		/// AudioNoiseRider is 11 here and 23 there, and NXPreset is 19 here and 37 there. A raw
		/// value must be read with the enum of the side that sent it.
		/// </summary>
		NotSet = -1,
		/// The master switch for the combined preset.
		GlobalPower = 0,
		/// The voice amplification switch.
		VoicePower = 1,
		/// The audio amplification switch.
		AudioPower = 2,
		/// Indicates the 'Remove My Background Noise' state.
		RemoveMyBackgroundNoise = 3,
		/// Indicates the 'Remove Others Background Noise' state.
		GlobalRemoveOthersBackgroundNoise = 4,
		/// Indicates if the 'Remove My Background Noise' is supported.
		IsRemoveMyBackgroundNoiseSupported = 5,
		/// Indicates if the 'Remove Others Background Noise' state is supported.
		IsRemoveOthersBackgroundNoiseSupported = 6,
		/// Rendering devices state.
		DefaultDeviceState = 7,
		/// Start.
		StartSoloModeRecording = 8,
		/// Stop.
		StopSoloModeRecording = 9,
		/// Solo Mode On/Off.
		IsSoloModeRecording,
		/// The Audio Noise Rider state.
		AudioNoiseRider = 11,
		/// For v 1.18.7: Voip sessions are patially ended.
		FirstVoipSessionEnded = 12,
		/// For v 1.18.27: processing the DuplexingState.
		AnalogMicConnectedNoVoiceSignature = 13,
		/// For v 1.18.27: processing the DuplexingState.
		DigitalMicConnectedNoVoiceSignature = 14,
		/// For v 1.18.36: SoloMode pop up has been closed after recording
		SoloModeRecordingStopped,
		/// For v 1.18.13: enrollment result has been changed.
		EnrollmentFinalResult,
		/// For v 3.24: The CanBeEnabled state.
		IsNeural360CanBeEnabled,
		/// For v 1.18.36: The IsNeural360Power state.
		Neural360Power = 18,
		///  For v 1.12.13: Setting and Getting NX preset they have the types Movies, Music, and Games
		NXPreset = 19,
		/// <summary>
		/// By position these are 20 to 27, following the explicit NXPreset = 19.
		/// VoiceQualityMonitorActive is 20 and CaptureDeviceState is 27.
		/// </summary>
		VoiceQualityMonitorActive,
		VoiceQualityMonitorNotifyingState,
		VoiceQualityMonitorOverlayStyle,
		VoipCallSessionState,
		CurrentOutputDeviceType,
		CurrentOutputDevicePresetType,
		RenderDeviceState,
		CaptureDeviceState,
		/// The reset AudioQuavaviaPreset.
		AudioResetPreset,
		/// The SoloMode power switch.
		SoloModePower,
		/// <summary>
		/// This member is 30, after AudioResetPreset (28) and SoloModePower (29). Later members
		/// continue from 31 by position.
		/// </summary>
		RecordingSessionStateChanged,
		///  For v 1.23.20: The NotificationPreference state for SoloMode.
		RecordingNotificationPreference,
		///  For v 1.23.20: The VoiceBlocked state for ProcessingEngine.
		SoloModeVoiceBlockedState,
		///  For v 1.23.20: The ProcessingEngineProcessing state for SoloMode engine.
		SoloModeProcessingState,
		///  For v 1.23.20: The VoiceBlockedNotificationPreference state for SoloMode.
		SoloModeVoiceBlockedNotificationPreference,
		/// For v 1.30.1: The IsAudioWidthCanBeEnabled value.
		IsAudioWidthCanBeEnabled,
		/// For v 1.30.1: The IsAudioReviveCanBeEnabled value.
		IsAudioReviveCanBeEnabled,
		/// For v 1.30.1: The IsAudioMidnightCanBeEnabled value.
		IsAudioMidnightCanBeEnabled,
		/// For v 1.30.1: The AudioWidthAndReviveStateChanged value.
		AudioWidthAndReviveStateChanged,
		/// For v 1.30.1: The SoloModeVoiceSignatureState value.
		SoloModeVoiceSignatureState,
		/// For v 1.30.1: Preset changed due to device state changed.
		IsVoicePresetChanged,
		/// For v 1.30.1: Stop recording by user.
		StopSoloModeRecordingByUser,
		/// For v 1.30.10: The enabled state of SoloMode.
		SoloModeEnabledState,
	}
	/// Provides visibility states for RecordingSession, i.e. started or stopped
	public enum NextGen_RecordingSessionState : int
	{
		/// RecordingSessionState_Stopped state.
		eRecordingSessionState_Stopped = 0,
		/// RecordingSessionState_Started state.
		eRecordingSessionState_Started = 1
	}
	/// Notification state for SoloMode engine
	public enum NextGen_SoloMode_ProcessingState
	{
		///  since SnoozeOnProcessing feature was added at round 30, we need to add this enum value.
		SoloMode_ProcessingState_None = -1,
		/// <summary>
		/// By position this is 0, one after None (-1).
		/// </summary>
		SoloMode_ProcessingState_SnoozeOnProcessing
	}
	/// Notification state for VoiceQualityMonitor
	public enum NextGen_VoiceQualityMonitor_NotifyingState : int
	{
		///  since SnoozeOnNotifying feature was added at round 30, we need to add this enum value.
		VQM_NotifyingState_None = -1,
		/// <summary>
		/// By position these are 0 and 1. A default value is ContinueNotifying, not None.
		/// </summary>
		VQM_NotifyingState_ContinueNotifying,
		VQM_NotifyingState_SnoozeOnNotifying
	}
	/// Overlay style State for VoiceQualityMonitor.
	public enum NextGen_VoiceQualityMonitor_OverlayStyle : int
	{
		///  None.
		VQM_OverlayStyle_None = -1,
		/// <summary>
		/// By position these are 0, 1 and 2. A default value is ComeClose, not None.
		/// </summary>
		VQM_OverlayStyle_ComeClose,
		VQM_OverlayStyle_Continue_To_Be_Notified,
		VQM_OverlayStyle_Turned_Off_For_Current_Call
	}
	/// Voice verification state in SoloMode.
	public enum NextGen_VoiceSignatureState : int
	{
		/// Verification failed.
		VoiceSignatureState_Failed = 0,
		/// Voice matches.
		VoiceSignatureState_Matches = 1,
		/// Voice mismatches.
		VoiceSignatureState_Mismatches = 2
	}
	/// Provides visibility states for voip, i.e. started or stopped
	public enum NextGen_VoipCallState : int
	{
		/// VoipCallState_Stopped state.
		eVoipCallState_Stopped = 0,
		/// VoipCallState_Started state.
		eVoipCallState_Started = 1,
		/// For v 1.8.30: Browser supporting.
		eVoipCallState_Browser_Started = 2
	}
	/// This is the set of tracking states.
	public enum NxTrackingState
	{
		/// <summary>
		/// These numbers match the NxTrackingState in the other namespaces.
		/// </summary>
		eNxSearching = 0,
		eNxTracking = 1,
		eNxHeadTrackerNotRunning = 2
	}
	/// This enum informs about soloMode_EnabledState.
	public enum SoloMode_EnabledState
	{
		/// <summary>
		/// The states start at 1, so a zeroed value is none of them.
		/// </summary>
		SoloModeCanBeEnabledOnInternalMic = 0x01,
		SoloModeCanBeEnabledOnInternalAndExternalMic = 0x02,
		SoloModeDisabledForAllEndpoints = 0x03
	}
}
