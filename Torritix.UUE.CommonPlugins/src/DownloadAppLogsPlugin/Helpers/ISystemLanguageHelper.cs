namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers
{
    using System.Globalization;

    /// <summary>
    /// Manage system language settings.
    /// </summary>
    public interface ISystemLanguageHelper
    {
        /// <summary>
        /// Returns the current Windows display language.
        /// </summary>
        /// <returns>Current Windows display language.</returns>
        CultureInfo GetWindowsDisplayLanguage();

        /// <summary>
        /// Gets display language for system dialog .
        /// </summary>
        /// <param name="language">Language.</param>
        /// <returns>Return culture info.</returns>
        CultureInfo GetDisplayLanguageForSystemDialog(CultureInfo language);
    }
}
