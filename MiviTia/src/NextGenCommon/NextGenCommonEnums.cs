namespace NextGenCommon
{
	///  The names of the AudioInput presets.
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
		/// Presets for external microphone - adjust blend, to eliminate background (take turns voice).
		ExternalMic,
		///  Presets for line in devices - adjust blend, to eliminate background (take turns voice).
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
		/// <summary>
		/// Television is 24 by position. Numbers 25 to 39 are unused, and TorritixSpeakers1 to
		/// TorritixSpeakers20 take 40 to 59.
		/// </summary>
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
		/// <summary>
		/// The value jumps to 100. The members after it take 101 to 106 by position: UC150 101,
		/// UC350 102, Apollo 103, SB521A 104, Mozart 105, Lizzo 106. The same numbers appear in
		/// NextGenDemoCommon.AudioInputType.
		/// </summary>
		TorritixSpeakersAE2 = 100,
		TorritixUC150,
		TorritixUC350,
		TorritixApollo,
		TorritixSB521A,
		/// For Torritix
		TorritixMozart,
		/// For Torritix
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

	///<summary>
	/// Indicate render device connection state.  
	///</summary>
	public enum DeviceConnectionState : int
	{
		/// deviceConnectionState - device is connected
		Active = 0x00,
		/// deviceConnectionState - device is not connected
		NotActive = 0x01
	}

	///<summary>
	/// Indicate render device connection type; headphones, speakers,... 
	///</summary>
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

	///<summary>
	/// Indicate the state of the render or capture device.  
	///</summary>
	public enum DeviceState : int
	{
		/// Default device is attached and supported.
		eDefaultDeviceAvailable = 0,
		/// When the Default device is unplugged or disabled.
		eDefaultDeviceNotAvailable = 1,
		/// When the Default device is disabled or unknown.
		eDefaultDeviceNotSupported = 2,
	}

	/// Feature states.
	public enum DynamicVolumeBoostControl : int
	{
		/// <summary>
		/// These are explicit values (0, 9, 12, 15), not the positions 0 to 3. Code must compare or
		/// send the member values themselves and not step through them as a counter.
		/// </summary>
		NoAdjustmentLevel = 0,
		LowAdjustmentLevel = 9,
		MediumAdjustmentLevel = 12,
		HighAdjustmentLevel = 15,
	}

	/// For v 3.10: The enabled states for DynamicVolume.
	public enum DynamicVolumeEnabledState
	{
		/// <summary>
		/// This type has no explicit base type, so it is int by language default. Disabled is 0,
		/// which is what a default value reads as.
		/// </summary>
		DynamicVolumeDisabled = 0,
		DynamicVolumePartiallyEnabled = 1,
		DynamicVolumeFullyEnabled = 2,
	}

	///<summary>
	/// The enrollment step value  
	///</summary>
	public enum EnrollmentStep : int
	{
		/// <summary>
		/// NotSet is -1 so that Step1 can be 0. TotalStep equals the number of real steps (3), so
		/// Step1 to Step3 can index an array of that length.
		/// </summary>
		NotSet = -1,
		Step1 = 0,
		Step2 = 1,
		Step3 = 2,
		TotalStep = 3
	}

	///<summary>
	/// The enumeration of enrollment validation status  
	///</summary>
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

	///<summary>
	/// The max possible size  
	///</summary>
	public static class MaxSize
	{
		/// <summary>
		/// 260 is the Windows MAX_PATH length, counted in characters including the terminating
		/// null.
		/// </summary>
		public const int MAX_PATH = 260; ///  max windows path
	}

	///<summary>
	/// Quavavia device types
	///</summary>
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

	//
	//  Types of NX presets, including Dimension, Multimedia, MovieTheater and Voice.
	//
	public enum NXPresetType : int
	{
		// <summary>
		/// NX preset dimension type.
		/// </summary>
		Dimension = 0,
		// <summary>
		/// NX preset multimedia type.
		/// </summary>
		Multimedia = 1,
		// <summary>
		/// NX preset movies type.
		/// </summary>
		MovieTheater = 2,
		// <summary>
		/// NX preset voice exceptance type.
		/// </summary>
		Voice = 3,
		// <summary>
		/// Torritix Cinema NX preset.
		/// </summary>
		TorritixCinema = 4,
		// <summary>
		/// Nx Speakers NX preset.
		/// </summary>
		NxSpeakers = 5,
		// <summary>
		/// Neural360 NX preset.
		/// </summary>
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

	///<summary>
	/// The types of Meter values sent between the plugin and the applicaiton.  
	///</summary>
	public enum NextGenAPIMeterValueType : int
	{
		/// <summary>
		/// Kept to the first two numbers of TaltaRelAPIMeterValueType, which adds Meter_NX_Surround
		/// as 2.
		/// </summary>
		Meter_NX_MainHeadPosition = 0,
		Meter_NX_TrackingStatus = 1,
	}

	///<summary>
	/// The types of values sent between the plugin and the applicaiton.  
	///</summary>
	public enum NextGenAPIValueType : int
	{
		/// <summary>
		/// NotSet is -1 so that GlobalPower can be 0. Values are explicit through
		/// StopSoloModeRecording (20). IsSoloModeRecording then falls on 21 by position, which
		/// agrees with the explicit TrackCamera = 22 that follows.
		/// </summary>
		NotSet = -1,
		/// The master switch for the combined preset.
		GlobalPower = 0,
		/// The audio EQ 31 hertz value.
		AudioEQ31 = 1,
		/// The audio EQ 63 hertz value.
		AudioEQ63 = 2,
		/// The audio EQ 125 hertz value.
		AudioEQ125 = 3,
		/// The audio EQ 250 hertz value.
		AudioEQ250 = 4,
		/// The audio EQ 500 hertz value.
		AudioEQ500 = 5,
		/// The audio EQ 1 kilohertz value.
		AudioEQ1K = 6,
		/// The audio EQ 2 kilohertz value.
		AudioEQ2K = 7,
		/// The audio EQ 4 kilohertz value.
		AudioEQ4K = 8,
		/// The audio EQ 8 kilohertz value.
		AudioEQ8K = 9,
		/// The audio EQ 16 kilohertz value.
		AudioEQ16K = 10,
		/// The NX or surround power.
		NXPower = 11,
		/// Indicates if the NX OS is enabled on laptop.
		IsNXOSEnabled = 12,
		/// Indicates the 'Remove My Background Noise' state.
		RemoveMyBackgroundNoise = 13,
		/// Indicates the 'Remove Others Background Noise' state.
		GlobalRemoveOthersBackgroundNoise = 14,
		/// Indicates the 'Do not show Jack Sense dialog' state.
		DoNotShowJackSenseDialog = 15,
		/// Indicates if the 'Remove My Background Noise' is supported.
		IsRemoveMyBackgroundNoiseSupported = 16,
		/// Indicates if the 'Remove Others Background Noise' is supported.
		IsRemoveOthersBackgroundNoiseSupported = 17,
		/// Rendering devices state.
		DefaultDeviceState = 18,
		/// Starts/Stops.
		StartSoloModeRecording = 19,
		/// Start/End.
		StopSoloModeRecording = 20,
		/// Solo Mode started.
		IsSoloModeRecording,
		/// The Track Camera (HeadTracker) state.
		TrackCamera = 22,
		/// The Audio Noise Rider state.
		AudioNoiseRider = 23,
		/// <summary>
		/// This takes 24 after AudioNoiseRider (23). The comment after the comma stands before
		/// DynamicVolumeBoost (25). FirstVoipSessionEnded is 26.
		/// </summary>
		IsDynamicVolumeCanBeEnabled
			,   /// State of Voip dependency on smart volume state.
		/// <summary>
		/// From here every value is positional: SoloModeRecordingStopped is 29,
		/// IsNXPowerCanBeEnabled 31, NXPreset 37 and SystemVolume 44. Inserting a member shifts all
		/// of these on both sides.
		/// </summary>
		DynamicVolumeBoost,
		/// For v 1.18.7: Voip sessions are patially ended.
		FirstVoipSessionEnded,
		/// For v 1.18.27: processing the DuplexingState.
		AnalogMicConnectedNoVoiceSignature,
		/// For v 1.18.27: processing the DuplexingState.
		DigitalMicConnectedNoVoiceSignature,
		/// For v 1.18.36: SoloMode pop up has been closed after recording
		SoloModeRecordingStopped,
		/// For v 1.18.13: enrollment result has been changed.
		EnrollmentFinalResult,
		/// For v 1.18.36: The IsNXPowerCanBeEnabled state.
		IsNXPowerCanBeEnabled,
		/// For v 1.18.37: The IsCameraTrackingCanBeEnabled state.
		IsCameraTrackingCanBeEnabled,
		/// For v 3.24: The CanBeEnabled state.
		IsNeural360CanBeEnabled,
		/// For v 3.24: The HeadTracker state.
		IsHeadTrackerEnabled,
		/// For v 3.24: SweetSpot position.
		NxSweetSpot,
		/// For v 3.24: The NXPreset Neural360 power switch.
		Neural360Power,
		///  For v 1.12.13: Setting and Getting NX preset they have the types Movies, Music, and Games
		NXPreset,
		///  Holds value that was changed by UI controller.
		NxParameterChanged,
		///  The AudioQuavavia Bass value.
		AudioQuavaviaBass,
		///  The AudioQuavavia Details value.
		AudioDetails,
		///  The AudioQuavaviaMidnight state.
		AudioMidnight,
		///  The AudioQuavaviaWidth value.
		AudioWidth,
		///  The AudioQuavaviaRevive value.
		AudioRevive,
		///  The system volume.
		SystemVolume,
		///  The render device mute state.
		RenderMuteState,
		///  For v 2.0: The voice mic volume.
		VoiceMicVolume,
		///  The capture device mute state.
		CaptureMuteState,
		/// <summary>
		/// By position these are 48 to 55: VoiceQualityMonitorActive is 48 and CaptureDeviceState
		/// is 55. The demo list uses the same names with different numbers, starting at 20.
		/// </summary>
		VoiceQualityMonitorActive,
		VoiceQualityMonitorNotifyingState,
		VoiceQualityMonitorOverlayStyle,
		VoipCallSessionState,
		CurrentOutputDeviceType,
		CurrentOutputDevicePresetType,
		RenderDeviceState,
		CaptureDeviceState,
		///  The reset AudioQuavaviaPreset.
		AudioResetPreset,
		///  The SoloMode power switch.
		SoloModePower,
		/// <summary>
		/// This member is 58, after AudioResetPreset (56) and SoloModePower (57).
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
		/// For v 1.30.10: This indicates if RenderFeatures enabled during voip call.
		IsRenderFeatureCanBeEnableDuringVoip,
		/// For v 1.30.10: This indicates if there are supported sample rate.
		IsSampleRateSupportSoloMode,
		/// For v 1.30.14: Dynamic volume has been ended when voip is over.
		DynamicVolumeVoipSessionEnded,
		/// For v 1.30.20: This indicates if the default device has been enrolled.
		IsDefaultDeviceHasBeenEnrolled
	}

	///<summary>
	/// The types of large values sent between the plugin and the applicaiton (i.e. Lists).  
	///</summary>
	public enum NextGenChunkValueType : int
	{
		/// <summary>
		/// No member is explicit here, so SetEnrollmentDeviceInfo is 0 and OutputDevicePresetList
		/// is 6. This matches the explicit 0 start in the demo list.
		/// </summary>
		SetEnrollmentDeviceInfo,
		EnrolledDeviceInfoList,
		UnEnrolledDeviceInfoList,
		DeleteEnrollmentDeviceInfo,
		/// The list of the NX presets.
		NXPresetList,
		/// The list of the output devices.
		OutputDeviceList,
		/// The list of the output device by output device's presets.
		OutputDevicePresetList
	}

	///<summary>
	/// Provides visibility states for RecordingSession, i.e. started or stopped  
	///</summary>
	public enum NextGen_RecordingSessionState : int
	{
		/// RecordingSessionState_Stopped state.
		eRecordingSessionState_Stopped = 0,
		/// RecordingSessionState_Started state.
		eRecordingSessionState_Started = 1
	}

	///<summary>
	/// Notification state for SoloMode engine  
	///</summary>
	public enum NextGen_SoloMode_ProcessingState
	{
		///  since SnoozeOnProcessing feature was added at round 30, we need to add this enum value.
		SoloMode_ProcessingState_None = -1,
		/// <summary>
		/// By position this is 0, one after None (-1). It matches the explicit values in
		/// AlriNo.SoloMode_ProcessingState.
		/// </summary>
		SoloMode_ProcessingState_SnoozeOnProcessing
	}

	///<summary>
	/// Notification state for VoiceQualityMonitor  
	///</summary>
	public enum NextGen_VoiceQualityMonitor_NotifyingState : int
	{
		///  since SnoozeOnNotifying feature was added at round 30, we need to add this enum value.
		VQM_NotifyingState_None = -1,
		/// <summary>
		/// By position these are 0 and 1, matching AlriNo.VoiceQualityMonitor_NotifyingState.
		/// </summary>
		VQM_NotifyingState_ContinueNotifying,
		VQM_NotifyingState_SnoozeOnNotifying
	}

	///<summary>
	/// Overlay style State for VoiceQualityMonitor.
	///</summary>
	public enum NextGen_VoiceQualityMonitor_OverlayStyle : int
	{
		///  None.
		VQM_OverlayStyle_None = -1,
		/// <summary>
		/// By position these are 0, 1 and 2, matching AlriNo.VoiceQualityMonitor_OverlayStyle.
		/// </summary>
		VQM_OverlayStyle_ComeClose,
		VQM_OverlayStyle_Continue_To_Be_Notified,
		VQM_OverlayStyle_Turned_Off_For_Current_Call
	}

	///<summary>
	/// Voice verification state in SoloMode.
	///</summary>
	public enum NextGen_VoiceSignatureState : int
	{
		/// Verification failed.
		VoiceSignatureState_Failed = 0,
		/// Voice matches.
		VoiceSignatureState_Matches = 1,
		/// Voice mismatches.
		VoiceSignatureState_Mismatches = 2
	}

	///<summary>
	/// Provides visibility states for voip, i.e. started or stopped  
	///</summary>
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

	/// <summary>
	/// This enum informs about soloMode_EnabledState.
	/// </summary>
	public enum SoloMode_EnabledState
	{
		/// <summary>
		/// The states start at 1, so a zeroed value is none of them. The numbers match
		/// AlriNo.SoloMode_EnabledState.
		/// </summary>
		SoloModeCanBeEnabledOnInternalMic = 0x01,
		SoloModeCanBeEnabledOnInternalAndExternalMic = 0x02,
		SoloModeDisabledForAllEndpoints = 0x03
	}

	/// <summary>
	/// This enum informs about sample rate of capture endpoint.
	/// </summary>
	public enum SoloMode_EndpointSupportState
	{
		/// <summary>
		/// 0 is not supported, so a default value reads as unsupported.
		/// </summary>
		SoloMode_NotSupportedEndpoint = 0x00,
		SoloMode_SupportedEndpoint = 0x01
	}

	///<summary>
	/// The set of voice signature state in SoloMode.  
	///</summary>
	public enum VoiceSignatureState : int
	{
		/// Verification failed.
		VoiceSignatureState_Failed = 0,
		/// Voice matches.
		VoiceSignatureState_Matches = 1,
		/// Voice mismatches.
		VoiceSignatureState_Mismatches = 2
	}
}
