namespace AlriNo
{
	/// <summary>
	/// Parameter ids of the driver's shell API. The controllers reach them by member name
	/// (QuavaviaAudioParamDictionary.BuildMap), so a name listed by a controller and missing here is
	/// not supported. 0 names no parameter: the change callback drops it.
	/// </summary>
	public enum APIValueType
	{
		RenderAudioDeviceState = 1, CaptureAudioDeviceState, RenderAudioDevice, CaptureAudioDevice,
		AudioPower, VoicePower, AudioQuavaviaBass, AudioDetails,
		AudioWidth, AudioRevive, AudioEQ31, AudioEQ63,
		AudioEQ125, AudioEQ250, AudioEQ500, AudioEQ1K,
		AudioEQ2K, AudioEQ4K, AudioEQ8K, AudioEQ16K,
		AudioResetPreset, DefaultDeviceState, CurrentSoundMode, CurrentSoundModeChanged,
		IsAudioWidthCanBeEnabled, NXPower, CurrentSpatialAudioSoundMode, ProductType,
		GlobalRemoveMyBackgroundNoise, GlobalRemoveOthersBackgroundNoise, CurrentCaptureSoundMode, IsSpatialAudioFeatureSupported,
		IsCaptureFeatureSupported, GlobalPower, IsNXOSEnabled, RemoveMyBackgroundNoise,
		DoNotShowJackSenseDialog, IsRemoveMyBackgroundNoiseSupported, IsRemoveOthersBackgroundNoiseSupported, StartSoloModeRecording,
		StopSoloModeRecording, IsSoloModeRecording, TrackCamera, AudioNoiseRider,
		IsDynamicVolumeCanBeEnabled, DynamicVolumeBoost, FirstVoipSessionEnded, AnalogMicConnectedNoVoiceSignature,
		DigitalMicConnectedNoVoiceSignature, SoloModeRecordingStopped, EnrollmentFinalResult, IsNXPowerCanBeEnabled,
		IsCameraTrackingCanBeEnabled, IsNeural360CanBeEnabled, IsHeadTrackerEnabled, NxSweetSpot,
		Neural360Power, NXPreset, NxParameterChanged, AudioMidnight,
		SystemVolume, RenderMuteState, VoiceMicVolume, CaptureMuteState,
		VoiceQualityMonitorActive, VoiceQualityMonitorNotifyingState, VoiceQualityMonitorOverlayStyle, VoipCallSessionState,
		CurrentOutputDeviceType, CurrentOutputDevicePresetType, RenderDeviceState, CaptureDeviceState,
		SoloModePower, RecordingSessionStateChanged, RecordingNotificationPreference, SoloModeVoiceBlockedState,
		SoloModeProcessingState, SoloModeVoiceBlockedNotificationPreference, IsAudioReviveCanBeEnabled, IsAudioMidnightCanBeEnabled,
		AudioWidthAndReviveStateChanged, SoloModeVoiceSignatureState, IsVoicePresetChanged, StopSoloModeRecordingByUser,
		SoloModeEnabledState, IsRenderFeatureCanBeEnableDuringVoip, IsSampleRateSupportSoloMode, DynamicVolumeVoipSessionEnded,
		IsDefaultDeviceHasBeenEnrolled, GlobalNXPower, GlobalVoiceProfile, IsDOPlatform,
		GlobalNoiseGuard, IsAutoMuteSupported, DOVersion, IsDOEnvironmentProfileSupported,
		TelemetryVoIPState, RecordingSessionStartedWithSoloModeInfo, AudioQuavaviaBassPower, AudioDetailsPower,
		AudioQuavaviaDialogPower, AudioQuavaviaDialogIntensity, NoiseGatePower, NoiseGateThreshold,
		GameAudioEQPower, GameAudioEQ31, GameAudioEQ63, GameAudioEQ125,
		GameAudioEQ250, GameAudioEQ500, GameAudioEQ1K, GameAudioEQ2K,
		GameAudioEQ4K, GameAudioEQ8K, GameAudioEQ16K, MicEQPower,
		MicEQ31, MicEQ63, MicEQ125, MicEQ250,
		MicEQ500, MicEQ1K, MicEQ2K, MicEQ4K,
		MicEQ8K, MicEQ16K, ChatAudioEQPower, ChatAudioEQ31,
		ChatAudioEQ63, ChatAudioEQ125, ChatAudioEQ250, ChatAudioEQ500,
		ChatAudioEQ1K, ChatAudioEQ2K, ChatAudioEQ4K, ChatAudioEQ8K,
		ChatAudioEQ16K, TeamFocusPower, TeamFocusPreset, NxCameraDevice,
		NumOfCameraDevices, NxRoomAmountIntensity, HyperSensePower, HyperSensePreset,
		HyperSenseIntensity, NxCircumference, NxInterAuralArc, NXMainHeadChanged,
		NXTrackerStatus, SurroundMeterChanged, SurroundLeftChannelPower, SurroundRightChannelPower,
		SurroundCenterChannelPower, SurroundLfeChannelPower, SurroundRearLeftChannelPower, SurroundRearRightChannelPower,
		SurroundSidesLeftChannelPower, SurroundSidesRightChannelPower, GameChatMix, ChatPreset,
		RenderDefaultDeviceState,
	}

	/// <summary>
	/// Chunk ids of the driver's shell API, reached by member name like APIValueType.
	/// PendingVoiceSignatureString is 27, the id the RalveZa controller reads it by.
	/// </summary>
	public enum ChunkValueType
	{
		SetEnrollmentDeviceInfo, EnrolledDeviceInfoList, UnEnrolledDeviceInfoList, DeleteEnrollmentDeviceInfo,
		NXPresetList, OutputDeviceList, OutputDevicePresetList,
		RenderDeviceList, CaptureDeviceList, CameraList,
		PendingVoiceSignatureString = 27,
	}

	/// <summary>
	/// Meter ids; the value is the command of the vendor-specific call that registers the meter
	/// (BaseController.RegisterMeters). Same numbers as the controllers' meter enums.
	/// </summary>
	public enum APIMeterValueType
	{
		Meter_NX_MainHeadPosition = 0,
		Meter_NX_TrackingStatus = 1,
		Meter_NX_Surround = 2,
	}
}
