namespace TaltaRel
{
	/// <summary>
	/// The presets are numbered 0 to 3 and crossed as raw ints, so a preset keeps its number once
	/// shipped.
	/// </summary>
	public enum ChatPresetType : int
	{
		Default = 0x00,
		Clean = 0x01,
		Controlled = 0x02,
		Enhanced = 0x03
	}

	//  HyperSense presets, when mode is "Custom".
	public enum HyperSensePresetType : int
	{
		/// <summary>
		/// These presets apply when the mode is "Custom". General is 0, so a default value selects
		/// it.
		/// </summary>
		General = 0x00,
		Footsteps = 0x01,
		Gunshots = 0x02
	}

	///<summary>
	/// The types of Meter values sent between the plugin and the applicaiton.  
	///</summary>
	public enum TaltaRelAPIMeterValueType : int
	{
		/// <summary>
		/// Meter kinds travel as these raw ints between plugin and application, so existing numbers
		/// must not change.
		/// </summary>
		Meter_NX_MainHeadPosition = 0,
		Meter_NX_TrackingStatus = 1,
		Meter_NX_Surround = 2,
	}

	///<summary>
	/// The types of values sent between the plugin and the applicaiton.  
	///</summary>
	public enum TaltaRelAPIValueType : int
	{
		/// <summary>
		/// Values up to TrackCamera (54) are explicit. Every later member takes the next number by
		/// position, so inserting or reordering a member shifts every value after it on both sides
		/// of the link.
		/// </summary>
		NotSet = 0,
		/// The master switch for the combined preset.
		GlobalPower = 1,
		///  The system volume.
		SystemVolume = 2,
		///  The render device mute state.
		RenderMuteState = 3,
		///  For v 2.0: The voice mic volume.
		VoiceMicVolume = 4,
		///  The capture device mute state.
		CaptureMuteState = 5,
		/// For v 1.12.23: The AudioQuavavia Bass power switch.
		AudioQuavaviaBassPower = 6,
		/// For v 1.12.23: Setting AudioQuavavia bass level.
		AudioQuavaviaBass = 7,
		/// For v 1.12.23: The AudioQuavavia Details power switch.
		AudioDetailsPower = 8,
		/// For v 1.12.23: Setting AudioQuavavia details level.
		AudioDetails = 9,
		/// For v 1.12.23: The AudioQuavavia Dialog power switch.
		AudioQuavaviaDialogPower = 10,
		/// For v 1.12.23: Setting AudioQuavavia dialog intensity.
		AudioQuavaviaDialogIntensity = 11,
		/// For v 1.12.23: The Noise Gate power switch.
		NoiseGatePower = 12,
		/// For v 1.12.23: Setting noise gate threshold.
		NoiseGateThreshold = 13,
		/// For v 1.12.23: The Fixed Band EQ power switch.
		GameAudioEQPower = 14,
		/// For v 1.12.23: Setting game audio EQ31Hz.
		GameAudioEQ31 = 15,
		/// For v 1.12.23: Setting game audio EQ63Hz.
		GameAudioEQ63 = 16,
		/// For v 1.12.23: Setting game audio EQ125Hz.
		GameAudioEQ125 = 17,
		/// For v 1.12.23: Setting game audio EQ250Hz.
		GameAudioEQ250 = 18,
		/// For v 1.12.23: Setting game audio EQ500Hz.
		GameAudioEQ500 = 19,
		/// For v 1.12.23: Setting game audio EQ1KHz.
		GameAudioEQ1K = 20,
		/// For v 1.12.23: Setting game audio EQ2KHz.
		GameAudioEQ2K = 21,
		/// For v 1.12.23: Setting game audio EQ4KHz.
		GameAudioEQ4K = 22,
		/// For v 1.12.23: Setting game audio EQ8KHz.
		GameAudioEQ8K = 23,
		/// For v 1.12.23: Setting game audio EQ16KHz.
		GameAudioEQ16K = 24,
		/// For v 1.12.23: The Mic Fixed Band EQ power switch.
		MicEQPower = 25,
		/// For v 1.12.23: Setting Mic EQ31Hz.
		MicEQ31 = 26,
		/// For v 1.12.23: Setting Mic EQ63Hz.
		MicEQ63 = 27,
		/// For v 1.12.23: Setting Mic EQ125Hz.
		MicEQ125 = 28,
		/// For v 1.12.23: Setting Mic EQ250Hz.
		MicEQ250 = 29,
		/// For v 1.12.23: Setting Mic EQ500Hz.
		MicEQ500 = 30,
		/// For v 1.12.23: Setting Mic EQ1KHz.
		MicEQ1K = 31,
		/// For v 1.12.23: Setting Mic EQ2KHz.
		MicEQ2K = 32,
		/// For v 1.12.23: Setting Mic EQ4KHz.
		MicEQ4K = 33,
		/// For v 1.12.23: Setting Mic EQ8KHz.
		MicEQ8K = 34,
		/// For v 1.12.23: Setting Mic EQ16KHz.
		MicEQ16K = 35,
		/// For v 1.12.23: The Chat Audio Fixed Band EQ power switch.
		ChatAudioEQPower = 36,
		/// For v 1.12.23: Setting Chat Audio EQ31Hz.
		ChatAudioEQ31 = 37,
		/// For v 1.12.23: Setting Chat Audio EQ63Hz.
		ChatAudioEQ63 = 38,
		/// For v 1.12.23: Setting Chat Audio EQ125Hz.
		ChatAudioEQ125 = 39,
		/// For v 1.12.23: Setting Chat Audio EQ250Hz.
		ChatAudioEQ250 = 40,
		/// For v 1.12.23: Setting Chat Audio EQ500Hz.
		ChatAudioEQ500 = 41,
		/// For v 1.12.23: Setting Chat Audio EQ1KHz.
		ChatAudioEQ1K = 42,
		/// For v 1.12.23: Setting Chat Audio EQ2KHz.
		ChatAudioEQ2K = 43,
		/// For v 1.12.23: Setting Chat Audio EQ4KHz.
		ChatAudioEQ4K = 44,
		/// For v 1.12.23: Setting Chat Audio EQ8KHz.
		ChatAudioEQ8K = 45,
		/// For v 1.12.23: Setting Chat Audio EQ16KHz.
		ChatAudioEQ16K = 46,
		/// The TeamFocus EQ power switch.
		TeamFocusPower = 47,
		/// Setting TeamFocus preset.
		TeamFocusPreset = 48,
		/// For v 1.30.1: Rendering devices state.
		DefaultDeviceState = 49,
		/// The current state of the NX Camera.
		NxCameraDevice = 50,
		/// The NX (surround) power switch.
		NXPower = 51,
		/// The NXPreset (surround) power switch.
		NXPreset = 52,
		/// For v 1.8.27: Number of camera devices.
		NumOfCameraDevices = 53,
		/// The Track Camera (HeadTracker) state.
		TrackCamera = 54,
		//////////////////////////////////////////////////////////////
		//HyperSense
		HyperSensePower,
		/// <summary>
		/// HyperSensePower follows TrackCamera, so it is 55. This member is 56 and
		/// HyperSenseIntensity is 57.
		/// </summary>
		HyperSensePreset,
		HyperSenseIntensity,
		//////////////////////////////////////////////////////////
		/// <summary>
		/// Self oriented tracking states.
		/// </summary>
		NxRoomAmountIntensity,
		/// <summary>
		/// NxRoomAmountIntensity is 58, so this member is 59 and NxInterAuralArc is 60. After them,
		/// NXMainHeadChanged is 61, NXTrackerStatus 62 and NxSweetSpot 63.
		/// </summary>
		NxCircumference,
		NxInterAuralArc,
		/// The Main <see cref="AlriNo.TaltaRelAPIValueType.NXMainHeadChanged">Head</see> position and status.
		NXMainHeadChanged,
		/// The <see cref="AlriNo.TaltaRelAPIValueType.NXTrackerStatus">Tracker status</see>.
		NXTrackerStatus,
		/// <see cref="AlriNo.TaltaRelAPIValueType.NxSweetSpot">Sweet Spot</see> position.
		NxSweetSpot,
		///////////////////////////////////////////////////////////////
		///  For v 1.12.23: added 5.1 and 7.1 Surround Audio Channel format supporting
		///  Surround meter.
		SurroundMeterChanged,
		///  Surround Left channel power.
		SurroundLeftChannelPower,
		///  Surround Right channel power.
		SurroundRightChannelPower,
		///  Surround Center channel power.
		SurroundCenterChannelPower,
		///  Surround LFE channel power.
		SurroundLfeChannelPower,
		///  Surround RearLeft channel power.
		SurroundRearLeftChannelPower,
		///  Surround RearRight channel power.
		SurroundRearRightChannelPower,
		///  Surround SidesLeft channel power.
		SurroundSidesLeftChannelPower,
		///  Surround SidesRight channel power.
		SurroundSidesRightChannelPower,

		/// For v 1.18.27: GameChatMix
		GameChatMix,

		/// The Chat preset state.
		ChatPreset,

		///  For v 1.30.1: Rendering devices state.
		RenderDefaultDeviceState,
	}

	/// <summary>
	/// A chunk type identifies a list-sized payload, separate from the single-value numbers in
	/// TaltaRelAPIValueType. Both start at 0, so the two kinds must not be mixed.
	/// </summary>
	public enum TaltaRelChunkValueType : int
	{
		/// The list of the cameras.
		CameraList = 0,
	}

	///<summary>
	/// The types of rendering devices states.  
	///</summary>
	public enum TaltaRelDefaultDeviceState : int
	{
		///  render device is default device
		DeviceIsDefault = 0x01,
		///  render device is not default device
		DeviceIsNotDefault = 0x02,
	}

	///<summary>
	/// Types of NX presets, including games, movies, and music.
	///</summary>
	public enum NXPresetType : int
	{
		/// <summary>
		/// NX preset game type.
		/// </summary>
		Game = 0,
		/// <summary>
		/// NX preset movies type.
		/// </summary>
		Movie = 1,
		/// <summary>
		/// NX preset music type.
		/// </summary>
		Music = 2,
	}

	/// <summary>
	/// This is the set of tracking states.
	/// </summary>
	public enum NxTrackingState : int
	{
		/// <summary>
		/// These numbers match NxTrackingState in AlriNo and the NextGen namespaces.
		/// </summary>
		eNxSearching = 0,
		eNxTracking = 1,
		eNxHeadTrackerNotRunning = 2,
	}

	/// <summary>
	/// Indicats what channel in surround is meant.
	/// </summary>
	public enum SurroundChannels : int
	{
		/// <summary>
		/// Same numbering as AlriNo.SurroundChannels: 0 to 7 are channel indexes and 8 is the
		/// count. SurroundMeterChanged at 64 is followed by the per-channel power values 65 (Left)
		/// to 72 (SidesRight), in this same order.
		/// </summary>
		LeftChannel = 0,
		RightChannel = 1,
		CenterChannel = 2, ///  For v 1.8.27: added Center Channel supporting
		LfeChannel = 3, ///  For v 1.8.27: added LFE Channel supporting
		RearLeftChannel = 4, ///  For v 1.12.23: added RearLeft Channel supporting
		RearRightChannel = 5, ///  For v 1.12.23: added RearRight Channel supporting
		SidesLeftChannel = 6, ///  For v 1.12.23: added SidesLeft Channel supporting
		SidesRightChannel = 7, ///  For v 1.12.23: added SidesRight Channel supporting
		SurroundChannelsCount = 8
	}

	///<summary>
	/// TeamFocus preset types, including soft, moderate and aggresive states.
	///</summary>
	public enum TeamFocusPresetType : int
	{
		/// Soft
		Light = 0,
		/// Moderate
		Intermediate = 1,
		/// Aggresive
		Extreme = 2,
	}
}
