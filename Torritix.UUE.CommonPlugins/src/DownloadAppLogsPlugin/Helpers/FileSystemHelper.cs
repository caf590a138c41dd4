namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Threading.Tasks;
    using Microsoft.Win32;

    /// <summary>
    /// Saves the application's logs (the "Logs" folder beside the program) as a zip file the user picks.
    /// </summary>
    public class FileSystemHelper : IFileSystemHelper
    {
        private static readonly string LogFolder = Path.Combine(AppContext.BaseDirectory, "Logs");

        public string ShowSaveDialog(string title, string filter, string defaultFileName, string defaultEx = "zip")
        {
            var dialog = new SaveFileDialog { Title = title, Filter = filter, FileName = defaultFileName, DefaultExt = defaultEx, AddExtension = true };
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        public Task<bool> DownloadFileAsync(string fileName)
        {
            return Task.Run(() =>
            {
                File.Delete(fileName);
                ZipFile.CreateFromDirectory(LogFolder, fileName);
                return true;
            });
        }
    }
}
