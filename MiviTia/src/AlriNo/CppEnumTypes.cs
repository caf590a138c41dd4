using System;

namespace AlriNo
{
	/// <summary>
	/// No member is 0, so a default or zeroed value of this type matches none of the named states.
	/// The numbers 1 to 4 match the Neural360PowerEnabledState in the NextGen namespaces, so a raw
	/// int keeps its meaning across them.
	/// </summary>
	public enum Neural360PowerEnabledState : int
	{
		/// Neural360 can be enabled if all Neural360 supported external speakers and headphones are connected, and NX is in "Opened" state.
		Neural360CanBeEnabledOnHeadphones = 1,
		/// Neural360 can be enabled if all Neural360 supported headphones are connected, and NX is in "Opened" state.
		Neural360CanBeEnabledOnInternalSpeakers = 2,
		/// Neural360 cannot be enabled if any Neural360 supported headphones are connected.
		Neural360DisabledOnInternalSpeakers = 3,
		/// Neural360 cannot be enabled.
		Neural360DisabledForAllDevice = 4,
	}

	/// <summary>
	/// The error codes for obtaining the camera though NXF.
	/// </summary>
	public enum NxCameraErrorCodes : int
	{
		///  unknown error = -1,
		eNxUnknowError = -1,
		///  Success = 0,
		eNxSuccess = 0,
		///  Camera in use = 1,
		eNxCameraInUse = 1,
		///  Camera is detached = 2,
		eNxCameraIsDetached = 2,
		///  Media type not supported,
		eNxMediaTypeNotSupported = 3,
		/// Camera is not available
		eNxCameraNotAvailable = 4,
	}

	/// <summary>
	/// This is the set of the Dynamic Room Alignment (DRA) states.
	/// </summary>
	public enum NxDRAStates : int
	{
		/// <summary>
		/// Zero means no action, so a default-initialized value of this type reads as "nothing to
		/// do".
		/// </summary>
		eNxNoAction = 0,
		eCameraTrackingIsOff = 1,
		eResetByUser = 2,
	}

	/// <summary>
	/// NX States
	/// </summary>
	public enum NxDefinitions : int
	{
		// <summary>
		/// Holds possible states of IMT NX, including NxEnabled, and without head tracking
		/// </summary>
		OldDefinition = 0,
		// <summary>
		/// Holds possible states of IMT NX, including NxEnabled, and without head tracking
		/// </summary>
		NewDefinition = 1,
	}

	/// <summary>
	/// NexXt status light device states
	/// </summary>
	public enum NxDeviceState : int
	{
		// <summary>
		/// NxDeviceState.
		/// </summary>
		eRed = 0,
		// <summary>
		/// NxDeviceState.
		/// </summary>
		eGreen = 1,
		// <summary>
		/// NxDeviceState.
		/// </summary>
		eYellow = 2,
		// <summary>
		/// NxDeviceState.
		/// </summary>
		eGrey = 3,
	}

	/// <summary>
	/// Holds possible states of NX Dimension, camera states.
	/// </summary>
	public enum NxDimensionState : int
	{
		///  Dimension is not Set.
		eNxNone = 0,
		///  Dimension is Disabled.
		eNxDisabled = 1,
		///  Dimension without camera.
		eNxNoCamera = 2,
		///  Dimension is Enabled.
		eNxEnabled = 3,
		///  Enabled, with disabled camera states.
		eNxEnabledNoCamera = 4,
	}

	/// <summary>
	/// Holds possible states of NX Dimension
	/// </summary>
	public enum NxDisableStates : int
	{
		///  Disable because the device is the default device.
		eNxDeviceIsDefault = 1,
		///  Disable because of the device is disabled.
		eNxDeviceDisabled = 2,
		///  Disable because the device is not a default device.
		eNxDeviceIsNotDefault = 4,
		///  Disable because of the last device is not available.
		eNxLastDeviceNotAvailable = 8,
		///  Disable because of the new device is added.
		eNxNewDeviceIsAdded = 16,
	}

	/// <summary>
	/// NX Jack Sense States
	/// </summary>
	public enum NxJackSenseStates : int
	{
		// <summary>
		/// Holds possible states of IMT NX Jack Sense
		/// </summary>
		eNone = 1,
		// <summary>
		/// Holds possible states of IMT NX Jack Sense
		/// </summary>
		eRemoved = 2,
		// <summary>
		/// Holds possible states of IMT NX Jack Sense
		/// </summary>
		eInserted = 3,
	}

	///<summary>
	/// Holds possible states of NX Surround Mode, including on/off.
	///</summary>
	public enum NxSurroundActiveState : int
	{
		// <summary>
		/// Holds possible states of NX Surround Mode.
		/// </summary>
		eNxSurroundNone = 0,
		// <summary>
		/// Holds possible states of NX Surround Mode.
		/// </summary>
		eNxSurroundOff = 1,
		// <summary>
		/// Holds possible states of NX Surround Mode.
		/// </summary>
		eNxSurroundOn = 2,
	}

	/// <summary>
	/// This is the set of tracking states.
	/// </summary>
	public enum NxTrackingState : int
	{
		/// <summary>
		/// These numbers match the NxTrackingState in the TaltaRel, NextGenCommon and
		/// NextGenDemoCommon namespaces. A raw int passed between them keeps its meaning only while
		/// all four stay equal.
		/// </summary>
		eNxSearching = 0,
		eNxTracking = 1,
		eNxHeadTrackerNotRunning = 2,
	}

	/// <summary>
	/// Indicates what is need to do.
	/// </summary>
	public enum PlaybackCommand : int
	{
		/// Stop playing.
		StopPlaying = 0,
		/// Pause playing.
		PausePlaying = 1,
		/// Start playing.
		StartPlaying = 2,
	}

	/// <summary>
	/// Holds possible states of the player.
	/// </summary>
	public enum PlaybackStatusType : int
	{
		///  player stopped state
		PlayerStopped = 0,
		///  player paused state
		PlayerPaused = 1,
		///  player started state
		PlayerStarted = 2,
	}

	/// <summary>
	/// Indicates what is need to do.
	/// </summary>
	public enum PreviewCommand : int
	{
		/// Stop the camera.
		PreviewStop = 0,
		/// Start the camera.
		PreviewStart = 1,
	}

	/// <summary>
	/// Holds possible states of the camera.
	/// </summary>
	public enum PreviewStatusType : int
	{
		///  Tracking status is off.
		CameraOff = 0,
		///  Tracking status is on.
		CameraOn = 1,
		///  No camera.
		NoCamera = 2,
		///  Operation failed because camera is in use.
		CameraInUse = 3,
		///  Camera available.
		CameraAvailable = 4,
		///  Operation failed because the camera disconnected.
		CameraDisconnected = 5,
	}

	/// <summary>
	/// Equalization profiles
	/// </summary>
	public enum ProfileEQType : int
	{
		/// EQ has been turned off
		eProfileEQTypeEQOff = 0,
		/// Equalization profile for blues music
		eProfileEQTypeBlues = 1,
		/// Equalization profile for classical music
		eProfileEQTypeClassic = 2,
		/// Equalization profile for dance music
		eProfileEQTypeDance = 3,
		/// Equalization profile for techno hits
		eProfileEQTypeDJSet = 4,
		/// Equalization profile for electronic music
		eProfileEQTypeElectronic = 5,
		/// Equalization profile for folk music
		eProfileEQTypeEQFolk = 6,
		/// Equalization profile for high energy hip hop
		eProfileEQTypeHipHopHard = 7,
		/// Equalization profile for slower hip hop
		eProfileEQTypeHipHopSoft = 8,
		/// Equalization profile for indie music
		eProfileEQTypeEQIndie = 9,
		/// Equalization profile for jazz music
		eProfileEQTypeJazz = 10,
		/// Equalization profile for radio stations
		eProfileEQTypeLoudness = 11,
		/// Equalization profile for chillout sessions
		eProfileEQTypeEQLounge = 12,
		/// Equalization profile for heavy metal music
		eProfileEQTypeMetal = 13,
		/// Equalization profile for movies and video files
		eProfileEQTypeMovies = 14,
		/// Equalization profile for oldies songs
		eProfileEQTypeOldies = 15,
		/// Equalization profile for piano music
		eProfileEQTypePiano = 16,
		/// Equalization profile for pop music
		eProfileEQTypePop = 17,
		/// Equalization profile for souls and funk
		eProfileEQTypeRB = 18,
		/// Equalization profile for high energy rock music
		eProfileEQTypeRockHard = 19,
		/// Equalization profile for rock music
		eProfileEQTypeRockSoft = 20,
		/// Equalization profile for chilled hip hop
		eProfileEQTypeTriphop = 21,
		/// Equalization profile for unplugged music
		eProfileEQTypeUnplugged = 22,
		/// Equalization profile for lectures and voice excerpts
		eProfileEQTypeYourTube_Lecture = 23,
		/// Equalization profile for mixed songs
		eProfileEQTypeYourTube_Music = 24,
		/// Equalization profile for TV shows
		eProfileEQTypeYourTube_TV = 25,
		/// Equalization profile with setting EQ-values by user
		eProfileEQTypeCustom = 26,
	}

	/// <summary>
	/// Specify Project Type.
	/// </summary>
	public enum ProjectType : int
	{
		// <summary>
		/// Project Type.
		/// </summary>
		ProjectType_Default = 0,
		// <summary>
		/// Project Type.
		/// </summary>
		ProjectType_RalveZa = 1,
		// <summary>
		/// Project Type.
		/// </summary>
		ProjectType_NextGen = 2,
	}

	/// <summary>
	/// Indicates what is need to do.
	/// </summary>
	public enum RecorderCommand : int
	{
		/// Stop recording.
		StopRecording = 0,
		/// Record in audio mode.
		StarAudioRecording = 1,
		/// Record in video mode.
		StartVideoRecording = 2,
	}

	/// <summary>
	/// Holds possible states of the player.
	/// </summary>
	public enum RecorderStatusType : int
	{
		///  recorder stopped state
		RecorderStopped = 0,
		///  recorder started state
		RecorderStarted = 1,
		///  Can't get file for record, since exclusive search file is busy
		RecorderDisconnected = 2,
	}

	/// <summary>
	/// This enum ís used by Solo to show if UI is visible or hidden
	/// </summary>
	internal enum RecordingSessionState : int
	{
		/// <summary>
		/// Stopped is 0, so a default value of this type reads as stopped. The numbers match
		/// NextGen_RecordingSessionState.
		/// </summary>
		eRecordingSessionState_Stopped = 0,
		eRecordingSessionState_Started = 1,
	}

	/// <summary>
	/// Possible registry keys.
	/// </summary>
	public enum RegistryKeyType : int
	{
		/// Classes root registry key.
		ClassesRoot = 0,
		/// Current config registry key.
		CurrentConfig = 1,
		/// Current user registry key.
		CurrentUser = 2,
		/// Local machine key.
		LocalMachine = 3,
		/// Performance data.
		PerformanceData = 4,
		/// Users key.
		Users = 5,
	}

	/// <summary>
	/// This enum informs about soloMode_EnabledState.
	/// </summary>
	internal enum SoloMode_EnabledState : int
	{
		/// <summary>
		/// The states run from 1 to 3 with no 0, so a zeroed value is none of them. The numbers
		/// match SoloMode_EnabledState in the NextGen namespaces.
		/// </summary>
		SoloModeCanBeEnabledOnInternalMic = 1,
		SoloModeCanBeEnabledOnInternalAndExternalMic = 2,
		SoloModeDisabledForAllEndpoints = 3,
	}

	/// <summary>
	/// This enum informs about sample rate of capture endpoint.
	/// </summary>
	public enum SoloMode_EndpointSupportState : int
	{
		/// <summary>
		/// 0 means not supported, so a default value of this type reads as an unsupported endpoint.
		/// </summary>
		SoloMode_NotSupportedEndpoint = 0,
		SoloMode_SupportedEndpoint = 1,
	}

	/// <summary>
	/// None is -1 so that 0 stays a real state. A default value of this type is therefore
	/// SnoozeOnProcessing, not None.
	/// </summary>
	internal enum SoloMode_ProcessingState : int
	{
		SoloMode_ProcessingState_None = -1,
		SoloMode_ProcessingState_SnoozeOnProcessing = 0,
	}

	/// <summary>
	/// 0 means the voice is not blocked, which is the state a default value takes.
	/// </summary>
	internal enum SoloMode_VoiceBlockedState : int
	{
		SoloMode_VoiceNotBlocked = 0,
		SoloMode_VoiceBlocked = 1,
	}

	/// <summary>
	/// This is how many the surround channels are supported
	/// </summary>
	public enum SurroundAudioChannelsType : int
	{
		/// <summary>
		/// Surround51 and Surround71 take 2 and 3 after the two older formats. A new format must
		/// take a new number, not an existing one.
		/// </summary>
		SurroundAudioChannel_Stereo = 0,
		SurroundAudioChannel_Surround = 1,
		///  For v 1.12.23: added 5.1 and 7.1 Surround Audio Channel format supporting
		SurroundAudioChannel_Surround51 = 2,
		SurroundAudioChannel_Surround71 = 3,
	}

	/// <summary>
	/// The channels are numbered 0 to 7, so they can index an array of SurroundChannelsCount (8)
	/// entries. A new channel goes before the count, and the count must be raised with it.
	/// </summary>
	public enum SurroundChannels : int
	{
		LeftChannel = 0,
		RightChannel = 1,
		CenterChannel = 2,
		LfeChannel = 3,
		RearLeftChannel = 4,
		RearRightChannel = 5,
		SidesLeftChannel = 6,
		SidesRightChannel = 7,
		SurroundChannelsCount = 8,
	}

	/// <summary>
	/// The modes for NX tracking.
	/// </summary>
	public enum TrackingModes : int
	{
		/// <summary>
		/// The modes start at 1, so a zeroed value is no tracking mode.
		/// </summary>
		eTrackCamera = 1,
		eTrackIMU = 2,
	}

	/// <summary>
	/// Holds possible states of the panel
	/// </summary>
	public enum VisibleStateType : int
	{
		///  Panel is collapsed and not visible.
		VisibleStateHide = 0,
		///  Panel is visible.
		VisibleStateVisible = 1,
	}

	/// <summary>
	/// Individual types of voice input.
	/// </summary>
	public enum VoiceInputType : int
	{
		/// <summary>
		/// Input kinds are numbered 0 to 3. A default value of this type reads as the internal
		/// microphone.
		/// </summary>
		InternalMicrophone = 0,
		ExternalMicrophone = 1,
		HeadsetMicrophone = 2,
		LineInMicrophone = 3,
	}

	/// <summary>
	/// None is -1 so that 0 is ContinueNotifying. A default value of this type is therefore
	/// ContinueNotifying, not None.
	/// </summary>
	internal enum VoiceQualityMonitor_NotifyingState : int
	{
		VQM_NotifyingState_None = -1,
		VQM_NotifyingState_ContinueNotifying = 0,
		VQM_NotifyingState_SnoozeOnNotifying = 1,
	}

	/// <summary>
	/// None is -1 and the styles run 0 to 2. A default value is ComeClose, not None.
	/// </summary>
	internal enum VoiceQualityMonitor_OverlayStyle : int
	{
		VQM_OverlayStyle_None = -1,
		VQM_OverlayStyle_ComeClose = 0,
		VQM_OverlayStyle_Continue_To_Be_Notified = 1,
		VQM_OverlayStyle_Turned_Off_For_Current_Call = 2,
	}

	/// <summary>
	/// This enum indicates what state voip call is.
	/// </summary>
	public enum VoipCallActivationState : int
	{
		//// voip call state is not activated
		eVoipCallActivationState_None = 0,
		// voip call activated by sub type
		eVoipCallActivationState_BySubtype = 1,
		// voip call activated by sound mode detection
		eVoipCallActivationState_BySoundMode = 2,
	}

	/// <summary>
	/// This enum indicates what state voip call is.
	/// </summary>
	internal enum VoipCallState : int
	{
		/// <summary>
		/// 0 is stopped. Browser_Started takes 2 alongside the plain started state 1, so "started"
		/// means 1 or 2.
		/// </summary>
		eVoipCallState_Stopped = 0,
		eVoipCallState_Started = 1,
		/// For v 1.8.30: Browser supporting.
		eVoipCallState_Browser_Started = 2,
	}
}
