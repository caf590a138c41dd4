namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Constants
{
    /// <summary>
    /// Represents error screen state.
    /// </summary>
    public enum ErrorState
    {
        /// <summary>
        /// Zero is the default, so an uninitialized state reads as Unknown.
        /// </summary>
        Unknown = 0,
        NoDiskSpace = 1,
    }
}
