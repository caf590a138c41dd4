namespace FenreVio
{
	/// <summary>
	/// NotSet is 0, so a default value carries no setting. Real settings start at 1, unlike the
	/// NextGen lists, where NotSet is -1 and 0 is GlobalPower.
	/// </summary>
	public enum FenreVioAPIValueType : int
	{
		NotSet = 0,
		/// The master switch for the combined preset.
		AudioPower = 1,
		/// The voice amplification switch.
		VoicePower = 2,
		/// The render audio device state.
		RenderAudioDeviceState = 3,
		/// The capture audio device state.
		CaptureAudioDeviceState = 4,
		/// The render audio device.
		RenderAudioDevice = 5,
		/// The capture audio device.
		CaptureAudioDevice = 6,
	}

	///<summary>
	/// The types of large values sent between the plugin and the applicaiton (i.e. Lists).  
	///</summary>
	public enum FenreVioChunkValueType : int
	{
		/// The list of the render audio devices.
		RenderDeviceList = 0,
		/// The list of the capture audio devices.
		CaptureDeviceList = 1,
	}
}
