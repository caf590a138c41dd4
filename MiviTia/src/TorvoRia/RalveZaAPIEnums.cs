/*
 * Declares integer enumerations for value identifiers, chunk identifiers, a connection state and
 * several feature states; the file holds only enum declarations and no logic.
 */
namespace TorvoRia
{
	public enum DOAPIValueType
	{
		/// <summary>
		/// NotSet is -1, outside the contiguous 0 to 43 range of the named identifiers, so it
		/// cannot collide with any of them.
		/// </summary>
		NotSet = -1,
		GlobalPower = 0,
		GlobalNXPower = 1,
		GlobalVoiceProfile = 2,
		IsNXOSEnabled = 3,
		DoNotShowJackSenseDialog = 4,
		RenderDeviceState = 5,
		CaptureDeviceState = 6,
		IsDOPlatform = 7,
		GlobalNoiseGuard = 8,
		IsAutoMuteSupported = 9,
		DOVersion = 10,
		StateLock = 11,
		JackNotificationLock = 12,
		GlobalRemoveMyBackgroundNoise = 13,
		GlobalRemoveOthersBackgroundNoise = 14,
		IsRemoveMyBackgroundNoiseSupported = 15,
		IsRemoveOthersBackgroundNoiseSupported = 16,
		IsDOEnvironmentProfileSupported = 17,
		TelemetryVoIPState = 18,
		RecordingNotificationPreference = 19,
		VoiceQualityMonitorActive = 20,
		VoiceQualityMonitorNotifyingState = 21,
		VoiceQualityMonitorOverlayStyle = 22,
		VoipCallSessionState = 23,
		DefaultDeviceState = 24,
		StartSoloModeRecording = 25,
		StopSoloModeRecording = 26,
		IsSoloModeRecording = 27,
		FirstVoipSessionEnded = 28,
		AnalogMicConnectedNoVoiceSignature = 29,
		DigitalMicConnectedNoVoiceSignature = 30,
		SoloModeRecordingStopped = 31,
		EnrollmentFinalResult = 32,
		SoloModePower = 33,
		SoloModeVoiceBlockedState = 34,
		SoloModeProcessingState = 35,
		SoloModeVoiceBlockedNotificationPreference = 36,
		StopSoloModeRecordingByUser = 37,
		SoloModeEnabledState = 38,
		RecordingSessionStartedWithSoloModeInfo = 39,
		IsDynamicVolumeCanBeEnabled = 40,
		AudioNoiseRider = 41,
		DynamicVolumeBoost = 42,
		DynamicVolumeVoipSessionEnded = 43
	}

	/// <summary>
	/// Chunk identifiers are numbered 0 to 3 in their own enum, even though these numbers overlap
	/// the DOAPIValueType range.
	/// </summary>
	public enum DOChunkValueType
	{
		SetEnrollmentDeviceInfo = 0,
		EnrolledDeviceInfoList = 1,
		UnEnrolledDeviceInfoList = 2,
		DeleteEnrollmentDeviceInfo = 3
	}

	public enum DeviceConnectionState
	{
		/// <summary>
		/// Active is 0, so a default-initialized DeviceConnectionState reads as Active.
		/// </summary>
		Active = 0,
		NotActive = 1
	}

	public enum DO_VoipCallState
	{
		eVoipCallState_Stopped = 0,
		eVoipCallState_Started = 1,
		eVoipCallState_Browser_Started = 2
	}

	public enum DO_VoiceQualityMonitor_OverlayStyle
	{
		/// <summary>
		/// The None members at -1 here and in the two enums below lie outside their 0-based ranges,
		/// but default(T) is still 0, not None.
		/// </summary>
		VQM_OverlayStyle_None = -1,
		VQM_OverlayStyle_ComeClose = 0,
		VQM_OverlayStyle_Continue_To_Be_Notified = 1,
		VQM_OverlayStyle_Turned_Off_For_Current_Call = 2
	}

	public enum DO_VoiceQualityMonitor_NotifyingState
	{
		VQM_NotifyingState_None = -1,
		VQM_NotifyingState_ContinueNotifying = 0,
		VQM_NotifyingState_SnoozeOnNotifying = 1
	}

	public enum DO_SoloMode_ProcessingState
	{
		SoloMode_ProcessingState_None = -1,
		SoloMode_ProcessingState_SnoozeOnProcessing = 0
	}
}
