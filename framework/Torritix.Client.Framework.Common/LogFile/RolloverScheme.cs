namespace Torritix.Client.Framework.Common.LogFile
{
    /// <summary>
    /// How the agent names and rolls its log file.
    /// </summary>
    public enum RolloverScheme
    {
        /// <summary>
        /// A new file for each start, named with the start's date and time.
        /// </summary>
        DateAndTimeStamp,

        /// <summary>
        /// One file; at each start, and when it grows past its size limit, the old file becomes the ".1" file.
        /// </summary>
        SizeWithRolloverOnRestart
    }
}
