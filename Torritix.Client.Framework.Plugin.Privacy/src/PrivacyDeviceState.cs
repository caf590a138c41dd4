namespace RalveZa.Plugin.Privacy
{
    /// <summary>
    /// Detail of privacy device (Microphone, camera, etc)
    /// </summary>
    public class PrivacyDeviceState
    {
        /// <summary>
        /// Gets or sets the privacy type
        /// </summary>
        public PrivacyType Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the privacy is enabled or not
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the privacy is supported by the hardware or not
        /// </summary>
        public bool IsSupported { get; set; }
    }
}
