/*
 * Defines three named states for voice signature results.
 */
namespace NextGenDemoCommon
{
    public enum VoiceSignatureState
    {
        /// <summary>
        /// As the first member it is zero, so default values read as Failed.
        /// </summary>
        VoiceSignatureState_Failed,
        VoiceSignatureState_Matches,
        VoiceSignatureState_Mismatches,
    }
}
