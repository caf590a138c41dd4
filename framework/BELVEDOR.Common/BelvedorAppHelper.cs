using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Common
{
    /// <summary>
    /// Starts and closes the BELVEDOR application processes (the thick client the systray opens and closes).
    /// </summary>
    public static class BelvedorAppHelper
    {
        /// <summary>
        /// Starts the executable when it exists; false when it is missing or did not start.
        /// </summary>
        public static bool ValidateAndStartAppProcess(string processFullPath, IPluginManager pluginManager, ILog log)
        {
            if (string.IsNullOrWhiteSpace(processFullPath))
            {
                throw new ArgumentNullException(nameof(processFullPath));
            }

            if (!File.Exists(processFullPath))
            {
                log?.Error($"{nameof(ValidateAndStartAppProcess)} - {processFullPath} not found");
                return false;
            }

            using var process = Process.Start(new ProcessStartInfo(processFullPath) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(processFullPath) });
            return process != null;
        }

        /// <summary>
        /// Asks the running processes of the executable whose main window has the given title to close.
        /// </summary>
        public static Task CloseProcessAsync(string processFullPath, string windowText, ILog log)
        {
            if (string.IsNullOrWhiteSpace(processFullPath))
            {
                throw new ArgumentNullException(nameof(processFullPath));
            }

            return Task.Run(() =>
            {
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processFullPath)))
                {
                    using (process)
                    {
                        if (string.IsNullOrEmpty(windowText) || process.MainWindowTitle == windowText)
                        {
                            log?.Info($"{nameof(CloseProcessAsync)} - closing {process.ProcessName} ({process.Id})");
                            process.CloseMainWindow();
                        }
                    }
                }
            });
        }
    }
}
