/*
 * Declares four integer enumerations for connection type, volume boost level, enabled state and
 * environment profile; there is no logic.
 */
namespace TorvoRia
{
	public enum DeviceConnectionType
	{
		UnknownDevice = 0,
		AnalogDevice = 1,
		DigitalDevice = 2,
		InternalDevice = 3
	}

	public enum DynamicVolumeBoostControl
	{
		NoAdjustmentLevel = 0,
		/// <summary>
		/// Boost levels skip values: 0, 9, 12 and 15.
		/// </summary>
		LowAdjustmentLevel = 9,
		MediumAdjustmentLevel = 12,
		HighAdjustmentLevel = 15
	}

	public enum DynamicVolumeEnabledState
	{
		DynamicVolumeDisabled = 0,
		DynamicVolumePartiallyEnabled = 1,
		DynamicVolumeFullyEnabled = 2
	}

	public enum DOEnvironmentProfile
	{
		QuietRoom = 0,
		NoisyOffice = 1,
		MultipleVoices = 2,
		RecordingStudio = 3
	}
}
