namespace HPCommon
{
	/// <summary>
	/// App parameter ids of the HP controller. Names match AlriNo.APIValueType; NotSet is -1.
	/// </summary>
	public enum HPAPIValueType : int
	{
		NotSet = -1,
		AudioPower = 0, AudioQuavaviaBass, AudioDetails, AudioWidth,
		AudioRevive, AudioEQ31, AudioEQ63, AudioEQ125,
		AudioEQ250, AudioEQ500, AudioEQ1K, AudioEQ2K,
		AudioEQ4K, AudioEQ8K, AudioEQ16K, AudioResetPreset,
		DefaultDeviceState, CurrentSoundMode, CurrentSoundModeChanged, IsAudioWidthCanBeEnabled,
		NXPower, CurrentSpatialAudioSoundMode, ProductType, GlobalRemoveMyBackgroundNoise,
		GlobalRemoveOthersBackgroundNoise, CurrentCaptureSoundMode, IsSpatialAudioFeatureSupported, IsCaptureFeatureSupported,
	}
}
