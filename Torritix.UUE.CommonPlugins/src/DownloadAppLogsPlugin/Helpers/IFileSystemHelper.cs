namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers
{
    using System.Threading.Tasks;

    /// <summary>
    /// Helper to communicate with the file system.
    /// </summary>
    public interface IFileSystemHelper
    {
        /// <summary>
        /// Shows the save dialog for the file.
        /// </summary>
        /// <param name="title">Save file dialog title.</param>
        /// <param name="filter">Filter for the dialog.</param>
        /// <param name="defaultFileName">Default file name.</param>
        /// <param name="defaultEx">File type.</param>
        /// <returns>Return file path with extension or return empty string.</returns>
        string ShowSaveDialog(string title, string filter, string defaultFileName, string defaultEx = "zip");

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="fileName">Target file name.</param>
        /// <returns>True if the file was downloaded; otherwise, false.</returns>
        Task<bool> DownloadFileAsync(string fileName);
    }
}
