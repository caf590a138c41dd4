namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message
{
    /// <summary>
    /// Provides alerts when there is a problem with the dock power adapter
    /// </summary>
    internal class DockPowerAlert : AdapterAlert
    {
        /// <summary>
        /// Initializes a new instance of the DockPowerAlert class.
        /// </summary>
        /// <param name="data"></param>
        internal DockPowerAlert(ushort[] data) : base(data) { }

        /// <summary>
        /// Contains the full message to display
        /// </summary>
        public override string Message
        {
            get
            {
                string result = string.Empty;
                // Only BelowSystemMinimum produces text; every other cause, including combinations
                // with it, returns empty.
                if (((AdapterCause)Cause) == AdapterCause.BelowSystemMinimum)
                {
                    result = StringFinder.FindStringResource("DockPowerCapabilityBelowSystemMinimum");
                }
                if (!string.IsNullOrEmpty(result))
                {
                    // The remedy text may itself be empty, leaving a trailing space after the
                    // cause text.
                    string powerRemedy = ProcessDockPowerRemedy(Data);
                    return result + " " + powerRemedy;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the array passed in, the same Data array in the only call, and puts word 4 into
        /// the format, for example "{0}" with 90 gives 90.
        /// </summary>
        private string ProcessDockPowerRemedy(ushort[] data)
        {
            string result = string.Empty;
            AdapterRemedy originalCauses = (AdapterRemedy)data[UserMessageDataLayout.Remedy];
            if (originalCauses.HasFlag(AdapterRemedy.AttachCorrectWattageAdapter))
            {
                result = string.Format(StringFinder.FindStringResource("AttachAdditionalPowerAdapterToSystem"), data[UserMessageDataLayout.Info2]);
            }
            return result;
        }
    }
}
