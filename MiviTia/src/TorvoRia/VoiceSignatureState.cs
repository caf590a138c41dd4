namespace TorvoRia
{
	/// <summary>
	/// Result of the voice signature check; same numbers as in the NextGen namespaces.
	/// </summary>
	public enum VoiceSignatureState
	{
		VoiceSignatureState_Failed = 0,
		VoiceSignatureState_Matches = 1,
		VoiceSignatureState_Mismatches = 2
	}
}
